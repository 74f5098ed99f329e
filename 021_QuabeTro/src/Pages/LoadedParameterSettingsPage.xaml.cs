/*
 * Hosts a ReactiveUI page for LoadedParameterSettingsViewModel and passes the page's appearing
 * event on to that view model when one is set.
 */
using ReactiveUI.XamForms;
using System;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.PlatformConfiguration;
using Xamarin.Forms.PlatformConfiguration.iOSSpecific;
using Xamarin.Forms.Xaml;
using QuabeTro.ViewModels;

namespace QuabeTro.Pages
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class LoadedParameterSettingsPage : ReactiveContentPage<LoadedParameterSettingsViewModel>
    {
        public LoadedParameterSettingsPage()
        {
            InitializeComponent();
            // On iOS, keeps page content inside the safe area.
            On<iOS>().SetUseSafeArea(true);
        }


        protected override void OnAppearing()
        {
            System.Console.WriteLine("OnAppearing loaded setting");
            // ViewModel can still be unset here; the call is then skipped and only the base
            // handler runs.
            if (ViewModel != null)
            {
                ViewModel.OnAppearing();
            }
            base.OnAppearing();
        }

        protected override void OnDisappearing()
        {
            base.OnDisappearing();
        }
    }
}
