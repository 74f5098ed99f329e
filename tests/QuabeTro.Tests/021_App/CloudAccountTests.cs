using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reactive.Linq;
using System.Threading.Tasks;
using Acr.UserDialogs;
using DranoDor.IoT.Models.ProductVariants.Devices;
using FanFirmware;
using IoTHub;
using Microsoft.Identity.Client;
using Plugin.Media;
using QuabeTro.Host;
using QuabeTro.LanguageResources;
using QuabeTro.Models;
using QuabeTro.Pages;
using QuabeTro.Services;
using QuabeTro.ViewModels;
using ReactiveUI;
using Rg.Plugins.Popup.Services;
using Splat;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xunit;
using Device = DranoDor.IoT.Models.ProductVariants.Devices.Device;

namespace QuabeTro.Tests.App
{
    /// <summary>
    /// Tests in the same xUnit collection never run in parallel. This matters because every test
    /// here reads and writes static state: GlobalSettings.Instance, StartedApp.Users and
    /// SecureStorage.
    /// </summary>
    [Collection("App")]
    public class CloudAccountTests
    {
        [Fact]
        public async Task SignInAdoptsProfileAndMovesLocalDevices()
        {
            await using var cloud = await CloudAccount.StartAsync();
            var users = StartedApp.Users;
            var device = new ZASimulatorDevice { ID = Guid.NewGuid(), Title = "Fan", ProductCode = "0100" };
            users.AddDevice(0, device);

            cloud.SignIn("mallory@example.org");
            Assert.True(cloud.Shown("Alert: : Login failed"));
            Assert.Equal(0, GlobalSettings.Instance.CurrentUser.Id);

            cloud.SignIn(CloudAccount.Name, true, true);
            Assert.Equal(7, GlobalSettings.Instance.CurrentUser.Id);
            Assert.Equal("de-DE", GlobalSettings.Instance.CurrentLanguage);
            Assert.Equal("US", GlobalSettings.Instance.MeasurementSystem);
            // Devices added under the local user 0 move to the signed-in user 7, so user 0 has
            // none left afterwards.
            Assert.Equal(device.ID, Assert.Single(users.GetDevices(7)).ID);
            Assert.Empty(users.GetDevices(0));
            // Five menu entries mean a valid session. Three mean none, as the logged-out and
            // expired cases below show.
            cloud.App.PumpUntil(() => cloud.App.MenuTitles.Count == 5);
        }

        [Fact]
        public async Task StartKeepsAValidSessionAndDropsAnExpiredOne()
        {
            await using var cloud = await CloudAccount.StartAsync();
            cloud.SignIn(CloudAccount.Name, false, false);

            cloud.Restart();
            cloud.App.PumpUntil(() => cloud.App.MenuTitles.Count == 5);
            Assert.Equal(7, GlobalSettings.Instance.CurrentUser.Id);

            // An expiry a minute in the past makes the stored token invalid at the next start, so
            // the menu drops back to three entries.
            SignInStandIn.Users[CloudAccount.Name].ExpiresOn = DateTimeOffset.UtcNow.AddMinutes(-1);
            cloud.Restart();
            Assert.False(await Locator.Current.GetService<IIdentityService>().isValidToken());
            Assert.Equal(3, cloud.App.MenuTitles.Count);

            // A new sign-in gives the token a new life, which the next start keeps.
            cloud.SignIn(CloudAccount.Name, false, false);
            cloud.Restart();
            cloud.App.PumpUntil(() => cloud.App.MenuTitles.Count == 5);
        }

        [Fact]
        public async Task LogOutEndsTheSession()
        {
            await using var cloud = await CloudAccount.StartAsync();
            cloud.SignIn(CloudAccount.Name, false, false);
            cloud.App.PumpUntil(() => cloud.App.MenuTitles.Count == 5);

            // An answer is queued before the action that asks for it. Here it confirms the logout
            // prompt that the tap raises.
            cloud.App.Answer(true);
            cloud.App.TapMenu(AppResources.Logout);
            cloud.App.PumpUntil(() => cloud.App.MenuTitles.Count == 3);
            Assert.Equal(0, GlobalSettings.Instance.CurrentUser.Id);
            // The access token is removed from secure storage, which is why the following restart
            // finds no valid token.
            Assert.Null(await SecureStorage.GetAsync("AccessToken"));

            cloud.Restart();
            Assert.False(await Locator.Current.GetService<IIdentityService>().isValidToken());
        }

        [Fact]
        public async Task PersonalDataIsSavedButNotWithARequiredFieldEmpty()
        {
            await using var cloud = await CloudAccount.StartAsync();
            cloud.SignIn(CloudAccount.Name, false, false);
            var page = cloud.OpenProfile<PersonalDataPage>(AppResources.PersonalData);
            // Editing starts only after the profile has loaded and the loading indicator has gone,
            // so the loaded values cannot replace the edit.
            cloud.App.PumpUntil(() => page.FindByName<Entry>("UserFirstName").Text == "Anna" && !UserDialogs.IsLoading);

            page.FindByName<Entry>("UserFirstName").Text = "Anne";
            page.ViewModel.SaveChanges.Execute().Subscribe();
            cloud.App.PumpUntil(() => cloud.Shown(AppResources.SavedChanges));
            Assert.Equal("Anne", (string)cloud.Details["givenName"]);

            page.FindByName<Entry>("UserLastName").Text = "";
            page.ViewModel.SaveChanges.Execute().Subscribe();
            cloud.App.PumpUntil(() => cloud.Shown(AppResources.FillOutMandatory));
            // The save with an empty required field is refused, so the cloud still holds the
            // earlier surname.
            Assert.Equal("Berg", (string)cloud.Details["surname"]);
        }

        [Fact]
        public async Task OrganisationOfTheSignedInUserShows()
        {
            await using var cloud = await CloudAccount.StartAsync();
            cloud.SignIn(CloudAccount.Name, false, false);
            var page = cloud.OpenProfile<OrganisationPage>(AppResources.Organisation);

            cloud.App.PumpUntil(() => page.FindByName<Entry>("UserOrganisationName").Text == "Fans Ltd");
            Assert.Equal("Gold", page.FindByName<Entry>("UserOrganisationServiceLevel").Text);
        }

        [Fact]
        public async Task PushNotificationsTurnOnAndOff()
        {
            await using var cloud = await CloudAccount.StartAsync();
            cloud.SignIn(CloudAccount.Name, false, false);
            var page = cloud.OpenProfile<NotificationSettingsPage>(AppResources.Notifications);
            var toggle = page.FindByName<Switch>("NotificationSwitch");

            // A tap while the switch's command still runs is not taken, as on a phone.
            bool idle = false;
            using var _ = page.ViewModel.NotificationSwitchToggledCommand.CanExecute.Subscribe(canExecute => idle = canExecute);
            toggle.IsToggled = true;
            // Waiting for idle as well lets the command finish. Without it, the switch-off below
            // could fall into the still-running command and be ignored.
            cloud.App.PumpUntil(() => GlobalSettings.Instance.NotificationsEnabled && idle);
            var id = (string)Application.Current.Properties["PnsRegistrationId"];
            Assert.True(HostPushNotificationService.Registrations.ContainsKey(id));
            // The push registration ID is also written to the user's first mobile device in the
            // cloud profile.
            Assert.Equal(id, (string)cloud.Details["mobileDevices"][0]["notificationIdentifier"]);

            toggle.IsToggled = false;
            cloud.App.PumpUntil(() => !HostPushNotificationService.Registrations.ContainsKey(id));
            Assert.False(GlobalSettings.Instance.NotificationsEnabled);
        }

        [Fact]
        public async Task NotificationHistoryListsMarksDeletesAndOpensTheDevice()
        {
            await using var cloud = await CloudAccount.StartAsync();
            cloud.SignIn(CloudAccount.Name, false, false);
            await cloud.RegisterAsync(new Device("fan1", true, 12, null) { DeviceName = "Fan", DeviceLocation = new DeviceLocation { Country = "DE" } });
            var data = new Dictionary<string, string> { ["alertType"] = "error", ["deviceId"] = "fan1" };
            cloud.App.MainPage.RemoteMessageRecieved(new RemoteNotification { NotificationId = "n1", Title = "Fan stopped", Data = data });
            // The push that starts the app is stored before the start's sign-in check, so for the local user.
            cloud.Restart("n2");
            var users = StartedApp.Users;
            Assert.Contains(users.GetNotifications(0), n => n.NotificationId == "n2");
            cloud.App.PumpUntil(() => cloud.App.MenuTitles.Count == 5);

            cloud.App.Answer(true);
            ((HomeViewModel)cloud.App.Router.GetCurrentViewModel()).GatewayAlertButtonClickedCommand.Execute().Subscribe();
            // Three entries: the two notifications user 7 already has ("1" and "2") plus n1. n2
            // was stored for user 0 and does not show here.
            cloud.App.PumpUntil(() => cloud.App.Shown is NotificationHistoryPage page && page.ViewModel.Notifications?.Count == 3);
            var history = ((NotificationHistoryPage)cloud.App.Shown).ViewModel;

            // Marking as read is checked both in the list cell and in the stored notification of
            // user 7.
            history.MarkAsReadCommand.Execute(history.Notifications.Single(cell => cell.Identifier == "n1"));
            cloud.App.PumpUntil(() => history.Notifications.Single(cell => cell.Identifier == "n1").Read);
            Assert.True(users.GetNotifications(7).Single(n => n.NotificationId == "n1").Read);
            cloud.App.Answer(true);
            // Deleting the preset "2" takes the list from three entries to two.
            history.OnDeleteCommand.Execute(history.Notifications.Single(cell => cell.Identifier == "2"));
            cloud.App.PumpUntil(() => history.Notifications.Count == 2);
            Assert.DoesNotContain(users.GetNotifications(7), n => n.NotificationId == "2");

            cloud.App.Answer(true);
            // n1 carries deviceId "fan1", so selecting it opens that device's settings.
            history.NotificationItemSelectedCommand.Execute(history.Notifications.Single(cell => cell.Identifier == "n1").Notification).Subscribe();
            cloud.App.PumpUntil(() => cloud.App.Shown is IoTDeviceGeneralSettingsPage page && page.ViewModel.Device?.DeviceName == "Fan");

            cloud.App.Router.NavigateBack.Execute().Subscribe();
            cloud.App.Answer(true);
            // The toolbar delete clears every remaining notification of user 7, not only the
            // selected one.
            history.DeleteToolBarButton_ClickedCommand.Execute(null);
            cloud.App.PumpUntil(() => !users.GetNotifications(7).Any());
        }

        [Fact]
        public async Task SelectingAReadAlertLeavesItRead()
        {
            await using var cloud = await CloudAccount.StartAsync();
            cloud.SignIn(CloudAccount.Name, false, false);
            cloud.App.Answer(true);
            ((HomeViewModel)cloud.App.Router.GetCurrentViewModel()).GatewayAlertButtonClickedCommand.Execute().Subscribe();
            cloud.App.PumpUntil(() => cloud.App.Shown is NotificationHistoryPage page && page.ViewModel.Notifications?.Count == 2);
            var history = ((NotificationHistoryPage)cloud.App.Shown).ViewModel;
            history.MarkAsReadCommand.Execute(history.Notifications.Single(cell => cell.Identifier == "1"));
            cloud.App.PumpUntil(() => history.Notifications.Single(cell => cell.Identifier == "1").Read);

            // The prompt is declined, so the alert text is shown instead. The read flag set above
            // must not be reset by the selection.
            cloud.App.Answer(false);
            history.NotificationItemSelectedCommand.Execute(history.Notifications.Single(cell => cell.Identifier == "1").Notification).Subscribe();
            cloud.App.PumpUntil(() => cloud.Shown("Notification of status change to 'WARNING'"));
            Assert.True(StartedApp.Users.GetNotifications(7).Single(n => n.NotificationId == "1").Read);
        }

        [Fact]
        public async Task AnEndDeviceWithoutLocationOpensFromTheNotificationHistory()
        {
            await using var cloud = await CloudAccount.StartAsync();
            cloud.SignIn(CloudAccount.Name, false, false);
            // This device has no DeviceLocation. Its settings page must still open with all five
            // detail rows.
            await cloud.RegisterAsync(new Device("fan2", true, 12, null) { DeviceName = "Fan 2" });
            cloud.App.MainPage.RemoteMessageRecieved(new RemoteNotification { NotificationId = "n3", Title = "Fan stopped", Data = new Dictionary<string, string> { ["deviceId"] = "fan2" } });

            cloud.App.Answer(true);
            ((HomeViewModel)cloud.App.Router.GetCurrentViewModel()).GatewayAlertButtonClickedCommand.Execute().Subscribe();
            cloud.App.PumpUntil(() => cloud.App.Shown is NotificationHistoryPage page && page.ViewModel.Notifications?.Count == 3);
            var history = ((NotificationHistoryPage)cloud.App.Shown).ViewModel;
            cloud.App.Answer(true);
            history.NotificationItemSelectedCommand.Execute(history.Notifications.Single(cell => cell.Identifier == "n3").Notification).Subscribe();
            // Five detail rows show that the page loaded fully, even though the device has no
            // location.
            cloud.App.PumpUntil(() => cloud.App.Shown is IoTDeviceGeneralSettingsPage page && page.ViewModel.DeviceDetails?.Count == 5);
            Assert.Equal("Fan 2", cloud.Input<Entry>(AppResources.Name).Text);
        }

        [Fact]
        public async Task AGatewayOfTheUserIsPickedWithItsPassword()
        {
            await using var cloud = await CloudAccount.StartAsync();
            cloud.SignIn(CloudAccount.Name, false, false);
            await cloud.RegisterAsync(new Device("gw1", true, 11, "secret") { DeviceName = "Gateway 1", DeviceLocation = new DeviceLocation { Country = "DE" } }, gateway: true);

            // Answering yes leads to picking an existing gateway. The test below answers no and
            // creates a new one.
            cloud.App.Answer(true);
            ((HomeViewModel)cloud.App.Router.GetCurrentViewModel()).QuabeTroAsGatewayConfigurationButtonClickedCommand.Execute().Subscribe();
            cloud.App.PumpUntil(() => PopupNavigation.Instance.PopupStack.LastOrDefault() is GatewaySelectionPage page && page.ViewModel.Devices != null);
            var selection = ((GatewaySelectionPage)PopupNavigation.Instance.PopupStack.Last()).ViewModel;
            // A wrong password is queued first. The pick is refused and GatewayId stays null.
            cloud.App.Answer("guess");
            // Picked on the main thread, where the check goes on after it awaits, as on a phone.
            Xamarin.Forms.Device.BeginInvokeOnMainThread(() => selection.SelectedDevice = selection.Devices.Single(gateway => gateway.DeviceId == "gw1"));
            cloud.App.PumpUntil(() => cloud.Shown(AppResources.PasswordDidNotMatch));
            Assert.Null(GlobalSettings.Instance.GatewayId);

            cloud.App.Answer("secret");
            Xamarin.Forms.Device.BeginInvokeOnMainThread(() => selection.SelectedDevice = selection.Devices.Single(gateway => gateway.DeviceId == "gw1"));
            // The selection popup must also be closed before the settings page counts as fully
            // shown.
            cloud.App.PumpUntil(() => cloud.App.Shown is IoTDeviceGeneralSettingsPage page && page.ViewModel.Device?.DeviceName == "Gateway 1"
                && !PopupNavigation.Instance.PopupStack.OfType<GatewaySelectionPage>().Any());
            Assert.Equal("gw1", GlobalSettings.Instance.GatewayId);
            Assert.True(((IoTDeviceGeneralSettingsPage)cloud.App.Shown).ViewModel.IsEditing);

            // After a restart Home's gateway configuration edits the gateway picked.
            cloud.Restart();
            cloud.App.PumpUntil(() => cloud.App.MenuTitles.Count == 5);
            ((HomeViewModel)cloud.App.Router.GetCurrentViewModel()).QuabeTroAsGatewayConfigurationButtonClickedCommand.Execute().Subscribe();
            cloud.App.PumpUntil(() => cloud.App.Shown is IoTDeviceGeneralSettingsPage page && page.ViewModel.Device?.DeviceName == "Gateway 1");
            Assert.True(((IoTDeviceGeneralSettingsPage)cloud.App.Shown).ViewModel.IsEditing);
        }

        [Fact]
        public async Task ANewMobileGatewayIsCreatedWithVariantOrganisationAndGroup()
        {
            await using var cloud = await CloudAccount.StartAsync();
            cloud.SignIn(CloudAccount.Name, false, false);
            // Every blob read returns this single-quoted JSON definition. The variant must exist
            // before a new gateway can be created with it.
            cloud.Backend.ReadBlob = name => "{'ProductVariant':{'name':'QuabeTro','partNumber':'QuabeTro','isCommunicationEndpoint':true,'sensoric':[]}}";
            await cloud.Client.productVariantController.Value.createProductVariantByJsonDefAsync("quabetro.json");

            cloud.App.Answer(false);
            ((HomeViewModel)cloud.App.Router.GetCurrentViewModel()).QuabeTroAsGatewayConfigurationButtonClickedCommand.Execute().Subscribe();
            cloud.App.PumpUntil(() => cloud.App.Shown is IoTDeviceGeneralSettingsPage);
            cloud.Input<Entry>(AppResources.GatewayPassword).Text = "secret";
            cloud.Input<Picker>(AppResources.Organisation).SelectedItem = "Fans Ltd";
            cloud.Input<Picker>(AppResources.Groups).SelectedItem = "Pumps";
            var settings = ((IoTDeviceGeneralSettingsPage)cloud.App.Shown).ViewModel;
            // Saving waits until the save button is enabled and the picked group has reached the
            // device. Otherwise the save could go out without the group.
            cloud.App.PumpUntil(() => settings.IsSafeButtonEnabled && settings.Device.DeviceGroups?.Count == 1);
            settings.SaveCommand.Execute().Subscribe();

            cloud.App.PumpUntil(() => settings.IsEditing);
            var gateway = await cloud.DeviceAsync(GlobalSettings.Instance.GatewayId);
            Assert.Equal(("secret", "QuabeTro", "Fans Ltd", "Pumps"), ((string)gateway["gatewayPassword"], (string)gateway["productVariant"]["name"], (string)gateway["deviceOrgUnit"]["name"], (string)gateway["deviceGroups"][0]["name"]));
            // The new gateway also becomes the user's mobile gateway.
            Assert.Equal(GlobalSettings.Instance.GatewayId, GlobalSettings.Instance.CurrentUser.MobileGateway.DeviceId);
        }

        [Fact]
        public async Task TheGatewaysDetailsLocationOrgUnitGroupsAndPhotoAreSaved()
        {
            await using var cloud = await CloudAccount.StartAsync();
            cloud.SignIn(CloudAccount.Name, false, false);
            var location = new DeviceLocation { Country = "DE", City = "Berlin" };
            await cloud.RegisterAsync(new Device("gw1", true, 11, "secret") { DeviceName = "Gateway 1", DeviceOrgUnitId = 1, DeviceLocation = location }, gateway: true);
            // With GatewayId already set, the configuration button opens the gateway for editing
            // without any prompt, so no answer is queued.
            GlobalSettings.Instance.GatewayId = "gw1";
            ((HomeViewModel)cloud.App.Router.GetCurrentViewModel()).QuabeTroAsGatewayConfigurationButtonClickedCommand.Execute().Subscribe();
            cloud.App.PumpUntil(() => cloud.App.Shown is IoTDeviceGeneralSettingsPage page && page.ViewModel.IsEditing);
            var settings = ((IoTDeviceGeneralSettingsPage)cloud.App.Shown).ViewModel;

            cloud.Input<Entry>(AppResources.Name).Text = "Hall gateway";
            cloud.Input<Entry>(AppResources.City).Text = "Ulm";
            cloud.Input<Picker>(AppResources.Groups).SelectedItem = "Fans";
            var branch = (View)cloud.Input<Entry>(AppResources.OrganisationUnit).Parent;
            ((TapGestureRecognizer)branch.GestureRecognizers[0]).SendTapped(branch);
            // The unit tree offers a single root, and picking it sets the org unit to "Plant".
            cloud.App.PumpUntil(() => PopupNavigation.Instance.PopupStack.LastOrDefault() is TreeViewPopupPage tree && tree.ViewModel.ItemsSource.Count == 1);
            var units = ((TreeViewPopupPage)PopupNavigation.Instance.PopupStack.Last()).ViewModel;
            units.CellButtonClicked.Execute(units.ItemsSource.Single());
            cloud.App.PumpUntil(() => settings.IsSafeButtonEnabled && settings.Device.DeviceOrgUnit?.Name == "Plant");
            settings.SaveCommand.Execute().Subscribe();
            cloud.App.PumpUntil(() => cloud.Shown(AppResources.DeviceGroupsUpdated));

            var photo = Path.Combine(cloud.App.DataFolder, "hall.png");
            File.WriteAllBytes(photo, new byte[] { 137, 80, 78, 71 });
            // The next photo the media picker returns is this file.
            CrossMedia.NextPhoto = photo;
            cloud.App.Answer(true);
            ((TapGestureRecognizer)cloud.Input<Image>(AppResources.DeviceDetails).GestureRecognizers[0]).Command.Execute(null);
            cloud.App.PumpUntil(() => PopupNavigation.Instance.PopupStack.LastOrDefault() is ImagePopupPage);
            var image = (ImagePopupPage)PopupNavigation.Instance.PopupStack.Last();
            // The photo is picked before OK, so OK uploads the new image.
            await image.EditButton_ClickedAsync();
            image.OkButton_ClickedCommand.Execute(null);
            cloud.App.PumpUntil(() => cloud.Shown(AppResources.ImageUploadSuccess));

            var gateway = await cloud.DeviceAsync("gw1");
            Assert.Equal(("Hall gateway", "Ulm", "Plant", "Fans"), ((string)gateway["deviceName"], (string)gateway["deviceLocation"]["city"], (string)gateway["deviceOrgUnit"]["name"], (string)gateway["deviceGroups"][0]["name"]));
            // The photo URL the app keeps must match the one saved in the cloud.
            Assert.Equal(settings.Device.DevicePhotoUrl, (string)gateway["devicePhotoUrl"]);
        }

        /// <summary>Signs in, registers the phone as gateway gw1 on the hub and connects a WiFi fan's device tabs.</summary>
        private static async Task<(FanDevice, TabbedDeviceViewModel)> ConnectFanAsMobileGatewayAsync(CloudAccount cloud, IoTHubServer hub)
        {
            // The hub must be listening before its port is handed to the backend.
            await hub.StartAsync();
            cloud.Backend.HubPort = hub.Port;
            cloud.SignIn(CloudAccount.Name, false, false);
            var gateway = new Device("gw1", true, 11, "secret") { DeviceName = "Phone" };
            await cloud.RegisterAsync(gateway, gateway: true);
            // Both the setting and the user's mobile gateway point at gw1, so uploads go out as
            // gw1.
            GlobalSettings.Instance.GatewayId = "gw1";
            GlobalSettings.Instance.CurrentUser.MobileGateway = gateway;
            // The fan's unit ID, 247, must equal the device's ModbusAddress, or the fan would not
            // answer.
            var fan = new FanDevice(new FanSettings { UnitId = 247 });
            var device = new ZAWiFiDevice(new BelteMexLoadMenuManager().GetDeviceMainMenuItem("0100"))
                { Title = "Fan", IPv4Address = "127.0.0.1", Port = fan.StartTcp("127.0.0.1"), ProductCode = "0100", ModbusAddress = 247, ConnectionType = ConnectionTechnology.WiFi };
            var service = device.getDeviceService();
            // The device tabs are built only on a connected service.
            Assert.True(await service.ConnectAsync());
            return (fan, new TabbedDeviceViewModel(service));
        }

        [Fact]
        public async Task LiveDataOfAConnectedFanGoesToTheHubUntilStopped()
        {
            await using var cloud = await CloudAccount.StartAsync();
            await using var hub = new IoTHubServer();
            var (fan, tabs) = await ConnectFanAsMobileGatewayAsync(cloud, hub);

            cloud.App.Answer(true);
            // The same command starts and stops the transfer, and each call asks for a
            // confirmation first.
            tabs.uploadDeviceData_ClickedCommand.Execute().Subscribe();
            cloud.App.PumpUntil(() => tabs.IsDataBeingTransferred);
            // Waits up to 20 seconds for a telemetry event sent by gw1.
            Assert.NotNull(hub.WaitForEvent("gw1", body => body.Contains("telemetry"), TimeSpan.FromSeconds(20)));

            cloud.App.Answer(true);
            tabs.uploadDeviceData_ClickedCommand.Execute().Subscribe();
            cloud.App.PumpUntil(() => !tabs.IsDataBeingTransferred);
            // The simulated fan is not covered by await using, so it is stopped by hand.
            fan.Stop();
        }

        [Fact]
        public async Task ARunningTransferIsStoppedWhenTheDeviceIsDisconnected()
        {
            await using var cloud = await CloudAccount.StartAsync();
            await using var hub = new IoTHubServer();
            var (fan, tabs) = await ConnectFanAsMobileGatewayAsync(cloud, hub);
            cloud.App.Answer(true);
            tabs.uploadDeviceData_ClickedCommand.Execute().Subscribe();
            cloud.App.PumpUntil(() => tabs.IsDataBeingTransferred);

            // The disconnect is not awaited here, so the main-thread work it needs can still be
            // pumped.
            var disconnected = tabs.DisconnectAsync();
            cloud.App.PumpUntil(() => disconnected.IsCompleted && !tabs.IsDataBeingTransferred);
            // Ending the transfer must also clear the global flag, not only the view model's.
            Assert.False(GlobalSettings.Instance.IsDataBeingTransferred);
            fan.Stop();
        }
    }
}
