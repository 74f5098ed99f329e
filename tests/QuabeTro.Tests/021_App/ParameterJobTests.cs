using System;
using System.Linq;
using QuabeTro.LanguageResources;
using QuabeTro.Models;
using QuabeTro.Pages;
using QuabeTro.ViewModels;
using System.Reactive.Linq;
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
            // The tab's place is kept in the app's statics until a disconnect; a new process starts at the first segment.
            QuabeTro.App.currentParameterSegment = 0;
            // An empty collection clears any submenu path an earlier test in the same process
            // left.
            QuabeTro.App.currentParameterTabNavigationDeviceMenus = new System.Collections.ObjectModel.ObservableCollection<DranoDor.DeviceMenu.Models.DeviceMenuItem>();
            var tab = (ParameterTabPage)tabs.Children[3];
            tabs.CurrentPage = tab;
            // Rows appear only after the menu has been read; until then the collection is empty.
            app.PumpUntil(() => tab.ViewModel.ParameterAndSubmenus.Count > 0);
            return tab;
        }

        public static string[] Rows(ParameterTabViewModel tab) => tab.ParameterAndSubmenus.Select(row => row.Name).ToArray();

        public static void TapSegment(ParameterTabPage tab, string name)
        {
            // A segment is found by its label text; Single throws if no segment, or more than one,
            // carries that name.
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
            // Selecting a submenu row replaces the rows with its contents and shows the back
            // button; going back restores the top level.
            menu.SelectedParameterOrSubmenu = menu.ParameterAndSubmenus[0];
            Assert.Equal(new[] { "Power module temperature", "Motor temperature", "Electronics temperature" }, Rows(menu));
            Assert.True(menu.BackNavigationButton);
            menu.BackNavigationClickedCommand.Execute(null);
            Assert.Equal("Temperatures", Rows(menu)[0]);

            // Communication holds only a parameter of access level 3; the simulator is at level 2.
            TapSegment(tab, "Settings");
            Assert.Equal(new[] { "Speed limits", "Ramps", "Speed setpoint", "Setpoint source" }, Rows(menu));
            ((ZASimulatorDevice)tabs.ViewModel.CurrentDevice).SimulatorDataStore.InputRegisters[49] = 3;
            // Leaving the tab and coming back makes the app read the access level again, now 3
            // from input register 49.
            tabs.CurrentPage = tabs.Children[0];
            tabs.CurrentPage = tab;
            app.PumpUntil(() => tabs.ViewModel.CurrentDevice.AccessLevel == 3);
            TapSegment(tab, "Settings");
            // At level 3, Communication appears between Ramps and Speed setpoint.
            Assert.Equal(new[] { "Speed limits", "Ramps", "Communication", "Speed setpoint", "Setpoint source" }, Rows(menu));
        }
    
        /// <summary>Settings, then the row named (in a submenu when given): the change page shows.</summary>
        public static ParameterChangeViewModel OpenParameter(StartedApp app, ParameterTabPage tab, string submenu, string parameter)
        {
            TapSegment(tab, "Settings");
            // With a null submenu, the row is opened from the top of Settings.
            if (submenu != null)
                tab.ViewModel.SelectedParameterOrSubmenu = tab.ViewModel.ParameterAndSubmenus.Single(row => row.Name == submenu);
            tab.ViewModel.SelectedParameterOrSubmenu = tab.ViewModel.ParameterAndSubmenus.Single(row => row.Name == parameter);
            // && binds tighter than ||, so a numeric parameter is ready once MaxValue is set, and
            // an enum one once its list has entries.
            app.PumpUntil(() => app.Shown is ParameterChangePage page && page.ViewModel.MaxValue != null || app.Shown is ParameterChangePage { ViewModel.ParameterEnumList.Count: > 0 });
            return ((ParameterChangePage)app.Shown).ViewModel;
        }

        [Fact]
        public void ANumberOutsideItsRangeIsRefusedAndOneInsideIsWrittenAndReadBack()
        {
            using var app = StartedApp.Start();
            var tabs = DeviceTabsJobTests.Connect(app);
            var fan = ((ZASimulatorDevice)tabs.ViewModel.CurrentDevice).SimulatorDataStore;
            var change = OpenParameter(app, ParameterTab(app, tabs), "Speed limits", "Minimum speed");
            // Minimum speed allows 0 to 1100 and is held in holding register 7.
            Assert.Equal(("0", "1100"), (change.MinValue, change.MaxValue));
            int before = fan.HoldingRegisters[7];

            // 5000 lies above 1100, so the entry is invalid; OK then only alerts and writes
            // nothing.
            change.ParameterValueEntryText = "5000";
            app.PumpUntil(() => !change.ValidParameter);
            app.Shown.FindByName<Button>("OkButton").SendClicked();
            app.PumpUntil(() => Acr.UserDialogs.UserDialogs.Shown.Any(shown => shown.Contains("Alert: " + AppResources.InvalidParameter)));
            Assert.Equal(before, fan.HoldingRegisters[7]);

            // Chosen to differ from the current value, so the write can be seen.
            int value = before == 500 ? 600 : 500;
            change.ParameterValueEntryText = value.ToString();
            app.PumpUntil(() => change.ValidParameter);
            // Answers the write confirmation that OK brings up.
            app.Answer(true);
            app.Shown.FindByName<Button>("OkButton").SendClicked();
            app.PumpUntil(() => app.Shown is TabbedDevicePage);
            Assert.Equal(value, fan.HoldingRegisters[7]);
            // A background read begun before the write may store the old value first; the next one reads the new.
            app.PumpUntil(() => tabs.ViewModel.CurrentDevice.DataStore.HoldingRegisters[7] == value);
        }

        [Fact]
        public void AnEnumParameterIsChosenFromItsListAndWritten()
        {
            using var app = StartedApp.Start();
            var tabs = DeviceTabsJobTests.Connect(app);
            var fan = ((ZASimulatorDevice)tabs.ViewModel.CurrentDevice).SimulatorDataStore;
            var change = OpenParameter(app, ParameterTab(app, tabs), null, "Setpoint source");
            Assert.Equal(4, change.ParameterEnumList.Count);
            int before = fan.HoldingRegisters[4];
            // The enum sits in the low four bits of holding register 4; an item other than the
            // current one is picked so the write is visible.
            var other = change.ParameterEnumList.First(item => item.Value != (before & 0x0F));

            app.Answer(true);
            app.Shown.FindByName<ListView>("parameterEnumListView").SelectedItem = other;
            app.PumpUntil(() => app.Shown is TabbedDevicePage);
            // Only the low four bits change: 0x0123 with item value 2 becomes 0x0122.
            Assert.Equal((before & 0xFFF0) | other.Value, fan.HoldingRegisters[4]);
        }
    
        [Fact]
        public void TheTabsAParameterShowsOnAreChosenAndKeptWithTheDevice()
        {
            // Not a using declaration, because the variable is replaced by the restarted app,
            // which the using block below disposes.
            var app = StartedApp.Start();
            var tabs = DeviceTabsJobTests.Connect(app);
            var tab = ParameterTab(app, tabs);
            tab.ToolbarItems.Single(item => item.Text == AppResources.ParameterVisibilitySettings).Command.Execute(null);
            app.PumpUntil(() => app.Shown is LoadedParameterMenuPage);
            var menus = ((LoadedParameterMenuPage)app.Shown).ViewModel;
            // Chosen on the main thread, where the list fills after it awaits, as on a phone.
            Xamarin.Forms.Device.BeginInvokeOnMainThread(() => menus.Item_SelectedCommand.Execute(menus.ParameterMenuList[0]).Subscribe());
            app.PumpUntil(() => app.Shown is LoadedParameterSettingsPage page && page.ViewModel.ParameterAndSubmenus.Count > 0);
            var settings = ((LoadedParameterSettingsPage)app.Shown).ViewModel;
            settings.SelectedParameterOrSubmenu = settings.ParameterAndSubmenus.Single(row => row.Name == "Mains voltage");
            // The visibility list has one entry for each tab a parameter can show on, three in
            // all.
            app.PumpUntil(() => app.Shown is ParameterChangePage page && page.ViewModel.ParameterVisibilityList?.Count == 3);

            var list = app.Shown.FindByName<ListView>("parameterVisibilityListView");
            // Selecting the Dashboard entry turns its visibility on for Mains voltage.
            list.SelectedItem = ((ParameterChangePage)app.Shown).ViewModel.ParameterVisibilityList.Single(item => item.Title == "Dashboard");
            Assert.True(((ParameterChangePage)app.Shown).ViewModel.ParameterVisibilityList.Single(item => item.Title == "Dashboard").Visibility);

            // After a restart, the device from My devices shows the parameter on its dashboard.
            app = app.Restart();
            using (app)
            {
                app.PumpUntil(() => app.MenuTitles != null);
                app.TapMenu("My devices");
                app.PumpUntil(() => app.Shown is MyDevicesPage page && page.ViewModel.GroupedDevices.Count > 0);
                ((MyDevicesPage)app.Shown).FindByName<ListView>("DevicesListView").NotifyRowTapped(0, 0, null);
                app.PumpUntil(() => app.Shown is TabbedDevicePage { Children.Count: 4 } page && page.ViewModel.Subtitle != null);
                var device = (ZASimulatorDevice)((TabbedDevicePage)app.Shown).ViewModel.CurrentDevice;
                device.Stop();
                var dashboard = (DashboardTabPage)((TabbedDevicePage)app.Shown).CurrentPage;
                app.PumpUntil(() => DeviceTabsJobTests.TileTexts(dashboard, device, parameter => parameter.ShowOnDashboardTabPage) is var texts && texts.Fans.All(texts.Shown.Contains));
                // The three dashboard parameters plus Mains voltage make four, read back from the
                // stored settings after the restart.
                Assert.Equal(4, DeviceTabsJobTests.TileTexts(dashboard, device, parameter => parameter.ShowOnDashboardTabPage).Fans.Count);
            }
        }
    
        /// <summary>Saves the parameter set under the name "fanset" from the tab's toolbar and waits for its 50 lines.</summary>
        private static string SaveFiftyParameters(StartedApp app, Page tab)
        {
            // The answer carries the file name for the name prompt.
            app.Answer(true, "fanset");
            tab.ToolbarItems.Single(item => item.Text == AppResources.SaveParameter).Command.Execute(null);
            var file = System.IO.Path.Combine(app.DataFolder, "params", "fanset.csv");
            // One line per holding register, 50 in all, each written as "address;value".
            app.PumpUntil(() => System.IO.File.Exists(file) && System.IO.File.ReadAllLines(file).Length == 50);
            return file;
        }

        [Fact]
        public void TheParameterSetIsSavedToACsvFileAndLoadedBackIntoTheDevice()
        {
            using var app = StartedApp.Start();
            var tabs = DeviceTabsJobTests.Connect(app);
            var fan = ((ZASimulatorDevice)tabs.ViewModel.CurrentDevice).SimulatorDataStore;
            var tab = ParameterTab(app, tabs);
            int saved = fan.HoldingRegisters[7];
            // The app's copy must hold all 50 holding registers before the set is saved.
            app.PumpUntil(() => tabs.ViewModel.CurrentDevice.DataStore.HoldingRegisters.Count == 50);

            var file = SaveFiftyParameters(app, tab);
            Assert.Contains("7;" + saved, System.IO.File.ReadAllLines(file));

            // Changed so the load has something to restore; the cast wraps, so 65535 + 1 gives 0,
            // which still differs.
            fan.HoldingRegisters[7] = (ushort)(saved + 1);
            tab.ToolbarItems.Single(item => item.Text == AppResources.LoadParameter).Command.Execute(null);
            // At this point the params folder holds only fanset.csv.
            app.PumpUntil(() => app.Shown is ParameterSaveAndLoadPage page && page.ViewModel.ParameterFiles.Count == 1);
            app.Answer(true);
            app.Shown.FindByName<ListView>("ListView").NotifyRowTapped(0, null);
            app.PumpUntil(() => fan.HoldingRegisters[7] == saved);
        }

        [Fact]
        public void EveryBlockOfTheUserDataSetIsSavedWhenOneStartsPastAddressZero()
        {
            using var app = StartedApp.Start();
            var tabs = DeviceTabsJobTests.Connect(app);
            var tab = ParameterTab(app, tabs);
            app.PumpUntil(() => tabs.ViewModel.CurrentDevice.DataStore.HoldingRegisters.Count == 50);
            // The 50 holding registers in two blocks, as a menu that reads 25 registers at a time lists them.
            tabs.ViewModel.CurrentDevice.DeviceMenu.UserDataSet = new System.Collections.Generic.List<DranoDor.DeviceMenu.Models.ModbusFunction>
            {
                new DranoDor.DeviceMenu.Models.ModbusFunction { FunctionCode = 3, StartAddress = 0, RegisterCount = 25 },
                new DranoDor.DeviceMenu.Models.ModbusFunction { FunctionCode = 3, StartAddress = 25, RegisterCount = 25 },
            };

            // This passes only if the block starting at 25 is saved too: each block holds 25
            // registers, and the file must reach 50 lines.
            SaveFiftyParameters(app, tab);
        }

        [Fact]
        public void AParameterFilePickedFromOutsideTheParamsFolderIsLoadedIntoTheDevice()
        {
            using var app = StartedApp.Start();
            var tabs = DeviceTabsJobTests.Connect(app);
            var fan = ((ZASimulatorDevice)tabs.ViewModel.CurrentDevice).SimulatorDataStore;
            var tab = ParameterTab(app, tabs);
            int value = fan.HoldingRegisters[7] == 500 ? 600 : 500;
            var picked = System.IO.Path.Combine(app.DataFolder, "received.csv");
            // A single "address;value" line is enough for a load, even outside the params folder.
            System.IO.File.WriteAllText(picked, "7;" + value + Environment.NewLine);

            tab.ToolbarItems.Single(item => item.Text == AppResources.LoadParameter).Command.Execute(null);
            app.PumpUntil(() => app.Shown is ParameterSaveAndLoadPage);
            var load = ((ParameterSaveAndLoadPage)app.Shown).ViewModel;
            // Set before the command, so the picker returns this file.
            Plugin.FilePicker.CrossFilePicker.NextFile = picked;
            load.LoadToolBarButton_ClickedCommand.Execute(null);
            app.PumpUntil(() => load.tryingToLoadFile);
            // Back from the picker the page appears again and asks whether to load the file now.
            app.Answer(true);
            // Called directly, as the page's reappearing would call it; the yes queued above
            // answers its question.
            var asked = load.askForUpdateFileList();
            app.PumpUntil(() => asked.IsCompleted && fan.HoldingRegisters[7] == value);
        }
    }
}
