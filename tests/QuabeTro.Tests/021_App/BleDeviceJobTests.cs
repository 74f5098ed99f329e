using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reactive.Linq;
using System.Reactive.Threading.Tasks;
using Acr.UserDialogs;
using FanFirmware;
using Plugin.BluetoothLE;
using Plugin.FilePicker;
using QuabeTro.LanguageResources;
using QuabeTro.Messages;
using QuabeTro.Models;
using QuabeTro.Pages;
using QuabeTro.Services;
using QuabeTro.ViewModels;
using ReactiveUI;
using Rg.Plugins.Popup.Services;
using Xamarin.Forms;
using Xunit;

namespace QuabeTro.Tests.App
{
    /// <summary>
    /// BLE fans on the simulated radio: My devices' scan, adding and connecting (J20-J22), device info (J28), the PIN
    /// for the access level (J36), the fan's error log and statistics files (J40-J43).
    /// </summary>
    [Collection("App")]
    public sealed class BleDeviceJobTests : IDisposable
    {
        private readonly StartedApp app = StartedApp.Start();
        private readonly FanDevice fan = new FanDevice(new FanSettings { UnitId = 1, Pin = 4711 });
        private readonly SimulatedDevice radio;

        public BleDeviceJobTests()
        {
            // No scan of an earlier test runs on, as in a new process.
            CrossBleAdapter.Simulated.StopScan();
            // BLE 14.02, product 0100, firmware 13.37, unit 1.
            radio = Advertise("ZA1402010013370001", fan);
            app.PumpUntil(() => app.MenuTitles != null);
        }

        private readonly List<SimulatedDevice> radios = new List<SimulatedDevice>();

        private SimulatedDevice Advertise(string name, FanDevice fanDevice)
        {
            var device = new SimulatedDevice(name, -58, CyleRo.SERVICE_ID, CyleRo.CHARACTERISTIC_NOTIFY_ID,
                CyleRo.CHARACTERISTIC_WRITE_ID, fanDevice.FrameAnswer());
            CrossBleAdapter.Simulated.Add(device);
            radios.Add(device);
            return device;
        }

        /// <summary>Home, "Add device", then the connection type chosen in the popup.</summary>
        public static void ChooseConnectionType(StartedApp app, string type)
        {
            ((HomeViewModel)app.Router.GetCurrentViewModel()).AddDeviceButtonClickedCommand.Execute().Subscribe();
            app.PumpUntil(() => PopupNavigation.Instance.PopupStack.OfType<ChooseConnectionTypePopupPage>().Any());
            var popup = PopupNavigation.Instance.PopupStack.OfType<ChooseConnectionTypePopupPage>().Single();
            popup.FindByName<ListView>("ListView").SelectedItem = ((ChooseConnectionTypeViewModel)popup.BindingContext).ConnectionTypeList.Single(item => item.Title == type);
        }

        private string LastDialog => UserDialogs.Shown.Last();

        public void Dispose()
        {
            // The app lets go of a connected fan before its radio goes.
            app.Dispose();
            CrossBleAdapter.Simulated.StopScan();
            foreach (var device in radios)
            {
                device.CancelConnection();
                CrossBleAdapter.Simulated.Remove(device);
            }
        }

        /// <summary>The fan saved for user 0 as the app saves a BLE device.</summary>
        private void SaveFan(SimulatedDevice device, string serialNumber = null)
        {
            StartedApp.Users.upsert(0, new CyleRo(device.Name, device.Uuid, new BelteMexLoadMenuManager().GetDeviceMainMenuItem(device.Name.Substring(6, 4))) { SerialNumber = serialNumber });
        }

        /// <summary>
        /// A second-generation fan (product 0101, unit 2), with its own files: it checks the serial number with the
        /// PIN as its network key.
        /// </summary>
        private (FanDevice Fan, SimulatedDevice Radio) SecondGeneration()
        {
            var second = new FanDevice(new FanSettings { UnitId = 2, NetworkKey = 4711, SerialNumber = "12345678/001" });
            second.Fan.Store.InputRegisters[FanDevice.ProductCodeRegister] = 0x0101;
            second.AddDefaultFiles();
            return (second, Advertise("ZA1402010113400002", second));
        }

        /// <summary>The fan, saved with its PIN, chosen in My devices: its tabs show.</summary>
        private TabbedDeviceViewModel ConnectSaved(SimulatedDevice device, string serialNumber = null)
        {
            SaveFan(device, serialNumber);
            Plugin.SecureStorage.CrossSecureStorage.Current.SetValue(device.Uuid.ToString(), "4711");
            var list = OpenMyDevices();
            list.Item_SelectedCommand.Execute(list.GroupedDevices.Single().Single()).Subscribe();
            app.PumpUntil(() => app.Shown is TabbedDevicePage);
            return ((TabbedDevicePage)app.Shown).ViewModel;
        }

        /// <summary>The device settings page of the connected fan, opened from its title.</summary>
        private DeviceSettingsViewModel OpenInfo(TabbedDeviceViewModel tabs)
        {
            tabs.openInfoDevicePage_ClickedCommand.Execute().Subscribe();
            app.PumpUntil(() => app.Shown is DeviceSettingsPage);
            return ((DeviceSettingsPage)app.Shown).ViewModel;
        }

        private MyDevicesViewModel OpenMyDevices()
        {
            app.TapMenu("My devices");
            app.PumpUntil(() => app.Shown is MyDevicesPage page && page.ViewModel.GroupedDevices.Count > 0);
            return (MyDevicesViewModel)app.Router.GetCurrentViewModel();
        }

        [Fact]
        public void MyDevicesScansInTheBackgroundAndShowsTheSignalOfASavedFan()
        {
            SaveFan(radio);
            var list = OpenMyDevices();

            var cell = list.GroupedDevices.Single().Single();
            app.PumpUntil(() => cell.Rssi == -58 && cell.ImageSignalStrength?.ToString() == "File: signal_4.png");
            Assert.True(list.IsScanning);
            list.StopScan();
        }

        [Fact]
        public void MyDevicesScanGoesOnPastASavedFanThatAdvertisesAShortName()
        {
            var shortName = Advertise("ZA14", fan);
            StartedApp.Users.upsert(0, new CyleRo(radio.Name, shortName.Uuid, new BelteMexLoadMenuManager().GetDeviceMainMenuItem("0100")));
            CrossBleAdapter.Simulated.Remove(radio);
            var list = OpenMyDevices();

            var cell = list.GroupedDevices.Single().Single();
            app.PumpUntil(() => cell.Rssi == -58);
            // The fan advertises again.
            System.Threading.Thread.Sleep(600);
            app.PumpUntil(() => true);
            Assert.True(list.IsScanning);
            list.StopScan();
        }

        [Fact]
        public void AScanFilteredByProductCodeGoesOnPastANearbyDeviceWithAShortName()
        {
            Advertise("ZA14", new FanDevice(new FanSettings { UnitId = 3 }));
            ChooseConnectionType(app, "Bluetooth");
            app.PumpUntil(() => app.Shown is DeviceListPage page && page.ViewModel.DeviceList.Any(cell => cell.ID == radio.Uuid));
            var list = ((DeviceListPage)app.Shown).ViewModel;

            list.CurrentFilterOption = AppResources.ProductCode;
            list.CurrentFilterValue = "0100";
            list.FilterValuesIndexChangedCommand.Execute(null);
            app.PumpUntil(() => list.DeviceList.Any(cell => cell.ID == radio.Uuid));
            // Both devices advertise again while the filter is on.
            System.Threading.Thread.Sleep(600);
            app.PumpUntil(() => true);
            Assert.True(list.IsScanning);
            list.StopScan();
        }

        [Fact]
        public void ANewFanIsAddedWithItsSerialNumberTypedInAndItsPin()
        {
            // A second-generation fan asks for its serial number.
            var second = SecondGeneration().Radio;
            ChooseConnectionType(app, "Bluetooth");
            app.PumpUntil(() => app.Shown is DeviceListPage page && page.ViewModel.DeviceList.Any(cell => cell.ID == second.Uuid));
            var found = ((DeviceListPage)app.Shown).ViewModel.DeviceList.Single(cell => cell.ID == second.Uuid);
            Assert.Equal(("0101", "13.40", (byte)2), (found.Device.ProductCode, found.Device.Firmware, found.Device.ModbusAddress));

            ((DeviceListPage)app.Shown).ViewModel.Item_SelectedCommand.Execute((BelteMex)found.Device).Subscribe();
            app.PumpUntil(() => app.Shown is ScanBarcodePage);
            var scan = app.Shown;
            scan.FindByName<Button>("ManualInputButton").SendClicked();
            var entry = scan.FindByName<Entry>("BarcodeEntry");
            entry.Text = "1234567/001";
            entry.SendCompleted();
            app.PumpUntil(() => LastDialog.Contains(AppResources.InvalidSerialNumberTitle));
            entry.Text = "12345678/001";
            entry.SendCompleted();
            app.PumpUntil(() => app.Shown is VerifyPinPage);

            var verify = (VerifyPinPage)app.Shown;
            verify.ViewModel.Pin = "1234";
            verify.ViewModel.pinEntryCompletedCommand.Execute().Subscribe();
            app.PumpUntil(() => LastDialog.Contains(AppResources.PINnotValid));
            Assert.Empty(StartedApp.Users.GetDevices(0));
            verify.ViewModel.Pin = "4711";
            verify.ViewModel.pinEntryCompletedCommand.Execute().Subscribe();
            app.PumpUntil(() => app.Shown is MyDevicesPage page && page.ViewModel.GroupedDevices.Count > 0);

            var saved = (CyleRo)StartedApp.Users.GetDevice(0, second.Uuid);
            Assert.Equal(("12345678/001", "0101"), (saved.SerialNumber, saved.ProductCode));
            Assert.Equal("4711", Plugin.SecureStorage.CrossSecureStorage.Current.GetValue(second.Uuid.ToString()));
        }

        [Fact]
        public void ASavedFanWhosePinChangedConnectsFromItsRowWithTheNewPinAfterAWrongOneAndItsDashboardReadsTheFan()
        {
            SaveFan(radio);
            Plugin.SecureStorage.CrossSecureStorage.Current.SetValue(radio.Uuid.ToString(), "1234");
            var list = OpenMyDevices();
            var row = list.GroupedDevices.Single().Single();
            app.Answer(true, "1234");
            var refused = list.Item_SelectedCommand.Execute(row).ToTask();
            app.PumpUntil(() => refused.IsCompleted);
            Assert.Contains(AppResources.PINnotValid, LastDialog);
            app.Answer(true, "4711");
            list.Item_SelectedCommand.Execute(row).Subscribe();
            app.PumpUntil(() => app.Shown is TabbedDevicePage);
            var device = ((TabbedDevicePage)app.Shown).ViewModel.CurrentDevice;
            Assert.True(fan.Unlocked && device.Authenticated);
            Assert.Equal("4711", Plugin.SecureStorage.CrossSecureStorage.Current.GetValue(radio.Uuid.ToString()));
            var fanRegisters = fan.Fan.Store;
            app.PumpUntil(() => new[] { 14, 27, 33 }.All(i => device.DataStore.InputRegisters.TryGetValue(i, out int value) && value == fanRegisters.InputRegisters[i])
                && device.DataStore.HoldingRegisters.TryGetValue(2, out int speed) && speed == fanRegisters.HoldingRegisters[2]);
        }

        [Fact]
        public void WhenTheLinkIsLostTheAppSaysSoAndReturnsToMyDevices()
        {
            ConnectSaved(radio);
            radio.CancelConnection();
            app.PumpUntil(() => app.Shown is MyDevicesPage);
            Assert.Contains(AppResources.ConnectionLost, UserDialogs.Shown.Last(shown => shown.StartsWith("Alert")));
        }

        private static DeviceSettingsGrouping<DeviceSpecification.DeviceSpecificationType, DeviceSpecification> Group(
            DeviceSettingsViewModel info, DeviceSpecification.DeviceSpecificationType key) => info.GroupedDeviceProperties.Single(group => group.Key == key);

        [Fact]
        public void DeviceInfoReadsTheFansIdentificationAndProductionDataAndSavesAnEditedAlias()
        {
            var (second, secondRadio) = SecondGeneration();
            foreach (var (id, text) in new[] { (0, "Fan maker"), (1, "0101"), (2, "13.40") })
                second.Settings.Identification[(byte)id] = text;
            var info = OpenInfo(ConnectSaved(secondRadio, "12345678/001"));

            info.RefreshCommand.Execute(DeviceSpecification.DeviceSpecificationType.DeviceIdentification);
            app.PumpUntil(() => Group(info, DeviceSpecification.DeviceSpecificationType.DeviceIdentification).Count == 1);
            info.RefreshCommand.Execute(DeviceSpecification.DeviceSpecificationType.ProductionData);
            app.PumpUntil(() => Group(info, DeviceSpecification.DeviceSpecificationType.ProductionData).Count == 1);
            Assert.Contains(AppResources.VendorName + ": Fan maker", Group(info, DeviceSpecification.DeviceSpecificationType.DeviceIdentification).Single().Description);
            Assert.Contains("12345678/001", Group(info, DeviceSpecification.DeviceSpecificationType.ProductionData).Single().Description);

            app.Answer("Office fan");
            info.ListViewItemSelectedCommand.Execute(Group(info, DeviceSpecification.DeviceSpecificationType.General)
                .Single(row => row.SpecificationType == DeviceSpecification.DeviceSpecificationType.Title)).Subscribe();
            app.PumpUntil(() => StartedApp.Users.GetDevice(0, secondRadio.Uuid).Title == "Office fan");
            Assert.Equal(2, StartedApp.Users.GetDevice(0, secondRadio.Uuid).DeviceSpecifications.Count);
        }

        [Fact]
        public void DeviceInfoShowsARegularIdentificationWithoutTheApplicationName()
        {
            var (second, secondRadio) = SecondGeneration();
            foreach (var (id, text) in new[] { (0, "Fan maker"), (1, "0101"), (2, "13.40"), (3, "fan.example"), (4, "Fan"), (5, "FN-1") })
                second.Settings.Identification[(byte)id] = text;
            var info = OpenInfo(ConnectSaved(secondRadio, "12345678/001"));

            info.RefreshCommand.Execute(DeviceSpecification.DeviceSpecificationType.DeviceIdentification);
            app.PumpUntil(() => Group(info, DeviceSpecification.DeviceSpecificationType.DeviceIdentification).Count == 2);
            Assert.Equal("fan.example", Group(info, DeviceSpecification.DeviceSpecificationType.DeviceIdentification)[1].Title);
        }

        [Fact]
        public void TheMasterPinEnteredOnTheParameterTabRaisesTheAccessLevel()
        {
            fan.Settings.MasterPin = 1234;
            var tabs = ConnectSaved(radio);
            Assert.Equal(2, tabs.CurrentDevice.AccessLevel);

            tabs.ParameterTabVM.PINentry_ClickedCommand.Execute().Subscribe();
            app.PumpUntil(() => app.Shown is PINentryPage);
            var entry = ((PINentryPage)app.Shown).ViewModel;
            entry.Pin = "1234";
            app.Answer(true);
            entry.pinEntry_CompletedCommand.Execute(null);
            app.PumpUntil(() => entry.AccessLevel == "3");
            app.PumpUntil(() => app.Shown is TabbedDevicePage);
            Assert.Equal(3, tabs.CurrentDevice.AccessLevel);
        }

        /// <summary>Where the file picker stand-in finds the file the user picks.</summary>
        private void Picked(string name, byte[] content)
        {
            var path = Path.Combine(app.DataFolder, name);
            File.WriteAllBytes(path, content);
            CrossFilePicker.NextFile = path;
        }

        [Fact]
        public void TheExtendedErrorHistoryIsReadFromTheFansProtocolFileAndSavedAndOpenedAsAFile()
        {
            var (second, secondRadio) = SecondGeneration();
            var errors = ConnectSaved(secondRadio, "12345678/001").DeviceErrorLogTabVM;
            Assert.True(errors.extendedErrorHistoryIsVisible);

            errors.RefreshExtendedErrorListCommand.Execute(null);
            app.PumpUntil(() => errors.ExtendedErrorList.Count == 2);
            Assert.Equal(new[] { "File: IN.png", "File: OUT.png" }, errors.ExtendedErrorList.Select(item => item.InOrOut.ToString()));
            errors.ExtendedErrorListViewItemSelectedCommand.Execute(errors.ExtendedErrorList[0]).Subscribe();
            app.PumpUntil(() => app.Shown is ExtendedErrorDetailPage);
            var detail = ((ExtendedErrorDetailPage)app.Shown).ViewModel;
            Assert.NotNull(detail.Chart);
            Assert.Equal(new[] { 12.5, 13 }, detail.Series[0].ItemsSource.Cast<Values>().Select(point => point.YValues));

            app.Answer(true, "hall");
            errors.SaveErrorFileListCommand.Execute(null);
            var saved = Path.Combine(DependencyService.Get<IDirectory>().getProtocolDir(), "hall.300");
            app.PumpUntil(() => File.Exists(saved));
            CrossFilePicker.NextFile = saved;
            errors.LoadErrorFileListCommand.Execute(null);
            app.PumpUntil(() => errors.ErrorFileList.Count == 2);
            Picked("events.301", second.Settings.Files["EVENTS.301"]);
            errors.LoadErrorFileListCommand.Execute(null);
            app.PumpUntil(() => errors.ErrorFileList.Count == 2 && errors.ErrorFileList.All(item => item.ProtocolDataEvent != null));
            Picked("events.txt", second.Settings.Files["EVENTS.301"]);
            errors.LoadErrorFileListCommand.Execute(null);
            app.PumpUntil(() => LastDialog.Contains(AppResources.InvalidFileExtensionTitle));
        }

        [Fact]
        public void AnEventLogFileOpenedIsShownUnderItsNameAndDate()
        {
            var (second, secondRadio) = SecondGeneration();
            var errors = ConnectSaved(secondRadio, "12345678/001").DeviceErrorLogTabVM;
            Picked("events.301", second.Settings.Files["EVENTS.301"]);
            errors.LoadErrorFileListCommand.Execute(null);
            app.PumpUntil(() => errors.ErrorFileList.Count == 2);
            Assert.StartsWith("events.301 (", errors.ErrorFileRefreshDateTime);
        }

        [Fact]
        public void StatisticsAreReadFromTheFansStatisticsFileWithProgressSavedOpenedAndCharted()
        {
            var (second, secondRadio) = SecondGeneration();
            var statistics = ConnectSaved(secondRadio, "12345678/001").StatistiTabVM;
            var progress = new List<double>();
            MessagingCenter.Subscribe<FtpTransferProgressMessage>(this, "FtpTransferProgressMessage", message => progress.Add(message.ProgressValue));

            statistics.RefreshStatisticListCommand.Execute(null);
            app.PumpUntil(() => statistics.ChartList.Count == 1);
            Assert.Equal("Internal temperature", statistics.ChartList[0].UserDataGroupType);
            MessagingCenter.Unsubscribe<FtpTransferProgressMessage>(this, "FtpTransferProgressMessage");
            Assert.Equal(1, progress.Last());

            app.Answer(true, "hall");
            statistics.SaveStatisticFileListCommand.Execute(null);
            var saved = Path.Combine(DependencyService.Get<IDirectory>().getStatisticDir(), "hall.100");
            app.PumpUntil(() => File.Exists(saved));
            Picked("hall.txt", File.ReadAllBytes(saved));
            statistics.LoadStatisticFileListCommand.Execute(null);
            app.PumpUntil(() => LastDialog.Contains(AppResources.InvalidStatistcFileExtensionMsg));
            CrossFilePicker.NextFile = saved;
            statistics.LoadStatisticFileListCommand.Execute(null);
            app.PumpUntil(() => statistics.ChartFileList.Count == 1);

            statistics.NavigateToDetailCommand.Execute(statistics.ChartList[0]).Subscribe();
            app.PumpUntil(() => app.Shown is StatisticTabDetailPage);
            var chart = ((StatisticTabDetailPage)app.Shown).ViewModel;
            Assert.True(chart.ChartViewIsVisible);
            Assert.Equal(new double[] { 0, 100, 400, 500, 150, 50, 0, 0, 0 }, chart.Data.Select(point => point.YValues));
        }
    }
}
