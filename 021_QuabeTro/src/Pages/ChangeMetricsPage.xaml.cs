/*
 * Code-behind for the page showing ChangeMetricsViewModel: it loads its compiled XAML, keeps
 * content inside the iOS safe area, and two-way binds the title whenever the page activates.
 */
using System;
using ReactiveUI;
using Xamarin.Forms.PlatformConfiguration.iOSSpecific;
using Xamarin.Forms.Xaml;
using QuabeTro.ViewModels;

namespace QuabeTro.Pages
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ChangeMetricsPage : ReactiveUI.XamForms.ReactiveContentPage<ChangeMetricsViewModel>
    {
        public ChangeMetricsPage()
        {
            InitializeComponent();
            On<Xamarin.Forms.PlatformConfiguration.iOS>().SetUseSafeArea(true);

            this.WhenActivated((Action<IDisposable> disposables) =>
            {
                // Runs on every activation, keeping the page and view-model Title in sync.
                this.Bind(ViewModel, vm => vm.Title, v => v.Title);
            });
        }
    }
}
