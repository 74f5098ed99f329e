using System;
using System.Collections.Generic;
using System.Linq;
using Acr.UserDialogs;
using System.Reactive.Linq;
using FanFirmware;
using Plugin.BluetoothLE;
using QuabeTro.LanguageResources;
using QuabeTro.Models;
using QuabeTro.Pages;
using QuabeTro.Services;
using QuabeTro.Services.Database;
using QuabeTro.ViewModels;
using ReactiveUI;
using Rg.Plugins.Popup.Services;
using Splat;
using Xamarin.Forms;
using Xunit;

namespace QuabeTro.Tests.App
{
    /// <summary>BLE fans on the simulated radio: My devices' scan, adding and connecting (J20-J22).</summary>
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
            // A connected fan is let go of as the app does it, before the next test's app starts.
            if (app.Router.GetCurrentViewModel() is TabbedDeviceViewModel tabbed)
            {
                var disconnected = tabbed.DisconnectAsync();
                app.PumpUntil(() => disconnected.IsCompleted);
            }
            CrossBleAdapter.Simulated.StopScan();
            foreach (var device in radios)
            {
                device.CancelConnection();
                CrossBleAdapter.Simulated.Remove(device);
            }
            app.Dispose();
        }

        private static UserLiteDBService Users => (UserLiteDBService)Locator.Current.GetService<LiteDBService<User>>();

        /// <summary>The fan saved for user 0 as the app saves a BLE device, with its PIN.</summary>
        private void SaveFan()
        {
            Users.upsert(0, new CyleRo(radio.Name, radio.Uuid, new BelteMexLoadMenuManager().GetDeviceMainMenuItem("0100")));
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
            SaveFan();
            var list = OpenMyDevices();

            var cell = list.GroupedDevices.Single().Single();
            app.PumpUntil(() => cell.Rssi == -58);
            Assert.True(list.IsScanning);
            Assert.Equal("File: signal_4.png", cell.ImageSignalStrength.ToString());
            list.StopScan();
        }
    
        [Fact]
        public void ANewFanIsAddedWithItsSerialNumberTypedInAndItsPin()
        {
            // A second-generation fan (product 0101) asks for its serial number; its PIN goes with it as its network key.
            var second = Advertise("ZA1402010113400002", new FanDevice(new FanSettings { UnitId = 2, NetworkKey = 4711, SerialNumber = "12345678/001" }));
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
            Assert.Empty(Users.GetDevices(0));
            verify.ViewModel.Pin = "4711";
            verify.ViewModel.pinEntryCompletedCommand.Execute().Subscribe();
            app.PumpUntil(() => app.Shown is MyDevicesPage page && page.ViewModel.GroupedDevices.Count > 0);

            var saved = (CyleRo)Users.GetDevice(0, second.Uuid);
            Assert.Equal(("12345678/001", "0101"), (saved.SerialNumber, saved.ProductCode));
            Assert.Equal("4711", Plugin.SecureStorage.CrossSecureStorage.Current.GetValue(second.Uuid.ToString()));
        }
    
        [Fact]
        public void ASavedFanConnectsWithItsSavedPinAndItsDashboardReadsTheFan()
        {
            SaveFan();
            Plugin.SecureStorage.CrossSecureStorage.Current.SetValue(radio.Uuid.ToString(), "4711");
            var list = OpenMyDevices();

            list.Item_SelectedCommand.Execute(list.GroupedDevices.Single().Single()).Subscribe();
            app.PumpUntil(() => app.Shown is TabbedDevicePage);
            var device = ((TabbedDevicePage)app.Shown).ViewModel.CurrentDevice;
            Assert.True(fan.Unlocked && device.Authenticated);
            var fanRegisters = fan.Fan.Store;
            app.PumpUntil(() => new[] { 14, 27, 33 }.All(i => device.DataStore.InputRegisters.TryGetValue(i, out int value) && value == fanRegisters.InputRegisters[i])
                && device.DataStore.HoldingRegisters.TryGetValue(2, out int speed) && speed == fanRegisters.HoldingRegisters[2]);
        }
    }
}
