/*
 * Binds three view-model commands to this page's buttons each time the page is activated, and on
 * deactivation removes those bindings and disposes the view model's DataStoreChanged.
 */
using Acr.UserDialogs;
using ReactiveUI;
using ReactiveUI.XamForms;
using NLog;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using System.Reactive.Disposables;
using QuabeTro.ViewModels;

namespace QuabeTro.Pages
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class GraphPage : ReactiveContentPage<GraphViewModel>
    {
        private static readonly Logger logger = LogManager.GetCurrentClassLogger();

        public GraphPage()
        {
            InitializeComponent();
            // Everything added to the disposable is disposed when the page deactivates, so the
            // bindings are rebuilt on each activation.
            this.WhenActivated(disposable =>
            {
                this.BindCommand(ViewModel, vm => vm.AddParameterCommand, v => v.AddParameterButton).DisposeWith(disposable);
                this.BindCommand(ViewModel, vm => vm.StartPlotCommand, v => v.StartButton).DisposeWith(disposable);
                this.BindCommand(ViewModel, vm => vm.CenterGraphCommand, v => v.CenterButton).DisposeWith(disposable);

                // Wrapping handleDeactivation in a disposable makes it run at deactivation.
                Disposable
                    .Create(() => { handleDeactivation(); })
                    .DisposeWith(disposable);
            });
        }

        private void handleDeactivation()
        {
            // Nothing happens if ViewModel or DataStoreChanged is null.
            ViewModel?.DataStoreChanged?.Dispose();
        }
    }
}
