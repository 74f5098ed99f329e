/*
 * Shows the view model's manual list, sends a tapped item to the view model's selection command
 * and mirrors the send-button visibility, with all bindings held only while the page is active.
 */
using System.Linq;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using ReactiveUI;
using ReactiveUI.XamForms;
using Splat;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using QuabeTro.ViewModels;


namespace QuabeTro.Pages
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ManualPage : ReactiveContentPage<ManualViewModel>, Splat.IEnableLogger
    {
        private static NLog.Logger logger = NLog.LogManager.GetCurrentClassLogger();

        public ManualPage()
        {
            InitializeComponent();

            // On iOS, keeps the page content inside the safe area.
            global::Xamarin.Forms.PlatformConfiguration.iOSSpecific.Page.SetUseSafeArea(this.On<global::Xamarin.Forms.PlatformConfiguration.iOS>(), true);

            var pageDisposables = new CompositeDisposable();

            this.WhenActivated(disposables =>
            {
                this.OneWayBind(ViewModel, vm => vm.ManualPages, v => v.ManualsListViews.ItemsSource);

                // FirstAsync lets only the first tap in each activation run the command, and a
                // later activation subscribes again; each tapped item must be a ListItemWithIcon
                // for the cast.
                this.ManualsListViews.Events().ItemTapped
                    .FirstAsync()
                    .Select(args => (Models.ListItemWithIcon)args.Item)
                    .InvokeCommand(ViewModel.ManualPage_SelectedCommand)
                    .DisposeWith(disposables);

                this.OneWayBind(ViewModel, vm => vm.IsSendButtonVisible, v => v.ConfirmButton.IsVisible);
            })
            .DisposeWith(pageDisposables);

            // Writes a debug log line when pageDisposables is disposed, along with the activation
            // subscription.
            var disposable = Disposable.Create(() =>
            {
                this.Log().Debug("ManualPage Disposed");
            });
            pageDisposables.Add(disposable);
        }
    }
}
