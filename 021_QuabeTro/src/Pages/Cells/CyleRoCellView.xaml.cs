/*
 * A Xamarin.Forms list cell that displays a device view model in two ways. While the cell is
 * active, ReactiveUI bindings keep the busy indicator, titles, signal image and product image in
 * step with the view model. Separately, each time a non-null view model is assigned, the cell sets
 * the device image, list status icon and ID directly. The two visibility flags are read only at
 * that moment, so they need to be set before the view model arrives.
 */
using ReactiveUI;
using ReactiveUI.XamForms;
using System;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using Xamarin.Forms.Xaml;
using Xamarin.Forms;
using QuabeTro.Converters;
using QuabeTro.Helper;
using QuabeTro.Pages.Cells;
using QuabeTro.ViewModels;

namespace QuabeTro.Pages.Cells
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class CyleRoCellView : ReactiveViewCell<BelteMexCellViewModel>
    {
        GuidToStringConverter _guidConverter;
        public bool IsListStatusVisible { get; set; } = false;
        public bool IsMacAddressVisible { get; set; } = false;
        public CyleRoCellView()
        {
            InitializeComponent();
            _guidConverter = new GuidToStringConverter();
            this.WhenActivated((disposables) =>
            {
                this.OneWayBind(ViewModel, x => x.ActivityIndicatorIsRunning, x => x.ActivityIndicatorView.IsVisible).DisposeWith(disposables);
                this.OneWayBind(ViewModel, x => x.Title, x => x.Alias.Text).DisposeWith(disposables);
                this.OneWayBind(ViewModel, x => x.AdvertisedTitle, x => x.AdvertisedTitle.Text).DisposeWith(disposables);
                // A null signal image is replaced with an empty string before it is assigned to
                // Source.
                this.OneWayBind(ViewModel, x => x.ImageSignalStrength, x => x.ImageSignalStrength.Source, imageSource => { return imageSource == null ? "" : imageSource; }).DisposeWith(disposables);
                this.OneWayBind(ViewModel, x => x.ActivityIndicatorIsRunning, x => x.ActivityIndicator.IsRunning).DisposeWith(disposables);
                this.OneWayBind(ViewModel, x => x.ProductImage, x => x.DeviceImage.Source).DisposeWith(disposables);
                // Hides the alias when it would repeat the advertised title; this runs once per
                // activation and is not re-evaluated when either title changes.
                if(ViewModel.Title == ViewModel.AdvertisedTitle)
                {
                    Alias.IsVisible = false;
                }
                else
                {
                    Alias.IsVisible = true;
                }
            });
            // Fires on every non-null view model assignment, including when a recycled cell
            // receives a new item, independently of activation.
            this.WhenAnyValue(x => x.ViewModel).Where(x => x != null).Do(PopulateFromViewModel).Subscribe();
        }
        private void PopulateFromViewModel(BelteMexCellViewModel viewModel)
        {
            // Appends the extension to the product image name, so "abc" becomes "abc.png".
            DeviceImage.Source = viewModel.Device.DeviceMenu.ProductImage + ".png";

            // A null status clears the image, so a reused cell does not show another device's status.
            if (IsListStatusVisible && viewModel.Device.ListStatus != null)
            {
                ImageListStatus.Source = getImageListStatus(viewModel.Device.ListStatus);
            }
            else
            {
                ImageListStatus.Source = null;
            }
            if (IsMacAddressVisible)
            {
                ID.Text = Tools.convertGuid(viewModel.ID);
            }
            else
            {
                ID.IsVisible = false;
            }
        }

        /// <summary>
        /// Each known status string maps to its own bundled icon, and any other value falls back to
        /// the default icon.
        /// </summary>
        private ImageSource getImageListStatus(string listStatus)
        {
            switch (listStatus)
            {
                case "add": return ImageSource.FromFile("add_to_list.png");
                case "added": return ImageSource.FromFile("added_on_list.png");
                case "update": return ImageSource.FromFile("update_needed.png");
                default: return ImageSource.FromFile("default_list.png");
            }
        }


   }

}
