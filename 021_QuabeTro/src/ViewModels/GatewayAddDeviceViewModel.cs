/*
 * Backs an add-device page with a list of four fixed entries: product, Modbus address, telemetry
 * template and statistic template. Each activation of the view builds the list again and assigns
 * it to AddDeviceData. A tapped entry reaches the selection handler through
 * ListItemSelectedCommand, which the view binds to.
 */
using System;
using System.Collections.ObjectModel;
using System.Reactive.Concurrency;
using System.Threading.Tasks;
using Xamarin.Forms;
using ReactiveUI;
using System.Reactive.Disposables;
using System.Reactive;
using System.Reactive.Linq;
using QuabeTro.Models;
using System.Reactive.Subjects;
using Splat;
using QuabeTro.LanguageResources;
using Plugin.Connectivity;
using Plugin.SecureStorage.Abstractions;
using NLog;
using DranoDor.LorneNix.Standard;

namespace QuabeTro.ViewModels
{
    public class GatewayAddDeviceViewModel : BaseViewModel
    {

        /// <summary>
        /// The schedulers and host screen are optional and go straight to BaseViewModel with the
        /// localized AddDevice title. The command and activation hook are set up here so they exist
        /// before the view binds to them.
        /// </summary>
        public GatewayAddDeviceViewModel(IScheduler mainThreadScheduler = null, IScheduler taskPoolScheduler = null, IScreen hostScreen = null)
            : base(AppResources.AddDevice, mainThreadScheduler, taskPoolScheduler, hostScreen)
        {

            // A ReactiveCommand reports CanExecute as false while a run is in progress, so a
            // second tap during a slow handler does not start an overlapping run.
            this.ListItemSelectedCommand = ReactiveCommand.CreateFromTask<ListItemWithIcon>(async (listItem) =>
            {
                // ConfigureAwait(false) lets anything after this await resume off the UI thread,
                // so code added after it that touches bound UI state must marshal back.
                await this.configDeviceItem_SelectedAsync(listItem).ConfigureAwait(false);


            });

            // Load data when page has been Activated.
            // The Disposables will only be recycled when the view gets Deactivated.
            this.WhenActivated(async (CompositeDisposable disposables) => {

                // Rebuilt on every activation, so returning to the page replaces the collection
                // with new item objects instead of reusing the old ones.
                AddDeviceData = getAddDeviceDataList();

                Title = AppResources.AddDevice;
            });
        }

        private async Task configDeviceItem_SelectedAsync(ListItemWithIcon sender)
        {



        }


        #region -----Private Helpers-----

        /// <summary>
        /// Returns a new collection on each call, with items in display order. Titles come from
        /// localized resources, subtitles are fixed literals, and every item shares the same arrow
        /// icon file.
        /// </summary>
        private ObservableCollection<ListItemWithIcon> getAddDeviceDataList()
        {
            return new ObservableCollection<ListItemWithIcon>
            {
                new ListItemWithIcon
                {
                    Title = AppResources.Product ,
                    Subtitle = "Aktuelles Produkt",
                    Icon = ImageSource.FromFile("arrow_right.png")
                },
                new ListItemWithIcon
                {
                    Title = AppResources.ModbusAddress ,
                    Subtitle = "Aktuelle Adresse" ,
                    Icon = ImageSource.FromFile("arrow_right.png")
                },
                new ListItemWithIcon
                {
                    Title = AppResources.TelemetryTemplate ,
                    Subtitle = "Aktuelles Template" ,
                    Icon = ImageSource.FromFile("arrow_right.png")
                },
                new ListItemWithIcon
                {
                    Title = AppResources.StatisticTemplate ,
                    Subtitle = "Aktuelles Template" ,
                    Icon = ImageSource.FromFile("arrow_right.png")
                }
            };

        }


        #endregion

        #region -----Select Commands-----

        public ReactiveCommand<ListItemWithIcon, Unit> ListItemSelectedCommand { get; set; }

        #endregion

        #region ---------Observables---------

        public ObservableCollection<ListItemWithIcon> AddDeviceData { get; set; }

        #endregion

    }
}
