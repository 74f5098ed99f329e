/*
 * Shows the view model's parameter menu list and forwards each tapped item to the view model's
 * selection command. The binding and the tap subscription are created on every activation. The
 * subscription is also stored in a field so that it is disposed both when the page disappears and
 * when activation ends.
 */
using System.Reactive.Disposables;
using System.Reactive.Linq;
using DranoDor.DeviceMenu.Models;
using QuabeTro.Messages;
using QuabeTro.ViewModels;
using ReactiveUI;
using ReactiveUI.XamForms;
using Xamarin.Forms;
using Xamarin.Forms.PlatformConfiguration;
using Xamarin.Forms.PlatformConfiguration.iOSSpecific;
using Xamarin.Forms.Xaml;

namespace QuabeTro.Pages
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class LoadedParameterMenuPage : ReactiveContentPage<LoadedParameterMenuViewModel>
    {
        /// <summary>
        /// Replaced on each activation with that activation's tap subscription.
        /// </summary>
        private System.IDisposable _parameterMenuListTapped;

        public LoadedParameterMenuPage()
        {
            InitializeComponent();

            // On iOS, keeps the page content inside the safe-area insets.
            On<iOS>().SetUseSafeArea(true);            

            this.WhenActivated(disposables => 
                {
                    this.OneWayBind(ViewModel, x=> x.ParameterMenuList, v=> v.ParameterMenuView.ItemsSource);

                    // An item that is not a DeviceMenuItem becomes null under the cast and is
                    // still passed to the command.
                    this._parameterMenuListTapped = ParameterMenuView
                                        .Events()
                                        .ItemTapped
                                        .Select(args => args.Item as DeviceMenuItem)
                                        .InvokeCommand(ViewModel.Item_SelectedCommand)
                                        .DisposeWith(disposables);
                });
        }

        protected override void OnDisappearing()
        {
            _parameterMenuListTapped.Dispose();
            base.OnDisappearing();
        }
    }
}
