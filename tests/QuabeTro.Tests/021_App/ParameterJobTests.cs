using System;
using System.Linq;
using QuabeTro.Models;
using QuabeTro.Pages;
using QuabeTro.ViewModels;
using Xamarin.Forms;
using Xunit;

namespace QuabeTro.Tests.App
{
    /// <summary>The parameter tab of a connected simulator: browse, change, visibility, save and load (J33-J35, J37, J38).</summary>
    [Collection("App")]
    public class ParameterJobTests
    {
        public static ParameterTabPage ParameterTab(StartedApp app, TabbedDevicePage tabs)
        {
            var tab = (ParameterTabPage)tabs.Children[3];
            tabs.CurrentPage = tab;
            app.PumpUntil(() => tab.ViewModel.ParameterAndSubmenus.Count > 0);
            return tab;
        }

        public static string[] Rows(ParameterTabViewModel tab) => tab.ParameterAndSubmenus.Select(row => row.Name).ToArray();

        public static void TapSegment(ParameterTabPage tab, string name)
        {
            var segment = tab.FindByName<StackLayout>("SegmentedStack").Children.OfType<Frame>().Single(frame => ((Label)frame.Content).Text == name);
            ((TapGestureRecognizer)segment.GestureRecognizers[0]).SendTapped(segment);
        }

        [Fact]
        public void TheParameterMenuIsBrowsedBySegmentsAndSubmenusAsFarAsTheAccessLevelGoes()
        {
            using var app = StartedApp.Start();
            var tabs = DeviceTabsJobTests.Connect(app);
            var tab = ParameterTab(app, tabs);
            var menu = tab.ViewModel;

            Assert.Equal(new[] { "Actual values", "Settings" }, menu.SegmentedStackChildren.Select(segment => segment.LabelText));
            Assert.Equal(new[] { "Temperatures", "Speed", "Modulation", "Power", "Mains voltage", "Access level" }, Rows(menu));
            menu.SelectedParameterOrSubmenu = menu.ParameterAndSubmenus[0];
            Assert.Equal(new[] { "Power module temperature", "Motor temperature", "Electronics temperature" }, Rows(menu));
            Assert.True(menu.BackNavigationButton);
            menu.BackNavigationClickedCommand.Execute(null);
            Assert.Equal("Temperatures", Rows(menu)[0]);

            // Communication holds only a parameter of access level 3; the simulator is at level 2.
            TapSegment(tab, "Settings");
            Assert.Equal(new[] { "Speed limits", "Ramps", "Speed setpoint", "Setpoint source" }, Rows(menu));
            ((ZASimulatorDevice)tabs.ViewModel.CurrentDevice).SimulatorDataStore.InputRegisters[49] = 3;
            tabs.CurrentPage = tabs.Children[0];
            tabs.CurrentPage = tab;
            app.PumpUntil(() => tabs.ViewModel.CurrentDevice.AccessLevel == 3);
            TapSegment(tab, "Settings");
            Assert.Equal(new[] { "Speed limits", "Ramps", "Communication", "Speed setpoint", "Setpoint source" }, Rows(menu));
        }
    }
}
