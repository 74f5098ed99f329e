/*
 * Drives a popup for browsing a tree of organisation units and choosing one. When the view
 * activates, it loads the starting unit and its direct children. Picking a child that has children
 * of its own moves down a level: the current unit is pushed onto `ParentItems` and its name is
 * added to `BreadcrumbText`. The back command pops the stack and trims the breadcrumb, so the two
 * stay in step. The opener must set `_navigation` and `orgUnitSelectedAction` before the cell
 * button or close command runs, because both are used without checks.
 */
using Acr.UserDialogs;
using Newtonsoft.Json;
using ReactiveUI;
using ReactiveUI.SourceGenerators;
using Rg.Plugins.Popup.Extensions;
using Splat;
using System;
using System.Collections.Generic;
using System.Reactive;
using System.Reactive.Concurrency;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using System.Threading.Tasks;
using System.Windows.Input;
using Xamarin.Forms;
using DranoDor.IoT.Models.ProductVariants.Devices;
using QuabeTro.Extensions;
using QuabeTro.Messages;
using QuabeTro.BrateVik;
using Device = Xamarin.Forms.Device;

namespace QuabeTro.ViewModels
{
    public partial class TreeViewPopupViewModel : BaseViewModel
    {
        /// <summary>
        /// Used to close the popup, and set by whoever opens it.
        /// </summary>
        internal INavigation _navigation;
        private DeviceManagement _deviceManagement;
        private static IUserDialogs _userDialogs = UserDialogs.Instance;

        public ICommand CloseCommand { get => new Command(CloseButton_ClickedAsync); }

        public int RootId { get; set; }

        /// <summary>
        /// Ancestors of `CurrentItem`, with the nearest on top; the back button is shown only while
        /// it is non-empty.
        /// </summary>
        public Stack<DeviceOrganizationUnit> ParentItems { get; private set; }

        [Reactive] public partial DeviceOrganizationUnit CurrentItem { get; set; }

        [Reactive] public partial List<DeviceOrganizationUnit> ItemsSource { get; set; }
        public List<DeviceOrganizationUnit> ItemsSourceCopy { get; set; }

        [Reactive] public partial DeviceOrganizationUnit SelectedItem { get; set; }

        /// <summary>
        /// Callback that receives the unit chosen with a cell button, just before the popup closes.
        /// </summary>
        public Action<DeviceOrganizationUnit> orgUnitSelectedAction;

        public ReactiveCommand<string, Unit> Search { get; internal set; }

        [Reactive] public partial string BreadcrumbText { get; internal set; }

        public ReactiveCommand<Unit, Unit> BackButtonPressed { get; }
        [Reactive] public partial bool BackButtonIsVisible { get; internal set; } = false;

        public Command<DeviceOrganizationUnit> CellButtonClicked { get; internal set; }

        /// <summary>
        /// Opens at the given organisation unit (its ID) with its next branch listed.
        /// </summary>
        public TreeViewPopupViewModel(string orgUnit, IScheduler mainThreadScheduler = null, IScheduler taskPoolScheduler = null, IScreen hostScreen = null)
            : base(LanguageResources.AppResources.SelectOrgUnit, mainThreadScheduler, taskPoolScheduler, hostScreen)
        {
            _deviceManagement = new DeviceManagement();
            ParentItems = new Stack<DeviceOrganizationUnit>();
            ItemsSource = new List<DeviceOrganizationUnit>();
            // Visibility is recomputed after the pop, so the button hides once the root is reached
            // again.
            BackButtonPressed = ReactiveCommand.CreateFromTask(async () =>
            {
                await navigateBackAsync(null);
                BackButtonIsVisible = ParentItems.Count > 0;
            });
            CellButtonClicked = new Command<DeviceOrganizationUnit>(async unit => await selectButtonClickedAsync(unit));
            this.WhenActivated(async (CompositeDisposable disposables) =>
            {
                CurrentItem = await _deviceManagement.getOrganizationUnit(orgUnit);
                BreadcrumbText = CurrentItem?.Name;
                // A null branch becomes an empty list so that later `Clear` calls have a list to
                // work on.
                ItemsSource = await _deviceManagement.getOrganizationUnitNextBranch(orgUnit) ?? new List<DeviceOrganizationUnit>();
                ItemsSourceCopy = ItemsSource;
                // Null selections are skipped, and the subscription is disposed when the view
                // deactivates.
                this.WhenAnyValue(x => x.SelectedItem).Where(unit => unit != null).Subscribe(async unit =>
                {
                    await orgUnitSelected(unit);
                    BackButtonIsVisible = ParentItems.Count > 0;
                }).DisposeWith(disposables);
            });
        }

        private async Task selectButtonClickedAsync(DeviceOrganizationUnit orgUnit)
        {
            orgUnitSelectedAction(orgUnit);
            await _navigation.PopPopupAsync(true);
        }

        private async Task navigateBackAsync(object x)
        {
            CurrentItem = ParentItems.Pop();
            // Cuts the breadcrumb at its last '>', dropping the newest segment: "Root > A > B"
            // becomes "Root > A ".
            BreadcrumbText = BreadcrumbText.Remove(BreadcrumbText.LastIndexOf('>'));
            var childs = await _deviceManagement.getOrganizationUnitNextBranch(CurrentItem.Id.ToString());
            if(childs != null && childs.Count > 0)
            {
                // The list is swapped on the UI thread, and a new list is assigned so the reactive
                // property raises a change.
                Device.BeginInvokeOnMainThread(() =>
                {
                    ItemsSource.Clear();
                    ItemsSource = childs;
                });
            }
        }

        private async Task orgUnitSelected(DeviceOrganizationUnit orgUnit)
        {
            var childs = await _deviceManagement.getOrganizationUnitNextBranch(orgUnit.Id.ToString());
            // A unit with no children is a leaf: the view stays where it is, and the stack and
            // breadcrumb are left unchanged.
            if (childs != null && childs.Count > 0)
            {
                Device.BeginInvokeOnMainThread(() =>
                {
                    ItemsSource.Clear();
                    ItemsSource = childs;
                });
                // Push and breadcrumb run at once, without waiting for the queued list swap on the
                // UI thread.
                ParentItems.Push(CurrentItem);
                CurrentItem = orgUnit;
                BreadcrumbText = BreadcrumbText + " > " + orgUnit.Name;
            }
        }

        private async void CloseButton_ClickedAsync(object obj)
        {
            await _navigation.PopPopupAsync(true);
        }

        private void SetLanguage()
        {
            // Broadcasts the current language to MessagingCenter subscribers under the
            // "CultureChangedMessage" key.
            MessagingCenter.Send<object, CultureChangedMessage>(this, "CultureChangedMessage", new CultureChangedMessage(GlobalSettings.Instance.CurrentLanguage));
        }
    }
}
