/*
 * Lists the view model's parameter files in a ReactiveUI page, sending each tapped item to the
 * view model's selection command, and asks the view model to update the list on appearing when its
 * tryingToLoadFile flag is set.
 */
using Plugin.Media;
using NavigationPage = Xamarin.Forms.NavigationPage;
using Plugin.Media.Abstractions;
using ReactiveUI;
using System;
using System.Linq;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using Xamarin.Forms;
using Xamarin.Forms.PlatformConfiguration;
using Xamarin.Forms.PlatformConfiguration.iOSSpecific;
using Xamarin.Forms.Xaml;
using QuabeTro.ViewModels;

namespace QuabeTro.Pages
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ParameterSaveAndLoadPage
    {
        /// <summary>
        /// Holds the tap subscription so OnDisappearing can end it; activation's disposables also
        /// track it.
        /// </summary>
        IDisposable? _listViewItemTapped;

        public ParameterSaveAndLoadPage()
        {
            InitializeComponent();

            On<iOS>().SetUseSafeArea(true);
            // Pages pushed from this one show an empty back-button title.
            NavigationPage.SetBackButtonTitle(this, string.Empty);

            this.WhenActivated((CompositeDisposable disposables) =>
            {
                this.OneWayBind(ViewModel,
                            vm => vm.ParameterFiles,
                            v => v.ListView.ItemsSource);

                // The `as` cast passes null to the command for items that are not ParameterFile.
                _listViewItemTapped = ListView.Events().ItemTapped
                    .Select(args => args.Item as ParameterFile)
                    .InvokeCommand(ViewModel.ParamFile_SelectedCommand)
                    .DisposeWith(disposables);

            });
        }


        protected override async void OnAppearing()
        {
            base.OnAppearing();
            if (ViewModel.tryingToLoadFile)
            {
                await ViewModel.askForUpdateFileList();
            }
        }

        protected override void OnDisappearing()
        {
            base.OnDisappearing();
            // Stops forwarding taps while the page is hidden.
            _listViewItemTapped.Dispose();
        }
    }
}
