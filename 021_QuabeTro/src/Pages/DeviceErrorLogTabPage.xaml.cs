/*
 * A ReactiveUI page that shows a device's error log as three list views, one visible at a time,
 * plus a progress bar and a three-segment selector. When the page is activated, it binds
 * visibility, progress, title and segment appearance to the view model, and it sends taps on the
 * extended-error list and the error-file list to view model commands. The tap subscriptions are
 * also kept in fields so OnDisappearing can dispose them. OnSizeAllocated resizes the segment
 * selector from App.ScreenWidth when the page width changes, and the page swallows the hardware
 * back button.
 */
using System;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using ReactiveUI;
using ReactiveUI.XamForms;
using Xamarin.Forms;
using Xamarin.Forms.PlatformConfiguration;
using Xamarin.Forms.PlatformConfiguration.iOSSpecific;
using Xamarin.Forms.Xaml;
using QuabeTro.Models;
using QuabeTro.ViewModels;

namespace QuabeTro.Pages
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class DeviceErrorLogTabPage : ReactiveContentPage<DeviceErrorLogViewModel>, ITabbedPageTab
    {
        /// <summary>
        /// The tap subscriptions live both in the activation scope and in these fields, so that
        /// OnDisappearing can dispose them directly.
        /// </summary>
        private IDisposable _extendedErrorListTapped;
        private IDisposable _errorListTapped;
        /// <summary>
        /// These hold the last size passed to OnSizeAllocated and start at 0, so a repeated layout
        /// pass with an unchanged size returns early.
        /// </summary>
        private double _width;
        private double _height;

        public DeviceErrorLogTabPage()
        {
            // This fixes the Tab icon image on iOS
            IconImageSource = ImageSource.FromFile("faults.png");

            #region ReactiveUiBindings
            // The block runs on each activation, after InitializeComponent has created the named
            // controls it uses. Everything added to disposables is released on deactivation.
            this.WhenActivated(disposables =>
            {
                this.Bind(ViewModel, vm => vm.ErrorListIsVisible, v => v.ErrorListView.IsVisible);
                this.Bind(ViewModel, vm => vm.ExtendedErrorListIsVisible, v => v.ExtendedErrorListView.IsVisible);
                this.Bind(ViewModel, vm => vm.ErrorFileListIsVisible, v => v.ErrorFileListView.IsVisible);

                this.OneWayBind(ViewModel, x => x.ProgressBarIsVisible, x => x.ProgressBar.IsVisible);
                this.OneWayBind(ViewModel, x => x.ProgressBarIsVisible, x => x.ProgressBarLabel.IsVisible);
                this.OneWayBind(ViewModel, x => x.ProgressBarText, x => x.ProgressBarLabel.Text);
                this.OneWayBind(ViewModel, x => x.CurrentProgress, x => x.ProgressBar.Progress);

                this.Bind(ViewModel, vm => vm.Title, v => v.Title);

                this.OneWayBind(ViewModel, vm => vm.segementedStackWidth, x => x.SegmentedStack.WidthRequest);

                this.OneWayBind(ViewModel, vm => vm.extendedErrorHistoryIsVisible, x => x.SegmentFrameExtendedErrorHistory.IsVisible);

                // The segment bindings index children 0 to 2, so they need at least three
                // children. With fewer children or a null ViewModel, the segment frames keep their
                // XAML values. The check is made once per activation.
                if (ViewModel != null && ViewModel.SegmentedStackChildren.Count > 2)
                {
                    this.OneWayBind(ViewModel, vm => vm.SegmentedStackChildren[0].FrameWidth, x => x.SegmentFrameErrorHistory.WidthRequest);
                    this.OneWayBind(ViewModel, vm => vm.SegmentedStackChildren[1].FrameWidth, x => x.SegmentFrameExtendedErrorHistory.WidthRequest);
                    this.OneWayBind(ViewModel, vm => vm.SegmentedStackChildren[1].FrameWidth, x => x.SegmentFrameExtendedErrorHistory.HeightRequest);
                    this.OneWayBind(ViewModel, vm => vm.SegmentedStackChildren[2].FrameWidth, x => x.SegmentFrameErrorFile.WidthRequest);
                    this.OneWayBind(ViewModel, vm => vm.SegmentedStackChildren[0].FrameBackgroundColor, x => x.SegmentFrameErrorHistory.BackgroundColor);
                    this.OneWayBind(ViewModel, vm => vm.SegmentedStackChildren[1].FrameBackgroundColor, x => x.SegmentFrameExtendedErrorHistory.BackgroundColor);
                    this.OneWayBind(ViewModel, vm => vm.SegmentedStackChildren[2].FrameBackgroundColor, x => x.SegmentFrameErrorFile.BackgroundColor);
                    this.OneWayBind(ViewModel, vm => vm.SegmentedStackChildren[0].LabelText, x => x.SegmentLabelErrorHistory.Text);
                    this.OneWayBind(ViewModel, vm => vm.SegmentedStackChildren[1].LabelText, x => x.SegmentLabelExtendedErrorHistory.Text);
                    this.OneWayBind(ViewModel, vm => vm.SegmentedStackChildren[2].LabelText, x => x.SegmentLabelErrorFile.Text);
                    this.OneWayBind(ViewModel, vm => vm.SegmentedStackChildren[0].LabelTextColor, x => x.SegmentLabelErrorHistory.TextColor);
                    this.OneWayBind(ViewModel, vm => vm.SegmentedStackChildren[1].LabelTextColor, x => x.SegmentLabelExtendedErrorHistory.TextColor);
                    this.OneWayBind(ViewModel, vm => vm.SegmentedStackChildren[2].LabelTextColor, x => x.SegmentLabelErrorFile.TextColor);
                }

                // Each tap is cast to ExtendedErrorListItem, which gives null for another item
                // type, and that value becomes the command parameter.
                _extendedErrorListTapped = ExtendedErrorListView.Events().ItemTapped
                    .Select(x => x.Item as ExtendedErrorListItem)
                    .InvokeCommand(ViewModel.ExtendedErrorListViewItemSelectedCommand)
                    .DisposeWith(disposables);

                // FirstAsync forwards only the first tap and then completes. Later taps on the
                // error-file list reach the command only after the page is activated again.
                _errorListTapped = ErrorFileListView.Events().ItemTapped
                    .FirstAsync()
                    .Select(x => x.Item as ExtendedErrorListItem)
                    .InvokeCommand(ViewModel.ErrorFileListViewItemSelectedCommand)
                    .DisposeWith(disposables);

                Disposable.Create(() =>
                {
                    _extendedErrorListTapped.Dispose();
                    _errorListTapped.Dispose();
                }
                );
            });
            #endregion

            InitializeComponent();

            // This fixes the SafeArea on iOS
            On<iOS>().SetUseSafeArea(true);
        }

        protected override void OnSizeAllocated(double width, double height)
        {
            // The width is read before the base call and the field update, because it is needed
            // later to tell a width change from a height-only change.
            var originalWidth = _width;
            base.OnSizeAllocated(width, height);

            if (Equals(_width, width) && Equals(_height, height))
                return;

            _width = width;
            _height = height;

            if (Equals(originalWidth, -1d))
                return;

            // A change in height alone is stored but does not resize the segments.
            if (!Equals(width, originalWidth))
            {
                // The stack width is the screen width minus 20. With ScreenWidth 600, for example,
                // it is 580.
                SegmentedStack.WidthRequest = App.ScreenWidth - 20;

                if (SegmentFrameExtendedErrorHistory.IsVisible)
                {
                    // With three segments shown, each frame gets a third of the screen width, so
                    // 600 gives 200 each. Below 550 the short label text is used.
                    SegmentFrameErrorHistory.WidthRequest = App.ScreenWidth / 3;
                    SegmentFrameExtendedErrorHistory.WidthRequest = App.ScreenWidth / 3;
                    SegmentFrameErrorFile.WidthRequest = App.ScreenWidth / 3;

                    if (App.ScreenWidth < 550)
                    {
                        SegmentLabelExtendedErrorHistory.Text = LanguageResources.AppResources.ExtentedErrorHistoryShort;
                    }
                    else
                    {
                        SegmentLabelExtendedErrorHistory.Text = LanguageResources.AppResources.ExtentedErrorHistory;
                    }
                }
                else
                {
                    // With the extended segment hidden, the frames split the 20-point-narrower
                    // stack in half, so 600 gives 290 each. The hidden frame is sized too.
                    SegmentFrameErrorHistory.WidthRequest = (App.ScreenWidth - 20) / 2;
                    SegmentFrameExtendedErrorHistory.WidthRequest = (App.ScreenWidth - 20) / 2;
                    SegmentFrameErrorFile.WidthRequest = (App.ScreenWidth - 20) / 2;
                }

                // When width exceeds height (landscape), the selector is made 95 high, otherwise
                // 40.
                if (_width > _height)
                {
                    SegmentedStack.HeightRequest = 95;
                }
                else
                {
                    SegmentedStack.HeightRequest = 40;
                }
            }
        }

        protected override void OnDisappearing()
        {
            _extendedErrorListTapped.Dispose();
            _errorListTapped.Dispose();
            base.OnDisappearing();
        }

        protected override bool OnBackButtonPressed()
        {
            // Returning true marks the back press as handled, so the hardware back button does not
            // navigate away from this page.
            return true;
        }

        /// <summary>
        /// This is an empty ITabbedPageTab implementation, so nothing runs here when the tabbed
        /// page disappears.
        /// </summary>
        public void OnTabbedPageDisappearing()
        {
        }
    }
}
