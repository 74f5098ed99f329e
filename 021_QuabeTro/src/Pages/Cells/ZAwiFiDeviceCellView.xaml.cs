/*
 * Shows a device in a Xamarin.Forms list cell, binding its title, IP and port, and Modbus address
 * to labels. It also sets a product image each time a non-null view model is assigned. A helper
 * maps a list-status string to an image file.
 */
using System;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using ReactiveUI;
using Xamarin.Forms.Xaml;
using QuabeTro.ViewModels;

namespace QuabeTro.Pages.Cells {
    
    
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ZAwiFiDeviceCellView : global::ReactiveUI.XamForms.ReactiveViewCell<global::QuabeTro.ViewModels.BelteMexCellViewModel> {
        
        public ZAwiFiDeviceCellView() {
            this.InitializeComponent();
            // Bindings are made on each activation and disposed on deactivation, so they do not
            // outlive the cell's active period.
            this.WhenActivated((System.Reactive.Disposables.CompositeDisposable disposables) => {
                this.OneWayBind(ViewModel, x => x.Title, x => x.TitleLabel.Text).DisposeWith(disposables);
                this.OneWayBind(ViewModel, x => x.IPandPort, x => x.IPandPort.Text).DisposeWith(disposables);
                this.OneWayBind(ViewModel, x => x.ModbusAddress, x => x.ModbusAddress.Text).DisposeWith(disposables);
            });
            // This subscription is outside WhenActivated, so it lasts as long as the cell and
            // reacts to each new non-null ViewModel.
            this
                .WhenAnyValue(x => x.ViewModel)
                .Where(x => x != null)
                .Do(PopulateFromViewModel)
                .Subscribe();
        }
        
        private void PopulateFromViewModel(BelteMexCellViewModel viewModel)
        {
            // ProductImage "pump" becomes "pump.png". Device and DeviceMenu must be non-null.
            DeviceImage.Source = viewModel.Device.DeviceMenu.ProductImage + ".png";
        }
        private global::Xamarin.Forms.ImageSource getImageListStatus(string listStatus)
        {
            switch (listStatus)
            {
                case "add":
                    return global::Xamarin.Forms.ImageSource.FromFile("add_to_list.png");

                case "added":
                    return global::Xamarin.Forms.ImageSource.FromFile("added_on_list.png");

                case "update":
                    return global::Xamarin.Forms.ImageSource.FromFile("update_needed.png");

                // Any other string, including null, gets the default image.
                default:
                    return global::Xamarin.Forms.ImageSource.FromFile("default_list.png");
            }
        }
    }
}
