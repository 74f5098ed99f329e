/*
 * Displays one device row in a list by binding to a BelteMexCellViewModel. While the cell is
 * activated, one-way bindings keep the activity indicator, title, signal image and product image
 * in step with the view model, and they are disposed when it deactivates. Separately, each time a
 * non-null view model is assigned, PopulateFromViewModel writes the image, list status, Modbus
 * address and ID fields directly, once per assignment rather than on later changes.
 */
using System;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using ReactiveUI;
using ReactiveUI.XamForms;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using QuabeTro.Converters;
using QuabeTro.Helper;
using QuabeTro.ViewModels;

namespace QuabeTro.Pages.Cells
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class BelteMexCellView : ReactiveViewCell<BelteMexCellViewModel>
    {
        private GuidToStringConverter _guidConverter;

        /// <summary>
        /// These flags are read only inside PopulateFromViewModel, so set them before assigning
        /// ViewModel; changing them afterwards has no effect until another view model is assigned.
        /// </summary>
        public bool IsListStatusVisible { get; set; }
        public bool IsMacAddressVisible { get; set; }

        public BelteMexCellView()
        {
            InitializeComponent();
            _guidConverter = new GuidToStringConverter();

            // This WhenActivated code allows us to create "OneWay" bindings between the
            // ViewModels properties and this Views controls. This is cleaner then manually
            // observing the ViewModel and disconnecting/reconnecting observers every time
            // a new ViewModel is set.
            this.WhenActivated(disposables => {
                this.OneWayBind(ViewModel, x => x.ActivityIndicatorIsRunning, x => x.ActivityIndicatorView.IsVisible).DisposeWith(disposables);
                this.OneWayBind(ViewModel, x => x.Title, x => x.Alias.Text).DisposeWith(disposables);
                // The selector turns a null source into an empty string, so the image is given an
                // empty value rather than null.
                this.OneWayBind(ViewModel, x => x.ImageSignalStrength, x => x.ImageSignalStrength.Source, imageSource => {
                    return imageSource == null ? "" : imageSource;
                }).DisposeWith(disposables);
                this.OneWayBind(ViewModel, x => x.ActivityIndicatorIsRunning, x => x.ActivityIndicator.IsRunning).DisposeWith(disposables);
                this.OneWayBind(ViewModel, x => x.ProductImage, x => x.DeviceImage.Source).DisposeWith(disposables);
            });

            // This allows us to create a binding anytime the ViewModel property is set. This is
            // cleaner then overriding things or manually subscribing to ViewModelChanged:
            this.WhenAnyValue(x => x.ViewModel).Where(x => x != null).Do(PopulateFromViewModel).Subscribe();
        }

        private void PopulateFromViewModel(BelteMexCellViewModel viewModel)
        {
            // The file name comes from appending .png, so a ProductImage of "x" loads "x.png";
            // while the cell is active, the ProductImage binding above also writes this Source.
            DeviceImage.Source = viewModel.Device.DeviceMenu.ProductImage + ".png";
            // The status image is set only when enabled and present; otherwise any earlier Source
            // stays as it was.
            if (IsListStatusVisible && viewModel.Device.ListStatus != null)
            {
                ImageListStatus.Source = getImageListStatus(viewModel.Device.ListStatus);
            }

            ModbusAddress.Text = viewModel.ModbusAddress;
            if (IsMacAddressVisible)
            {
                ID.Text = Tools.convertGuid(viewModel.ID);
            }
            else
            {
                ID.IsVisible = false;
            }
        }

        private ImageSource getImageListStatus(string listStatus)
        {
            // Matching is exact and case-sensitive, so "Added" or any other unlisted value gets
            // default_list.png.
            switch (listStatus)
            {
                case "add":
                    return ImageSource.FromFile("add_to_list.png");
                case "added":
                    return ImageSource.FromFile("added_on_list.png");
                case "update":
                    return ImageSource.FromFile("update_needed.png");
                default:
                    return ImageSource.FromFile("default_list.png");
            }
        }
    }
}
