using System;
using System.Linq;
using System.Reactive.Linq;
using FanFirmware;
using QuabeTro.LanguageResources;
using QuabeTro.Models;
using QuabeTro.Pages;
using QuabeTro.Services;
using QuabeTro.ViewModels;
using ReactiveUI;
using Xunit;

namespace QuabeTro.Tests.App
{
    /// <summary>Fans on TCP at 127.0.0.1 as WiFi devices: adding and connecting one (J23, J24), a gateway's slaves (J27).</summary>
    [Collection("App")]
    public sealed class WiFiDeviceJobTests : IDisposable
    {
        private readonly StartedApp app = StartedApp.Start();

        public WiFiDeviceJobTests() => app.PumpUntil(() => app.MenuTitles != null);

        public void Dispose()
        {
            app.Dispose();
        }

        /// <summary>The fan on 127.0.0.1 at a free port that the app's form accepts (at most 10000).</summary>
        private static int Listen(FanDevice fan)
        {
            for (int port = 5020; ; port++)
            {
                try
                {
                    return fan.StartTcp("127.0.0.1", port);
                }
                catch (System.Net.Sockets.SocketException)
                {
                }
            }
        }

        /// <summary>Taps the row of the form and gives the answer to the dialog it opens.</summary>
        private void Edit(DeviceSettingsViewModel form, DeviceSpecification.DeviceSpecificationType row, string answer)
        {
            app.Answer(answer);
            var spec = form.GroupedDeviceProperties.SelectMany(group => group).First(item => item.SpecificationType == row);
            form.ListViewItemSelectedCommand.Execute(spec).Subscribe();
            app.PumpUntil(() => !Acr.UserDialogs.UserDialogs.Answers.Any());
        }

        [Fact]
        public void AWiFiDeviceIsEnteredInTheFormAndConnects()
        {
            var fan = new FanDevice(new FanSettings { UnitId = 5 });
            int port = Listen(fan);
            BleDeviceJobTests.ChooseConnectionType(app, "WiFi");
            app.PumpUntil(() => app.Shown is DeviceSettingsPage);
            var form = ((DeviceSettingsPage)app.Shown).ViewModel;

            var shown = form.GroupedDeviceProperties.Single().Select(item => item.Description).ToList();
            Edit(form, DeviceSpecification.DeviceSpecificationType.IP, "not an address");
            Edit(form, DeviceSpecification.DeviceSpecificationType.Port, "70000");
            Edit(form, DeviceSpecification.DeviceSpecificationType.ModbusAddress, "0");
            Edit(form, DeviceSpecification.DeviceSpecificationType.Title, "a name much longer than twenty");
            Assert.Equal(shown, form.GroupedDeviceProperties.Single().Select(item => item.Description));

            Edit(form, DeviceSpecification.DeviceSpecificationType.Title, "Hall fan");
            Edit(form, DeviceSpecification.DeviceSpecificationType.IP, "127.0.0.1");
            Edit(form, DeviceSpecification.DeviceSpecificationType.Port, port.ToString());
            Edit(form, DeviceSpecification.DeviceSpecificationType.ModbusAddress, "5");
            Edit(form, DeviceSpecification.DeviceSpecificationType.ProductCode, "0101 - ECblue 2nd generation");
            Assert.Equal(new[] { "0101", "127.0.0.1", port.ToString(), "Hall fan", "5" },
                form.GroupedDeviceProperties.Single().Select(item => item.Description));

            form.ConfirmCommand.Execute(null);
            app.PumpUntil(() => app.Shown is MyDevicesPage page && page.ViewModel.GroupedDevices.Count > 0);
            var list = ((MyDevicesPage)app.Shown).ViewModel;
            var cell = list.GroupedDevices.Single(group => group.Key == ConnectionTechnology.WiFi).Single();
            Assert.Equal(("Hall fan", "127.0.0.1:" + port), (cell.Title, cell.IPandPort));

            list.Item_SelectedCommand.Execute(cell).Subscribe();
            app.PumpUntil(() => app.Shown is TabbedDevicePage);
            var device = ((TabbedDevicePage)app.Shown).ViewModel.CurrentDevice;
            app.PumpUntil(() => device.DataStore.InputRegisters.TryGetValue(14, out int speed) && speed == fan.Fan.Store.InputRegisters[14]);
            fan.Stop();
        }
    
        /// <summary>
        /// A gateway is a WiFi device whose product code is "Gateway" (IsMaster), which the settings form's list of
        /// products does not offer: it is saved here as the form would save it, and opened from My devices.
        /// </summary>
        [Fact]
        public void TheSlavesBehindAGatewayAreScannedAddressedAddedAndOpened()
        {
            FanDevice first = new FanDevice(new FanSettings { UnitId = 1 }), second = new FanDevice(new FanSettings { UnitId = 2 });
            var gateway = new FanGateway(first, second);
            int port = gateway.Start("127.0.0.1");
            StartedApp.Users.AddDevice(0, new ZAWiFiDevice(new BelteMexLoadMenuManager().GetDeviceMainMenuItem("Gateway"))
                { Title = "Gateway", ProductCode = "Gateway", IsMaster = true, IPv4Address = "127.0.0.1", Port = port });
            app.TapMenu("My devices");
            app.PumpUntil(() => app.Shown is MyDevicesPage);
            var list = ((MyDevicesPage)app.Shown).ViewModel;
            list.SegmentFrameTapCommand.Execute("Wifi");
            app.PumpUntil(() => list.GroupedDevices.Count > 0);
            list.Item_SelectedCommand.Execute(list.GroupedDevices.Single().Single()).Subscribe();
            app.PumpUntil(() => app.Shown is MbMasterMgmtPage);
            var slaves = ((MbMasterMgmtPage)app.Shown).ViewModel;

            BleDeviceJobTests.Run(slaves.DeviceScanCommand.Execute());
            Assert.Equal(new[] { "Device 1", "Device 2" }, slaves.DeviceList.Select(cell => cell.Title));

            app.Answer("10");
            BleDeviceJobTests.Run(slaves.StartAutoAddressingCommand.Execute());
            Assert.Equal((10, 11, 10), (gateway.AddressOf(first), gateway.AddressOf(second), first.Fan.Store.HoldingRegisters[0]));

            app.Answer("12");
            BleDeviceJobTests.Run(slaves.AddDeviceCommand.Execute());
            Assert.Contains(AppResources.DeviceNotFound, Acr.UserDialogs.UserDialogs.Shown.Last());
            app.Answer("11");
            BleDeviceJobTests.Run(slaves.AddDeviceCommand.Execute());
            var added = slaves.DeviceList.Last().Device;
            Assert.Equal(("Device 11", "0100"), (added.Title, added.ProductCode));

            slaves.ItemTappedCommand.Execute(added).Subscribe();
            app.PumpUntil(() => app.Shown is TabbedDevicePage);
            second.Fan.Store.InputRegisters[14] = 1234;
            app.PumpUntil(() => added.DataStore.InputRegisters.TryGetValue(14, out int speed) && speed == 1234);
            gateway.Stop();
        }
    }
}
