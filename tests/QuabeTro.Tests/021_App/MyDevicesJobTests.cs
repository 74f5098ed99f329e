using System;
using System.Linq;
using System.Reactive.Linq;
using QuabeTro.Models;
using QuabeTro.Pages;
using QuabeTro.ViewModels;
using ReactiveUI;
using Rg.Plugins.Popup.Services;
using Xamarin.Forms;
using Xunit;

namespace QuabeTro.Tests.App
{
    /// <summary>Adding simulator devices from Home and the My devices list (J25, J19).</summary>
    [Collection("App")]
    public class MyDevicesJobTests
    {
        /// <summary>Home, "Add device", Simulator, the name typed in the prompt: My devices shows then.</summary>
        public static MyDevicesViewModel AddSimulator(StartedApp app, string name)
        {
            // The side menu has loaded before it is tapped.
            app.PumpUntil(() => app.MenuTitles != null);
            app.TapMenu("Home");
            app.PumpUntil(() => app.Shown is HomePage);
            // The name is queued before the connection type is chosen, because the name prompt
            // comes after that choice and takes the queued answer.
            app.Answer(name);
            BleDeviceJobTests.ChooseConnectionType(app, "Simulator");
            app.PumpUntil(() => app.Shown is MyDevicesPage page && page.ViewModel.GroupedDevices.Count > 0);
            // The router's current view model is the My devices list the flow lands on.
            return (MyDevicesViewModel)app.Router.GetCurrentViewModel();
        }

        /// <summary>
        /// Titles of all groups, flattened in the order shown.
        /// </summary>
        public static string[] Titles(MyDevicesViewModel list) => list.GroupedDevices.SelectMany(group => group).Select(cell => cell.Title).ToArray();

        [Fact]
        public void ASimulatorAddedFromHomeShowsInMyDevicesUnderItsShortenedDefaultOrBlankNameAndIsSearched()
        {
            using var app = StartedApp.Start();

            // An empty name gives the title "Simulator", and the list opens on the Simulator
            // segment.
            var list = AddSimulator(app, "");
            Assert.Equal(new[] { "Simulator" }, Titles(list));
            Assert.Equal("Simulator", list.SelectedSegment);

            list = AddSimulator(app, "A simulated fan in the hall");
            // Names are cut to 20 characters: "A simulated fan in the hall" becomes "A simulated
            // fan in t".
            Assert.Contains("A simulated fan in t", Titles(list));
            var users = StartedApp.Users;
            var stored = users.GetDevices(0).Single(device => device.Title == "A simulated fan in t");
            // The stored record carries product code "0100", the simulator connection and Modbus
            // address 247.
            Assert.Equal(("0100", ConnectionTechnology.Simulator, (byte)247), (stored.ProductCode, stored.ConnectionType, stored.ModbusAddress));

            // A name of blanks is kept as typed, and the search goes past it.
            list = AddSimulator(app, "   ");
            Assert.Contains("   ", Titles(list));
            list.SearchToolBarButton_ClickedCommand.Execute(null);
            app.PumpUntil(() => list.SearchbarIsVisible);
            list.SearchedText = "fan";
            // Of "Simulator", "A simulated fan in t" and the blanks, only one title contains
            // "fan".
            app.PumpUntil(() => Titles(list).Length == 1);
        }
    
        [Fact]
        public void MyDevicesSearchesSortsFiltersAndDeletes()
        {
            using var app = StartedApp.Start();
            foreach (var name in new[] { "Fan B", "Pump", "Fan A" })
                AddSimulator(app, name);
            app.TapMenu("My devices");
            app.PumpUntil(() => app.Shown is MyDevicesPage page && page.ViewModel.GroupedDevices.Count > 0);
            var list = ((MyDevicesPage)app.Shown).ViewModel;
            // By default the list is sorted by title, whatever order the devices were added in.
            Assert.Equal(new[] { "Fan A", "Fan B", "Pump" }, Titles(list));

            list.SearchToolBarButton_ClickedCommand.Execute(null);
            app.PumpUntil(() => list.SearchbarIsVisible);
            // The search bar's text changes with it, and runs the search.
            list.SearchedText = "fan";
            // "fan" also finds "Fan A" and "Fan B", so the search ignores case.
            app.PumpUntil(() => Titles(list).Length == 2);
            Assert.Equal(new[] { "Fan A", "Fan B" }, Titles(list));
            list.SearchToolBarButton_ClickedCommand.Execute(null);
            // Closing the search bar brings back all three.
            app.PumpUntil(() => Titles(list).Length == 3);

            // The pickers run the sort and the filter when the choice changes.
            list.SortingToolBarButton_ClickedCommand.Execute(null);
            app.PumpUntil(() => list.SortingIsVisible);
            list.CurrentSortTypeString = list.SortingOptions[1];
            app.PumpUntil(() => Titles(list).Length == 3);
            // The second sort option lists in the order added: Fan B, Pump, Fan A. The order
            // button reverses this, and pressing it again restores it.
            Assert.Equal(new[] { "Fan B", "Pump", "Fan A" }, Titles(list));
            list.SortOrderButtonClickedCommand.Execute(null);
            app.PumpUntil(() => Titles(list).Length == 3);
            Assert.Equal(new[] { "Fan A", "Pump", "Fan B" }, Titles(list));
            list.SortOrderButtonClickedCommand.Execute(null);
            app.PumpUntil(() => Titles(list)[0] == "Fan B");

            list.FilterToolBarButton_ClickedCommand.Execute(null);
            app.PumpUntil(() => list.FilterIsVisible);
            list.CurrentFilterOption = list.FilterOptions[2];
            var values = ((MyDevicesPage)app.Shown).FindByName<StackLayout>("FilterStackLayout").Children.OfType<Picker>().Last();
            // Under the third filter option the value picker lists only "Simulator", and filtering
            // by it keeps all three devices.
            Assert.Equal(new[] { "Simulator" }, values.ItemsSource.Cast<string>());
            list.CurrentFilterValue = "Simulator";
            Assert.Equal(new[] { "Fan A", "Fan B", "Pump" }, Titles(list));
            list.FilterToolBarButton_ClickedCommand.Execute(null);
            app.PumpUntil(() => Titles(list).Length == 3);

            // Queued so the delete confirmation is answered yes; the store then holds only the
            // other two.
            app.Answer(true);
            list.OnDeleteCommand.Execute(list.GroupedDevices[0].Single(cell => cell.Title == "Pump"));
            app.PumpUntil(() => Titles(list).Length == 2);
            var users = StartedApp.Users;
            Assert.Equal(new[] { "Fan A", "Fan B" }, users.GetDevices(0).Select(device => device.Title).OrderBy(title => title));

            // The order chosen is the user's (by date, not the default by title): the list opens in it again.
            app.TapMenu("Home");
            app.TapMenu("My devices");
            app.PumpUntil(() => app.Shown is MyDevicesPage page && page.ViewModel.GroupedDevices.Count > 0);
            Assert.Equal(new[] { "Fan B", "Fan A" }, Titles(((MyDevicesPage)app.Shown).ViewModel));
        }
    }
}
