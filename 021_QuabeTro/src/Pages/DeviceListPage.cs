/*
 * A ReactiveUI content page that lists devices and offers scan and filter controls. Each time the
 * page is activated, it binds view model properties to the list, the filter pickers, the activity
 * indicator and the scan button. It also routes scan button taps and list item taps to view model
 * commands. Everything set up during activation is disposed on deactivation, which also stops
 * background scanning. Two methods expose the page's toolbar items collection to callers.
 */
using System;
using PlatformConfiguration = Xamarin.Forms.PlatformConfiguration;
using System.Linq;
using System.Collections;
using System.Collections.Generic;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using ReactiveUI;
using ReactiveUI.XamForms;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using QuabeTro.Models;
using QuabeTro.ViewModels;
using QuabeTro.Effects;
using QuabeTro.Behaviors;
using QuabeTro.Converters;
using Xamarin.Forms.PlatformConfiguration;

using Xamarin.Forms.PlatformConfiguration.iOSSpecific;
using NLog;

namespace QuabeTro.Pages {
	/// <summary>
    /// Device list page.
    /// DeviceList oldal.
    /// </summary>
    public partial class DeviceListPage : ReactiveContentPage<DeviceListViewModel> {

        #region Private Field

        private static Logger logger = LogManager.GetCurrentClassLogger();

        #endregion

        #region LifeCycle

        /// <summary>
        /// Constructor.
        /// Konstruktor.
        /// </summary>
        public DeviceListPage() {

            // Loads the XAML and assigns the named elements (DeviceListView, pickers, indicator,
            // button) that the activation bindings below refer to.
            InitializeComponent();
            // On iOS, keeps the page content inside the safe area insets.
            On<PlatformConfiguration.iOS>().SetUseSafeArea(true);

            // Runs on every activation. Anything added to disposables is torn down on
            // deactivation, so bindings are rebuilt each time instead of piling up.
            this.WhenActivated(
                disposables => {
                    
                 
                    // One-way: the list follows the view model's DeviceList, and the view never
                    // writes it back.
                    this.OneWayBind(ViewModel,
                                vm => vm.DeviceList,
                                v => v.DeviceListView.ItemsSource);

                    this.Bind(ViewModel,
                              vm => vm.IsGroupingEnabled,
                              v => v.DeviceListView.IsGroupingEnabled);
                    
                    this.Bind(ViewModel,
                          vm => vm.IsScanning,
                          v => v.ScanActivityIndicator.IsRunning);
                    
                    // The single FilterIsVisible flag drives the filter layout and both pickers
                    // together, so they show and hide as one group.
                    this.Bind(ViewModel,
                              vm => vm.FilterIsVisible,
                              v => v.FilterStackLayout.IsVisible);
                    
                    this.Bind(ViewModel,
                              vm => vm.FilterIsVisible,
                              v => v.FilterOptionPicker.IsVisible);
                    
                    this.OneWayBind(ViewModel,
                                    vm => vm.FilterOptions,
                                    v => v.FilterOptionPicker.ItemsSource);
                    
                    // Two-way: choosing an option in the picker writes CurrentFilterOption back,
                    // and setting it in the view model selects that item.
                    this.Bind(ViewModel,
                              vm => vm.CurrentFilterOption,
                              v => v.FilterOptionPicker.SelectedItem);
                    
                    this.Bind(ViewModel,
                              vm => vm.FilterIsVisible,
                              v => v.FilterValuePicker.IsVisible);
                    
                    this.OneWayBind(ViewModel,
                                    vm => vm.FilterValues,
                                    v => v.FilterValuePicker.ItemsSource);
                    
                    this.Bind(ViewModel,
                              vm => vm.CurrentFilterValue,
                              v => v.FilterValuePicker.SelectedItem);

                    this.OneWayBind(ViewModel,
                                    vm => vm.IsScanning,
                                    v => v.ScanActivityIndicator.IsRunning);
                    
                    this.OneWayBind(ViewModel,
                                    vm => vm.IsScanning,
                                    v => v.IsScanningText.IsVisible);

                    // The converter inverts the flag, so the scan button is hidden while scanning
                    // and IsScanningText is visible in its place.
                    this.OneWayBind(ViewModel,
                                    vm => vm.IsScanning,
                                    v => v.ScanButton.IsVisible,
                                    isScanning => !isScanning);
                    
                    // Binds the command to the tap gesture recognizer, so tapping ScanButton
                    // executes ScanButtonClickedCommand.
                    this.BindCommand(ViewModel,
                                     vm => vm.ScanButtonClickedCommand,
                                     x => x.ScanButtonTapGestureRecognizer);

                    // Ties handleDeactivation to the activation scope, so disposing that scope on
                    // deactivation calls it.
                    Disposable.Create(handleDeactivation)
                              .DisposeWith(disposables);

                    // The cast yields null for any item that is not a BelteMexCellViewModel, and
                    // reading Device from it then throws; items must be of that type.
                    DeviceListView.Events()
                                  .ItemTapped
                                  .Select(args => (args.Item as BelteMexCellViewModel).Device)
                                  .InvokeCommand(ViewModel.Item_SelectedCommand)
                                  .DisposeWith(disposables);
                });
        }

        /// <summary>
        /// Handles the deactivation of the view.
        /// A nézet deaktiválásának lekezelése.
        /// </summary>
        private void handleDeactivation() {
            
            // Guards against a page that is deactivated without a view model ever being assigned.
            if (ViewModel != null) {
                
                // ReactiveCommand.Execute returns an observable that runs only when subscribed, so
                // Subscribe is what actually starts the stop command.
                ViewModel.StopBackgroundScanCommand.Execute().Subscribe();
            }
        }

        #endregion

        /// <summary>
        /// Returns the page's live ToolbarItems collection, so any change a caller makes to it
        /// shows on the page directly.
        /// </summary>
        public IList<ToolbarItem> GetToolbarItems(EventHandler toolbarItemsUpdated, EventHandler initiateTearDown) {

            return ToolbarItems;
        }

        /// <summary>
        /// Removes the item from that same collection; an item that is not present is left alone
        /// and nothing happens.
        /// </summary>
        public void RemoveToolbarItem(ToolbarItem toolbarItem) {
            
            ToolbarItems.Remove(toolbarItem);
        }
    }
}
