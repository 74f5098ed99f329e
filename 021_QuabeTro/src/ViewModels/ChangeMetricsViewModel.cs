/*
 * Lets the user choose between two measurement systems, writing the chosen item's Id into
 * GlobalSettings and showing a toast for changes made after activation. The constructor builds the
 * two-item list and preselects the stored setting. Each activation re-reads that setting on the
 * main thread, and init keeps the toast quiet until that has run.
 */
using System.Linq;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using System.Collections.ObjectModel;
using ReactiveUI;
using QuabeTro.Models;
using Acr.UserDialogs;
using System.Reactive.Concurrency;
using Xamarin.Forms;
namespace QuabeTro.ViewModels
{
    public partial class ChangeMetricsViewModel : BaseViewModel
    {
        ListItemWithIcon _selectedMetricItem;
        [ReactiveUI.SourceGenerators.Reactive]
        public partial ObservableCollection<ListItemWithIcon> Metrics { get; set; }

        public ListItemWithIcon SelectedMetricItem
        {
            get { return _selectedMetricItem; }
            set
            {
                this.RaiseAndSetIfChanged(ref _selectedMetricItem, value);
                // Writes the new Id straight to global settings; a null value throws here, because
                // Id is read from the just-assigned field.
                GlobalSettings.Instance.MeasurementSystem = _selectedMetricItem.Id;
                if(!init)
                    UserDialogs.Instance.Toast(LanguageResources.AppResources.MetricsChanged);
            }
        }
        /// <summary>
        /// Stays true until the activation's main-thread callback finishes; while it is true, the
        /// setter skips the toast.
        /// </summary>
        public bool init = true;
        public ChangeMetricsViewModel(IScheduler mainThreadScheduler = null, IScheduler taskPoolScheduler = null, IScreen hostScreen = null)
            : base(LanguageResources.AppResources.SystemOfUnits, mainThreadScheduler, taskPoolScheduler, hostScreen)
        {
            Metrics = new ObservableCollection<ListItemWithIcon> {
                    new ListItemWithIcon{Id = "IS", Title = LanguageResources.AppResources.SIunits},
                    new ListItemWithIcon{Id = "US", Title = LanguageResources.AppResources.ImperialUnits}
                };
            Title = LanguageResources.AppResources.ChangeMetrics;
            // First() throws if the stored setting is neither "IS" nor "US".
            _selectedMetricItem = Metrics.Where(item => item.Id == GlobalSettings.Instance.MeasurementSystem).First();


            this.WhenActivated((CompositeDisposable compDisp) =>
            {
                init = true;
                Device.BeginInvokeOnMainThread(() =>
                {
                    // Assigns the backing field directly, so no property change is raised and no
                    // toast is shown.
                    _selectedMetricItem = Metrics.Where(item => item.Id == GlobalSettings.Instance.MeasurementSystem).First();
                    init = false;
                });

            });

        }

    }
}
