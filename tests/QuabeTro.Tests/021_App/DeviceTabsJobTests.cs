using System;
using System.Collections.Generic;
using System.Linq;
using DranoDor.DeviceMenu.Models;
using QuabeTro.Controls;
using QuabeTro.Converters;
using QuabeTro.Models;
using QuabeTro.Pages;
using QuabeTro.ViewModels;
using System.Reactive.Linq;
using ReactiveUI;
using Xamarin.Forms;
using Xunit;

namespace QuabeTro.Tests.App
{
    /// <summary>Connected to a simulator device: its tabs, dashboard, analysis, error history, disconnect (J26, J30, J31, J39, J44).</summary>
    [Collection("App")]
    public class DeviceTabsJobTests
    {
        /// <summary>A simulator device added and tapped in My devices: the device's tabs show.</summary>
        public static TabbedDevicePage Connect(StartedApp app)
        {
            var list = MyDevicesJobTests.AddSimulator(app, "Fan");
            ((MyDevicesPage)app.Shown).FindByName<ListView>("DevicesListView").NotifyRowTapped(0, 0, null);
            app.PumpUntil(() => app.Shown is TabbedDevicePage tabs && tabs.Children.Count == 4 && tabs.ViewModel.Subtitle != null);
            return (TabbedDevicePage)app.Shown;
        }

        [Fact]
        public void TappingTheSimulatorConnectsAndOpensTheDeviceTabs()
        {
            using var app = StartedApp.Start();
            var tabs = Connect(app);

            var device = (ZASimulatorDevice)tabs.ViewModel.CurrentDevice;
            Assert.True(device.Connected);
            Assert.Single(app.Router.NavigationStack);
            Assert.Equal(new[] { typeof(DashboardTabPage), typeof(AnalyzeTabPage), typeof(DeviceErrorLogTabPage), typeof(ParameterTabPage) },
                tabs.Children.Select(tab => tab.GetType()));
            Assert.Equal("Fan", tabs.ViewModel.Title);
            Assert.Equal("Dashboard", tabs.ViewModel.Subtitle);
            Assert.Equal(2, device.AccessLevel);
            Assert.Equal(device.SimulatorDataStore.HoldingRegisters[4], device.DataStore.HoldingRegisters[4]);
        }
    
        /// <summary>The texts the grid of a tab shows, and those its tiles would show for the fan's own values.</summary>
        public static (List<string> Shown, List<string> Fans) TileTexts(ContentPage tab, ZASimulatorDevice device, Func<DeviceParameterItem, bool> onTab)
        {
            var grid = tab.FindByName<CustomGrid>("GrdView");
            var shown = grid.Children.OfType<Grid>().SelectMany(tile => tile.Children).OfType<Label>().Select(label => label.Text).ToList();
            var fans = device.DeviceMenu.Menus.SelectMany(menu => menu.Parameters.Concat(menu.SubMenus.SelectMany(sub => sub.Parameters)))
                .Where(parameter => onTab(parameter) && parameter.ModbusRegisterItem.RegisterType == REGISTER_TYPE.INPUT)
                .Select(parameter => (string)new RegisterItemConverter().Convert(device.SimulatorDataStore.InputRegisters[parameter.ModbusRegisterItem.RegisterAddress], null, parameter, null))
                .ToList();
            return (shown, fans);
        }

        [Fact]
        public void TheDashboardShowsTheFansValuesAndItsSliderSetsTheSpeed()
        {
            using var app = StartedApp.Start();
            var tabs = Connect(app);
            var device = (ZASimulatorDevice)tabs.ViewModel.CurrentDevice;
            var dashboard = (DashboardTabPage)tabs.CurrentPage;

            app.PumpUntil(() => dashboard.FindByName<CustomGrid>("GrdView").Children.Count > 0);
            var slider = dashboard.FindByName<CustomGrid>("GrdView").Children.OfType<Grid>().SelectMany(tile => tile.Children).OfType<ExtendedSlider>().Single();
            int speed = (int)(slider.Minimum + slider.Maximum) / 2;
            slider.OnTouchDown(EventArgs.Empty);
            slider.Value = speed;
            slider.OnTouchUpInside(EventArgs.Empty);
            app.PumpUntil(() => device.SimulatorDataStore.HoldingRegisters[2] == speed && slider.Value == speed);

            // With the simulation held, the tiles come to show the fan's values.
            device.Stop();
            app.PumpUntil(() => TileTexts(dashboard, device, parameter => parameter.ShowOnDashboardTabPage) is var texts && texts.Fans.All(texts.Shown.Contains));
           
            Assert.Equal(3, TileTexts(dashboard, device, parameter => parameter.ShowOnDashboardTabPage).Fans.Count);
        }

        /// <summary>The dashboard's grid after its four tiles, in their order, get the given sizes and the tab is shown again.</summary>
        public static CustomGrid DashboardWithTileSizes(StartedApp app, TabbedDevicePage tabs, params (int Width, int Height)[] sizes)
        {
            var dashboard = (DashboardTabPage)tabs.CurrentPage;
            var grid = dashboard.FindByName<CustomGrid>("GrdView");
            app.PumpUntil(() => grid.Children.Count > 0);
            var tiles = tabs.ViewModel.CurrentDevice.DeviceMenu.Menus.SelectMany(menu => menu.Parameters)
                .Where(parameter => parameter.ShowOnDashboardTabPage).OrderBy(parameter => parameter.PositionIndex).ToList();
            for (int i = 0; i < sizes.Length; i++)
                (tiles[i].Design.TileWidth, tiles[i].Design.TileHeight) = sizes[i];
            var before = grid.Children.ToList();
            tabs.CurrentPage = tabs.Children[1];
            tabs.CurrentPage = dashboard;
            app.PumpUntil(() => grid.Children.Count > 0 && !grid.Children.Intersect(before).Any());
            return grid;
        }

        /// <summary>Each tile of the grid covers its cells once, and together they cover every cell of the grid.</summary>
        public static void AssertEveryCellCoveredOnce(CustomGrid grid)
        {
            var covered = grid.Children.SelectMany(tile => from column in Enumerable.Range(Grid.GetColumn(tile), Grid.GetColumnSpan(tile))
                                                           from row in Enumerable.Range(Grid.GetRow(tile), Grid.GetRowSpan(tile))
                                                           select (column, row));
            var cells = from row in Enumerable.Range(0, grid.RowDefinitions.Count)
                        from column in Enumerable.Range(0, grid.ColumnDefinitions.Count)
                        select (column, row);
            Assert.Equal(cells, covered.OrderBy(cell => cell.row).ThenBy(cell => cell.column));
        }

        [Fact]
        public void ATallTileBesideAWideOneLeavesNoCellOfItsFirstRowEmpty()
        {
            using var app = StartedApp.Start();
            var tabs = Connect(app);

            // Six columns: a 2 by 2 tile after a 2 by 1 one starts at column 2, and the two 2 by 1 tiles after it fill the rest.
            var grid = DashboardWithTileSizes(app, tabs, (2, 1), (2, 2), (2, 1), (2, 1));
            Assert.Equal(6, grid.ColumnDefinitions.Count);
            AssertEveryCellCoveredOnce(grid);
        }

        [Fact]
        public void AWideTileDoesNotTakeTheTwoCellsLeftBesideATallOne()
        {
            using var app = StartedApp.Start();
            var tabs = Connect(app);

            // Six columns: the 4 by 2 tile leaves two cells on each of its rows; the 3 by 1 tiles go below it and the 2 by 2 tile beside it.
            var grid = DashboardWithTileSizes(app, tabs, (4, 2), (3, 1), (3, 1), (2, 2));
            AssertEveryCellCoveredOnce(grid);
        }

        [Fact]
        public void AChangedValueOnASubmenuTileLeavesOneSlidingCarouselThere()
        {
            using var app = StartedApp.Start();
            var tabs = Connect(app);
            var device = (ZASimulatorDevice)tabs.ViewModel.CurrentDevice;
            device.Stop();
            // The speed's submenu shows on the dashboard as a carousel of its two parameters, both above their limits.
            var submenu = device.DeviceMenu.Menus[1];
            submenu.ShowOnDashboardTabPage = true;
            foreach (var parameter in submenu.Parameters)
                (parameter.ThresholdMin, parameter.ThresholdMax) = ("-2", "-1");
            var grid = DashboardWithTileSizes(app, tabs);
            IEnumerable<PanCardView.CarouselView> Carousels() => grid.Children.OfType<PanCardView.CarouselView>();
            var first = Carousels().Single();

            // The speed changes and stays above its limit.
            string speed = (++device.SimulatorDataStore.HoldingRegisters[2]).ToString();
            app.PumpUntil(() => Carousels().Any(carousel => ((SpecialTileDetails)carousel.ItemsSource[0]).RawValue == speed));
            var replacement = Assert.Single(Carousels());
            int shown = first.SelectedIndex;
            app.PumpUntil(() => replacement.SelectedIndex == 1);
            Assert.Equal(shown, first.SelectedIndex);
        }
    
        [Fact]
        public void TheAnalysisTabShowsTheFansValues()
        {
            using var app = StartedApp.Start();
            var tabs = Connect(app);
            var device = (ZASimulatorDevice)tabs.ViewModel.CurrentDevice;
            device.Stop();
            var analysis = (AnalyzeTabPage)tabs.Children[1];
            tabs.CurrentPage = analysis;
            app.PumpUntil(() => TileTexts(analysis, device, parameter => parameter.ShowOnAnalysisTabPage) is var texts && texts.Fans.All(texts.Shown.Contains));
            Assert.Equal(4, TileTexts(analysis, device, parameter => parameter.ShowOnAnalysisTabPage).Fans.Count);
            Assert.Equal("Analyze", tabs.ViewModel.Subtitle);
        }
    
        [Fact]
        public void TheErrorHistoryShowsTheFansEventAndKeepsItWithTheDevice()
        {
            using var app = StartedApp.Start();
            var tabs = Connect(app);
            var device = (ZASimulatorDevice)tabs.ViewModel.CurrentDevice;
            device.SimulatorDataStore.InputRegisters[31] = 42;
            var errors = (DeviceErrorLogTabPage)tabs.Children[2];
            tabs.CurrentPage = errors;

            ((IListViewController)errors.FindByName<ListView>("ErrorListView")).SendRefreshing();
            // The app reads up to ten events off the main thread, a few hundred milliseconds each.
            var clock = System.Diagnostics.Stopwatch.StartNew();
            while (errors.ViewModel.DeviceErrorList.Count == 0 && clock.Elapsed < TimeSpan.FromSeconds(30))
                System.Threading.Thread.Sleep(50);
            app.PumpUntil(() => !errors.ViewModel.ErrorListIsRefreshing);
            Assert.Equal("(#042)", Assert.Single(errors.ViewModel.DeviceErrorList).Number);
            var users = StartedApp.Users;
            Assert.Equal("(#042)", Assert.Single(users.GetDevice(0, device.ID).ErrorLog).Number);
        }

        [Fact]
        public void TheErrorHistoryOfADisconnectedDeviceEndsWithNoErrorsLogged()
        {
            using var app = StartedApp.Start();
            var tabs = Connect(app);
            var errors = (DeviceErrorLogTabPage)tabs.Children[2];
            tabs.CurrentPage = errors;
            // The link is gone, so every event request the readout writes fails.
            tabs.ViewModel.CurrentDevice.getDeviceService().DisconnectDeviceAsync().Wait();

            ((IListViewController)errors.FindByName<ListView>("ErrorListView")).SendRefreshing();
            app.PumpUntil(() => errors.ViewModel.AvailabilityErrorHistory == LanguageResources.AppResources.NoErrorsLogged);
            Assert.Empty(errors.ViewModel.DeviceErrorList);
        }

        [Fact]
        public void DisconnectingStopsTheDeviceAndReturnsToMyDevices()
        {
            using var app = StartedApp.Start();
            var tabs = Connect(app);
            var service = tabs.ViewModel.CurrentDevice.getDeviceService();
            app.PumpUntil(() => service.IsBackgroundPollingEnabled());

            app.Answer(false);
            tabs.ViewModel.disconnectDevice_ClickedCommand.Execute().Subscribe();
            app.PumpUntil(() => Acr.UserDialogs.UserDialogs.Answers.IsEmpty);
            Assert.Same(tabs, app.Shown);

            app.Answer(true);
            tabs.ViewModel.disconnectDevice_ClickedCommand.Execute().Subscribe();
            app.PumpUntil(() => app.Shown is MyDevicesPage page && page.ViewModel.GroupedDevices.Count > 0);
            Assert.False(service.IsBackgroundPollingEnabled());
            Assert.Single(app.Router.NavigationStack);
        }
    }
}
