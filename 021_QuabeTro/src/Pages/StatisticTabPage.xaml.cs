/*
 * Binds a reactive view model to a statistics screen that has two chart lists, a progress bar and
 * a two-part segment header. When the page activates it links the title, list contents, progress
 * state and each segment's width, colour and text to view-model properties, and sends taps from
 * either list to the same navigation command. These links are disposed when the page deactivates.
 * Size changes stretch the header to the screen width, split it into halves and make it taller in
 * landscape, while the back button is consumed and the toolbar items are exposed for a secondary
 * menu.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using ReactiveUI.XamForms;
using ReactiveUI;
using Xamarin.Forms;
using Xamarin.Forms.PlatformConfiguration.iOSSpecific;
using QuabeTro.Controls;
using QuabeTro.Models;
using QuabeTro.ViewModels;

namespace QuabeTro.Pages
{
    public partial class StatisticTabPage : ReactiveContentPage<StatisticTabViewModel>, ISecondaryMenuSupport, ITabbedPageTab
    {
        public string Subtitle { get; set; }

        /// <summary>
        /// Both subscriptions are also added to the activation disposables, so they end on
        /// deactivation and these fields only keep references to them.
        /// </summary>
        private IDisposable _chartListViewTapped, _chartListFileViewTapped;

        public StatisticTabPage()
        {
            IconImageSource = ImageSource.FromFile("statistic.png");
            
            // The activation block only runs once the page activates, which comes after
            // InitializeComponent has created the named controls it uses, even though it is
            // registered before that call.
            this.WhenActivated(disposables =>
            {
                this.Bind(ViewModel,
                    vm => vm.Title,
                    x => x.Title);
                    
                // The cast uses `as`, so a tapped item that is not a ChartListItem reaches the
                // command as null.
                _chartListViewTapped = ChartListView.Events()
                    .ItemTapped
                    .Select(x => x.Item as ChartListItem)
                    .InvokeCommand(ViewModel.NavigateToDetailCommand)
                    .DisposeWith(disposables);

                _chartListFileViewTapped = ChartListFileView.Events()
                    .ItemTapped
                    .Select(x => x.Item as ChartListItem)
                    .InvokeCommand(ViewModel.NavigateToDetailCommand)
                    .DisposeWith(disposables);

                this.OneWayBind(ViewModel,
                    x => x.ChartList,
                    x => x.ChartListView.ItemsSource);

                this.OneWayBind(ViewModel,
                    x => x.ChartFileList,
                    x => x.ChartListFileView.ItemsSource);

                this.OneWayBind(ViewModel, 
                    x => x.ProgressBarIsVisible, 
                    x => x.ProgressBar.IsVisible);

                this.OneWayBind(ViewModel, 
                    x => x.ProgressBarIsVisible, x => 
                    x.ProgressBarLabel.IsVisible);

                this.OneWayBind(ViewModel, 
                    x => x.ProgressBarText, 
                    x => x.ProgressBarLabel.Text);

                this.OneWayBind(ViewModel, 
                    x => x.CurrentProgress, 
                    x => x.ProgressBar.Progress);

                this.OneWayBind(ViewModel, 
                    vm => vm.segementedStackWidth, 
                    x => x.SegmentedStack.WidthRequest); 

                // These indexer bindings expect at least two segment children: index 0 drives the
                // device segment and index 1 the file segment.
                this.OneWayBind(ViewModel, 
                    vm => vm.SegmentedStackChildren[0].FrameWidth, 
                    x => x.SegmentFrameStatisticDevice.WidthRequest); 

                this.OneWayBind(ViewModel, 
                    vm => vm.SegmentedStackChildren[1].FrameWidth, 
                    x => x.SegmentFrameStatisticFile.WidthRequest); 

                this.OneWayBind(ViewModel, 
                    vm => vm.SegmentedStackChildren[0].FrameBackgroundColor, 
                    x => x.SegmentFrameStatisticDevice.BackgroundColor); 

                this.OneWayBind(ViewModel, 
                    vm => vm.SegmentedStackChildren[1].FrameBackgroundColor, 
                    x => x.SegmentFrameStatisticFile.BackgroundColor);

                this.OneWayBind(ViewModel, 
                    vm => vm.SegmentedStackChildren[0].LabelText, 
                    x => x.SegmentLabelStatisticDevice.Text);
                    
                this.OneWayBind(ViewModel, 
                    vm => vm.SegmentedStackChildren[1].LabelText, 
                    x => x.SegmentLabelStatisticFile.Text);  
                    
                this.OneWayBind(ViewModel, 
                    vm => vm.SegmentedStackChildren[0].LabelTextColor, 
                    x => x.SegmentLabelStatisticDevice.TextColor);
                    
                this.OneWayBind(ViewModel, 
                    vm => vm.SegmentedStackChildren[1].LabelTextColor, 
                    x => x.SegmentLabelStatisticFile.TextColor);                                                                                                     
            });
            InitializeComponent();
            On<Xamarin.Forms.PlatformConfiguration.iOS>().SetUseSafeArea(true);
        }
        
        /// <summary>
        /// Holds the last allocated size, starting at 0, so that repeated allocations of the same
        /// size can be skipped.
        /// </summary>
        double _width;
        double _height;

        protected override void OnSizeAllocated(double width, double height)
        {
            // The previous width is kept before the fields are updated, so the later checks
            // compare the new width against the old one.
            var width_old = _width;
            base.OnSizeAllocated(width, height);
            if (Equals(_width, width) && Equals(_height, height))
                return;

            _width = width;
            _height = height;
            
            // If the earlier allocation had a width of -1, the new size is stored but no resizing
            // is done.
            if(Equals(width_old, -1.0)) return;
            
            if (!Equals(width, width_old))
            { 
                // The segments split the screen width in half; for example, App.ScreenWidth 400
                // gives each frame 200.
                SegmentedStack.WidthRequest = App.ScreenWidth;
                SegmentFrameStatisticDevice.WidthRequest = App.ScreenWidth / 2;
                SegmentFrameStatisticFile.WidthRequest = App.ScreenWidth / 2;

                // In landscape (width greater than height) the header height is 95, and in
                // portrait it is 40.
                if (_width > _height)
                    SegmentedStack.HeightRequest = 95;
                else SegmentedStack.HeightRequest = 40;                
            }
        }
        
        protected override bool OnBackButtonPressed()
        {
            // Returning true marks the back press as handled, so the system back action does not
            // leave this page.
            return true;
        }

        /// <summary>
        /// Both handlers are ignored, and the method returns the page's own ToolbarItems
        /// collection.
        /// </summary>
        public IList<ToolbarItem> GetToolbarItems(EventHandler toolbarItemsUpdated, EventHandler initiateTearDown)
        {
            return ToolbarItems;
        }

        public void RemoveToolbarItem(ToolbarItem toolbarItem)
        {
            ToolbarItems.Remove(toolbarItem);
        }

        /// <summary>
        /// Nothing needs to happen when the tab disappears.
        /// </summary>
        public void OnTabbedPageDisappearing()
        {
        }
    }
}
