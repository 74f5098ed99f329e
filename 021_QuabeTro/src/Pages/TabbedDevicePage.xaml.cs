/*
 * Shows a device's tabs as a bottom-toolbar tabbed page whose tab pages, toolbar items and title
 * view are driven by a TabbedDeviceViewModel. The constructor sets Android tab styling once. Each
 * activation binds the tab view models, the toolbar commands, the title labels and the selected
 * page. The upload item is removed for a user with Id 0 and the statistic tab is kept only for
 * certain product codes. Back presses start the view model's async handler without awaiting it.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Xamarin.Forms.PlatformConfiguration;
using Xamarin.Forms.PlatformConfiguration.AndroidSpecific;

using ZXing.Mobile;
using QuabeTro.Models;
using QuabeTro.ViewModels;

using System;
using System.Collections.Generic;
using ReactiveUI;
using ReactiveUI.XamForms;
using System.Reactive;
using System.Threading.Tasks;
using System.Reactive.Disposables;
using Acr.UserDialogs;
using NLog;

namespace QuabeTro.Pages
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class TabbedDevicePage : ReactiveTabbedPage<TabbedDeviceViewModel>
    {
        private static Logger logger = LogManager.GetCurrentClassLogger();

        private StatisticTabPage _statisticTabPage;

        public TabbedDevicePage()
        {
            InitializeComponent();

            // Partly transparent white, so unselected tabs look dimmed next to the solid white
            // selected tab.
            UnselectedTabColor = Color.FromHex("#66FFFFFF");
            SelectedTabColor = Color.White;

            // With swipe paging disabled, tabs change only by tapping the bottom toolbar.
            On<Android>()
                .SetToolbarPlacement(ToolbarPlacement.Bottom)
                .DisableSmoothScroll()
                .SetIsSwipePagingEnabled(false);

            NavigationPage.SetBackButtonTitle(this, string.Empty);

            // This runs on every activation, and bindings added to disposables are torn down on
            // deactivation, so they are rebuilt each time the page reappears.
            this.WhenActivated((disposables) =>
            {
                this.OneWayBind(ViewModel, x => x.DashboardTabVM, x => x.dashboardTab.ViewModel)
                    .DisposeWith(disposables);

                this.OneWayBind(ViewModel, x => x.AnalyzeTabVM, x => x.analyzeTab.ViewModel)
                    .DisposeWith(disposables);

                this.OneWayBind(ViewModel, x => x.DeviceErrorLogTabVM, x => x.deviceErrorLogTab.ViewModel)
                    .DisposeWith(disposables);

                this.OneWayBind(ViewModel, x => x.ParameterTabVM, x => x.ParameterTab.ViewModel)
                    .DisposeWith(disposables);

                this.BindCommand(ViewModel, vm => vm.disconnectDevice_ClickedCommand, v => v.DeviceDisconnectToolbarItem);

                this.BindCommand(ViewModel, vm => vm.uploadDeviceData_ClickedCommand, v => v.UploadDeviceDataToolbarItem);

                this.BindCommand(ViewModel, vm => vm.openInfoDevicePage_ClickedCommand, v => v.TitleViewTapGestureRecognizer);

                // A two-way binding lets the view model switch tabs and keeps it informed when the
                // user taps a tab.
                this.Bind(ViewModel, vm => vm.CurrentPage, v => v.CurrentPage);

                this.Bind(ViewModel, vm => vm.Title, v => v.TitleViewTitleLabel.Text);

                this.Bind(ViewModel, vm => vm.Subtitle, v => v.TitleViewSubtitleLabel.Text);

                // For a user with Id 0 the upload item is removed outright, so its icon binding
                // below is never created.
                if (GlobalSettings.Instance.CurrentUser.Id == 0)
                {
                    ToolbarItems.Remove(UploadDeviceDataToolbarItem);
                }
                else
                {
                    // The icon follows the transfer state: false shows cloud_transfer_white.png
                    // and true shows cloud_off_white.png. Simulator devices get an empty image
                    // source instead.
                    this.OneWayBind(ViewModel, vm => vm.IsDataBeingTransferred, v => v.UploadDeviceDataToolbarItem.IconImageSource, transferring =>
                    {
                        if (ViewModel.CurrentDevice.ConnectionType == ConnectionTechnology.Simulator || GlobalSettings.Instance.CurrentUser.Id == 0)
                        {
                            return ImageSource.FromFile("");
                        }
                        else
                        {
                            if (!transferring)
                            {
                                return ImageSource.FromFile("cloud_transfer_white.png");
                            }
                            else
                            {
                                return ImageSource.FromFile("cloud_off_white.png");
                            }
                        }
                    });

                }

                // Only these four product codes get a bound statistic tab. For any other device
                // the first StatisticTabPage child is removed.
                if (ViewModel.CurrentDevice.ProductCode == "0101" || ViewModel.CurrentDevice.ProductCode == "0204" || ViewModel.CurrentDevice.ProductCode == "0205" || ViewModel.CurrentDevice.ProductCode == "0303")
                {
                    this.OneWayBind(ViewModel, x => x.StatistiTabVM, x => x.statisticTab.ViewModel)
                    .DisposeWith(disposables);
                }else
                {
                    foreach (Page tab in Children)
                    {
                        if (tab.GetType() == typeof(StatisticTabPage))
                        {
                            this.Children.Remove(tab);
                            // Leaving the loop right after Remove avoids iterating a collection
                            // that has just been modified, which would throw on the next step.
                            break;
                        }

                    }
                }

                // This falls back to the first remaining child when nothing is selected, for
                // example after the statistic tab was removed.
                if (CurrentPage == null)
                {
                    CurrentPage = Children[0];
                }


            });
        }

        protected override bool OnBackButtonPressed()
        {
            // The view model's handler runs in the background, so the base result is returned at
            // once, before that handler finishes.
            Task.Run(async () =>
            {
                await ViewModel.OnBackButtonPressedAsync();
            });

            return base.OnBackButtonPressed();
        }
    }
}
