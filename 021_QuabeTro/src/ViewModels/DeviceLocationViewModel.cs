/*
 * A ReactiveUI view model that, each time its view activates, rebuilds a bindable list of
 * label/value rows from the assigned DeviceLocation. A command receives the row the user selects.
 * DeviceLocation must be set before activation, because the row builder reads its fields directly.
 */
using System;
using System.Collections.Generic;
using System.Reactive;
using DranoDor.DeviceMenu;
using DranoDor.DeviceMenu.Models;
using QuabeTro.Services.Database;
using Xamarin.Essentials;
using DranoDor.IoT.Models.ProductVariants.Devices;

using ReactiveUI;
using ReactiveUI.SourceGenerators;
using NLog;
using System.Threading.Tasks;
using System.Reactive.Linq;
using System.Collections.ObjectModel;
using System.Reactive.Concurrency;
using Xamarin.Forms;
using System.Reactive.Disposables;


namespace QuabeTro.ViewModels
{
    public class DeviceLocationViewModel : BaseViewModel
    {
        private static Logger logger = LogManager.GetCurrentClassLogger();
        private readonly LiteDBService<DeviceMenuMainItem> _liteDBService = new DeviceMenuLiteDBService();

        private string locationTurnOn;

        /// <summary>
        /// RaiseAndSetIfChanged sends a change notification only when the new value differs from
        /// the stored one.
        /// </summary>
        public string LocationTurnOn
        {
            get { return locationTurnOn; }
            set { this.RaiseAndSetIfChanged(ref locationTurnOn, value); }
        }

        private ObservableCollection<LocationOption> deviceLocationListView;

        /// <summary>
        /// Each activation assigns a fresh collection instead of changing the old one, so the
        /// setter's notification is what refreshes the bound list.
        /// </summary>
        public ObservableCollection<LocationOption> DeviceLocationListView
        {
            get { return deviceLocationListView; }
            set { this.RaiseAndSetIfChanged(ref deviceLocationListView, value); }
        }

        /// <summary>
        /// Takes the selected row as its parameter and runs asynchronously. While it is executing,
        /// ReactiveCommand reports that it cannot execute, so overlapping taps do not start a
        /// second run.
        /// </summary>
        public ReactiveCommand<LocationOption, Unit> Item_SelectedCommand { get; }

        /// <summary>
        /// Starts as null and must be assigned before the view activates, or building the rows
        /// dereferences null.
        /// </summary>
        public DeviceLocation DeviceLocation { get; set; } = null;

        /// <summary>
        /// Null schedulers and a null screen are passed on unchanged to BaseViewModel, together
        /// with the "Device Location" title.
        /// </summary>
        public DeviceLocationViewModel(
                    IScheduler mainThreadScheduler = null,
                    IScheduler taskPoolScheduler = null,
                    IScreen hostScreen = null) : base("Device Location", mainThreadScheduler, taskPoolScheduler, hostScreen)
        {

            Item_SelectedCommand = ReactiveCommand.CreateFromTask<LocationOption>(async belteMex => await Item_SelectedAsync(belteMex));

            // This runs on every activation, so returning to the view rebuilds the rows from the
            // current DeviceLocation.
            this.WhenActivated(async disposables =>
            {
                DeviceLocationListView = new ObservableCollection<LocationOption>(getLocationOptions());

                Disposable
                    .Create(() => { })
                    .DisposeWith(disposables);
            });
        }

        private async Task Item_SelectedAsync(LocationOption selectedItem)
        {
        }

        /// <summary>
        /// Returns eight rows in a fixed order, and each row's Property and Title hold the same
        /// field name. Values are read at call time, so later edits to DeviceLocation appear only
        /// after the next rebuild. The geo-position row always shows the literal text "GeoPosition"
        /// rather than a DeviceLocation field.
        /// </summary>
        private List<LocationOption> getLocationOptions()
        {
            return new List<LocationOption>()
            {
                new LocationOption()
                {
                    Property = "AdditionalInfo",
                    Title = "AdditionalInfo",
                    Value = DeviceLocation.AdditionalInfo
                },
                new LocationOption()
                {
                    Property = "Address",
                    Title = "Address",
                    Value = DeviceLocation.Address
                },
                new LocationOption()
                {
                    Property = "Building",
                    Title = "Building",
                    Value = DeviceLocation.Building
                },
                new LocationOption()
                {
                    Property = "City",
                    Title = "City",
                    Value = DeviceLocation.City
                },
                                new LocationOption()
                {
                    Property = "Country",
                    Title = "Country",
                    Value = DeviceLocation.Country
                },
                                new LocationOption()
                {
                    Property = "DeviceGeoPosition",
                    Title = "DeviceGeoPosition",
                    Value = "GeoPosition"
                },
                                                new LocationOption()
                {
                    Property = "Floor",
                    Title = "Floor",
                    Value = DeviceLocation.Floor
                },
                                new LocationOption()
                {
                    Property = "Zip",
                    Title = "Zip",
                    Value = DeviceLocation.Zip
                },
            };
        }
    }

    /// <summary>
    /// One display row: Property names the source field, Title is the label and Value is the text
    /// shown. All three default to null.
    /// </summary>
    public class LocationOption
    {
        public string Property { get; set; } = null;
        public string Title { get; set; } = null;
        public string Value { get; set; } = null;
    }
}
