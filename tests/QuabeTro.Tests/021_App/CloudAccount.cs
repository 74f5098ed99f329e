using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Net;
using System.Threading.Tasks;
using Acr.UserDialogs;
using CloudBackend;
using DranoDor.IoT.API;
using DranoDor.IoT.API.ResponseMessages;
using DranoDor.IoT.Models.ProductVariants.Devices;
using DranoDor.IoT.Models.Shared;
using Microsoft.Identity.Client;
using Newtonsoft.Json.Linq;
using QuabeTro.LanguageResources;
using QuabeTro.Messages;
using QuabeTro.Pages;
using QuabeTro.Services;
using QuabeTro.Tests.IoTAPI;
using Xamarin.Forms;
using Xunit;
using Device = DranoDor.IoT.Models.ProductVariants.Devices.Device;

namespace QuabeTro.Tests.App
{
    /// <summary>
    /// The backend stand-in with one cloud user, who may sign in at the sign-in stand-in, and the app started against
    /// it through the host's setting QUABETRO_BACKEND_URL.
    /// </summary>
    internal sealed class CloudAccount : IAsyncDisposable
    {
        public const string Name = "anna@example.org";
        public const string Token = "anna-token";

        public CloudBackendServer Backend { get; } = new CloudBackendServer();

        public StartedApp App { get; private set; }

        /// <summary>The cloud client of the user's web portal, signed in as the user.</summary>
        public ZaCloudClient Client { get; } = new ZaCloudClient();

        /// <summary>The user's details at the backend.</summary>
        public JObject Details => Backend.Tokens[Token];

        public static async Task<CloudAccount> StartAsync()
        {
            var cloud = new CloudAccount();
            cloud.Backend.Tokens[Token] = JObject.FromObject(new
            {
                id = 7, email = "Anna@example.org", givenName = "Anna", surname = "Berg", salutation = "Ms",
                organization = new { id = 1, name = "Fans Ltd", organizationType = "Customer", country = "DE", serviceLevel = "Gold" },
                profile = new { preferredLanguage = "de", measurementSystem = "imperial", country = "DE" },
            });
            cloud.Backend.OrgUnits.Add(JObject.FromObject(new { id = 1, name = "Fans Ltd", orgUnitType = "Organization", parentId = 0 }));
            cloud.Backend.OrgUnits.Add(JObject.FromObject(new { id = 2, name = "Plant", orgUnitType = "Subunit", parentId = 1 }));
            cloud.Backend.Groups.Add(JObject.FromObject(new { id = 1, name = "Fans" }));
            cloud.Backend.Groups.Add(JObject.FromObject(new { id = 2, name = "Pumps" }));
            SignInStandIn.Users[Name] = new SignInUser { Password = "secret", AccessToken = Token };
            lock (SignInStandIn.Accounts)
                SignInStandIn.Accounts.Clear();
            await cloud.Backend.StartAsync();
            cloud.Client.initClient(new AuthResponseMessage { access_token = Token }, cloud.Backend.Url);
            Environment.SetEnvironmentVariable("QUABETRO_BACKEND_URL", cloud.Backend.Url);
            UserDialogs.Answers.Clear();
            cloud.App = StartedApp.Start();
            cloud.App.PumpUntil(() => cloud.App.MenuTitles != null);
            return cloud;
        }

        /// <summary>Taps the profile button on Home and signs in as that user with these answers to the questions.</summary>
        public void SignIn(string user, params object[] answers)
        {
            UserDialogs.Shown.Clear();
            SignInStandIn.NextInteractiveUser = user;
            App.Answer(answers);
            App.PumpUntil(() => App.Shown is HomePage home && home.ToolbarItems[0].Command != null);
            App.Shown.ToolbarItems[0].Command.Execute(null);
            App.PumpUntil(() => UserDialogs.Shown.Any(shown => shown.StartsWith("Toast") || shown.StartsWith("Alert")));
        }

        /// <summary>Registers a gateway or a device at the backend, as the user's web portal does.</summary>
        public async Task RegisterAsync(Device device, bool gateway = false)
        {
            var devices = Client.deviceController.Value;
            var created = gateway ? await devices.createCommEndpointAsync(Cloud.Json(new GatewayCreateCommand(device)))
                : await devices.createDeviceAsync(Cloud.Json(new DeviceCreateCommand(device)));
            Assert.Equal(HttpStatusCode.Created, created.StatusCode);
        }

        /// <summary>A device as the backend holds it.</summary>
        public async Task<JObject> DeviceAsync(string deviceId) =>
            JObject.Parse(await (await Client.deviceController.Value.getDeviceByDeviceIdAsync(deviceId)).Content.ReadAsStringAsync());

        /// <summary>The input below the title of a detail on the IoT device settings page, once it shows.</summary>
        public T Input<T>(string title) where T : View
        {
            StackLayout Row() => Tree(App.Shown).OfType<StackLayout>().FirstOrDefault(row => row.Children.FirstOrDefault() is Label label && label.Text?.TrimEnd(' ', '*') == title);
            App.PumpUntil(() => Row() != null && Tree(Row()).OfType<T>().Any());
            return Tree(Row()).OfType<T>().First();
        }

        private static IEnumerable<Element> Tree(Element element) =>
            ((IElementController)element).LogicalChildren.SelectMany(Tree).Prepend(element);

        /// <summary>Opens "Profile data" from the side menu and taps the row of that title; gives the page that opens.</summary>
        public T OpenProfile<T>(string row) where T : Page
        {
            App.TapMenu(AppResources.ProfileData);
            App.PumpUntil(() => App.Shown is ProfilePage page && page.ViewModel.ProfileData?.Count == 4);
            var profile = (ProfilePage)App.Shown;
            // Tapped on the main thread, where the page's loading goes on after it awaits, as on a phone.
            Xamarin.Forms.Device.BeginInvokeOnMainThread(() => profile.FindByName<ListView>("ListViewProfile").NotifyRowTapped(profile.ViewModel.ProfileData.ToList().FindIndex(item => item.Title == row), null));
            App.PumpUntil(() => App.Shown is T);
            return (T)App.Shown;
        }

        /// <summary>Stops the app and starts it again in the same data folder (by a tap on that notification).</summary>
        public void Restart(string notificationId = null)
        {
            App = App.Restart(notificationId);
            App.PumpUntil(() => App.MenuTitles != null);
        }

        public bool Shown(string dialog) => UserDialogs.Shown.Any(shown => shown.Contains(dialog));

        public async ValueTask DisposeAsync()
        {
            App.Dispose();
            // The next test's app starts as in a new process: nobody signed in, no gateway chosen, in English.
            GlobalSettings.Instance.CurrentUser = null;
            GlobalSettings.Instance.AuthResponseMsg = null;
            GlobalSettings.Instance.GatewayId = null;
            DependencyService.Get<ILocalize>().SetLocale(new CultureInfo("en-US"));
            MessagingCenter.Send<object, CultureChangedMessage>(this, "CultureChangedMessage", new CultureChangedMessage("en-US"));
            SignInStandIn.Users.Remove(Name);
            Environment.SetEnvironmentVariable("QUABETRO_BACKEND_URL", null);
            await Backend.DisposeAsync();
        }
    }
}
