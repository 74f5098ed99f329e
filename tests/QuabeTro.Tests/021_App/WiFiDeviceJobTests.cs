using System;
using System.Linq;
using System.Reactive.Linq;
using FanFirmware;
using QuabeTro.Models;
using QuabeTro.Pages;
using QuabeTro.Services;
using QuabeTro.ViewModels;
using ReactiveUI;
using Xunit;

namespace QuabeTro.Tests.App
{
    /// <summary>Fans on TCP at 127.0.0.1 as WiFi devices: adding and connecting one (J23, J24).</summary>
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

        [Fact]
        public void AWiFiDeviceChosenWhileAnotherIsConnectedDisconnectsTheOtherOneFirst()
        {
            var hallFan = new FanDevice(new FanSettings { UnitId = 5 });
            var roofFan = new FanDevice(new FanSettings { UnitId = 6 });
            foreach (var (title, fan, unit) in new[] { ("Hall fan", hallFan, 5), ("Roof fan", roofFan, 6) })
                StartedApp.Users.upsert(0, new ZAWiFiDevice(new BelteMexLoadMenuManager().GetDeviceMainMenuItem("0100"))
                    { Title = title, ProductCode = "0100", IPv4Address = "127.0.0.1", Port = Listen(fan), ModbusAddress = (byte)unit });
            app.App.Properties["MyDevicesSelectedSegment"] = "1";
            app.TapMenu("My devices");
            app.PumpUntil(() => app.Shown is MyDevicesPage page && page.ViewModel.GroupedDevices.Count > 0);
            var list = ((MyDevicesPage)app.Shown).ViewModel;
            var hall = list.GroupedDevices.Single().Single(cell => cell.Title == "Hall fan");
            var roof = list.GroupedDevices.Single().Single(cell => cell.Title == "Roof fan");
            var connected = hall.Device.getDeviceService().ConnectAsync();
            app.PumpUntil(() => connected.IsCompleted);
            Assert.True(hall.Device.Connected);

            app.Answer(true);
            list.Item_SelectedCommand.Execute(roof).Subscribe();
            app.PumpUntil(() => app.Shown is TabbedDevicePage);
            Assert.Equal((false, true), (hall.Device.Connected, roof.Device.Connected));
            hallFan.Stop();
            roofFan.Stop();
        }
    }
}
