/*
 * Backs a basic-settings page listing five fixed entries: SIM card, connection type, serial
 * number, credentials and connection data. Each time the view is activated, it rebuilds the list
 * into BasicConfigData and resets the title. Because that property is generated as a reactive
 * property, the bound list view is notified of the new collection. A tapped entry goes through
 * ListItemSelectedCommand to the selection handler.
 */
using ReactiveUI.SourceGenerators;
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
    public partial class GatewayBasicSettingsViewModel : BaseViewModel
    {

        /// <summary>
        /// The base receives the BasicConfig title at construction, but activation replaces it with
        /// the Settings text. The page therefore shows Settings once it is active.
        /// </summary>
        public GatewayBasicSettingsViewModel(string serialNumber = null, IScheduler mainThreadScheduler = null, IScheduler taskPoolScheduler = null, IScreen hostScreen = null)
            : base(AppResources.BasicConfig, mainThreadScheduler, taskPoolScheduler, hostScreen)
        {

            // While the asynchronous handler runs, the command's CanExecute is false, so repeated
            // taps do not start overlapping handler runs.
            this.ListItemSelectedCommand = ReactiveCommand.CreateFromTask<ListItemWithIcon>(async (listItem) =>
            {
                await this.configDataItem_SelectedAsync(listItem).ConfigureAwait(false);


            });

            // Load data when page has been Activated.
            // The Disposables will only be recycled when the view gets Deactivated.
            this.WhenActivated((CompositeDisposable disposables) => {

                // Runs on every activation, so each visit gets a freshly built collection and
                // fresh item objects.
                BasicConfigData = getConfigList();

                Title = AppResources.Settings;
            });
        }

        /// <summary>
        /// The ReactiveUI source generator implements this partial property so that assigning it
        /// raises a property-change notification. That notification is what lets the view see the
        /// collection swapped in on activation.
        /// </summary>
        [Reactive]
        public partial ObservableCollection<ListItemWithIcon> BasicConfigData { get; set; }


        private async Task configDataItem_SelectedAsync(ListItemWithIcon sender)
        {



        }


        #region -----Private Helpers-----

        /// <summary>
        /// Each call creates new items in fixed order. Titles are localized resources, subtitles
        /// are literal text, and all five items share one arrow icon.
        /// </summary>
        private ObservableCollection<ListItemWithIcon> getConfigList()
        {
            return new ObservableCollection<ListItemWithIcon>
            {
                new ListItemWithIcon
                {
                    Title = AppResources.SimCard ,
                    Subtitle = "Aktuelle SIM",
                    Icon = ImageSource.FromFile("arrow_right.png")
                },
                new ListItemWithIcon
                {
                    Title = AppResources.ConnectionType ,
                    Subtitle = "WLAN oder BLE etc" ,
                    Icon = ImageSource.FromFile("arrow_right.png")
                },
                new ListItemWithIcon
                {
                    Title = AppResources.SerialNumber ,
                    Subtitle = "Aktuelle Seriennummer" ,
                    Icon = ImageSource.FromFile("arrow_right.png")
                },
                new ListItemWithIcon
                {
                    Title = AppResources.Credentials ,
                    Subtitle = "Info zu Zugangsdaten" ,
                    Icon = ImageSource.FromFile("arrow_right.png")
                },
                new ListItemWithIcon
                {
                    Title = AppResources.ConnectionData ,
                    Subtitle = "Info zu Verbindungsdaten" ,
                    Icon = ImageSource.FromFile("arrow_right.png")
                }
            };

        }


        #endregion

        #region -----Listview Command-----

        public ReactiveCommand<ListItemWithIcon, Unit> ListItemSelectedCommand { get; set; }

        #endregion

    }
}
