/*
 * Shows a popup whose list, breadcrumb label and back image are bound to a TreeViewPopupViewModel
 * built from the given org unit string. The caller's organization unit callback is handed to that
 * view model.
 */
using System;
using System.Reactive.Disposables;
using Xamarin.Forms;
using ReactiveUI.XamForms;
using ReactiveUI;
using DranoDor.IoT.Models;
using QuabeTro.ViewModels;
using DranoDor.IoT.Models.ProductVariants.Devices;

namespace QuabeTro.Pages
{
    public partial class TreeViewPopupPage : ViewModels.Base.PopupPageBase<TreeViewPopupViewModel>
    {
        public TreeViewPopupPage(string deviceOrgUnit, Action<DeviceOrganizationUnit> orgUnitAction)
        {
            InitializeComponent();

            ViewModel = new TreeViewPopupViewModel(deviceOrgUnit, null, null, null);
            ViewModel.orgUnitSelectedAction = orgUnitAction;

            // Bindings are set up when the page activates, not in the constructor.
            this.WhenActivated(disposables =>
            {
                this.OneWayBind(ViewModel, vm => vm.ItemsSource, v => v.listView.ItemsSource);
                // Two-way, so a tapped list row updates SelectedItem and view model changes update
                // the row that is selected.
                this.Bind(ViewModel, vm => vm.SelectedItem, v => v.listView.SelectedItem);
                this.Bind(ViewModel, vm => vm.BackButtonIsVisible, v => v.BackNavigationButtonImage.IsVisible);
                this.OneWayBind(ViewModel, vm => vm.BreadcrumbText, v => v.Breadcrumb.Text);

                this.BindCommand(ViewModel, vm => vm.BackButtonPressed, v => v.BackButtonGestureRecognizer);
            });
        }
    }
}
