/*
 * Fills a list cell with a device's title, address, signal icon, product image and list-status
 * icon. The text and signal bindings exist only while the cell is activated and are disposed when
 * it deactivates. Separately, whenever a non-null view model is assigned, the product image and
 * status icon are set directly.
 */
using System;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using ReactiveUI;
using ReactiveUI.XamForms;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using QuabeTro.ViewModels;


namespace QuabeTro.Pages.Cells
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
	public partial class MasterDeviceViewCell : ReactiveViewCell<BelteMexCellViewModel>
	{
        public MasterDeviceViewCell ()
		{
			InitializeComponent ();
                

            this.WhenActivated(disposables => {
                this.OneWayBind(ViewModel, x => x.Title, x => x.TitleLabel.Text)
                    .DisposeWith(disposables);

                this.OneWayBind(ViewModel, x => x.IPandPort, x => x.IPandPort.Text)
                    .DisposeWith(disposables);

                this.OneWayBind(ViewModel, x => x.ImageSignalStrength, x => x.ImageSignalStrength.Source)
                    .DisposeWith(disposables);
            });

            // The null filter means populateFromViewModel runs only with an assigned view model.
            this.WhenAnyValue(x => x.ViewModel).Where(x => x != null).Do((populateFromViewModel)).Subscribe();

        }

        private void populateFromViewModel(BelteMexCellViewModel viewModel)
        {
            // The string converts to a file image source, so a ProductImage of "x" loads "x.png".
            DeviceImage.Source = viewModel.Device.DeviceMenu.ProductImage + ".png";

            // A null status clears the icon, so a recycled cell does not show another
            // device's status.
            if(viewModel.Device.ListStatus != null)
            {
                ImageListStatus.Source = getImageListStatus(viewModel.Device.ListStatus);
            }
            else
            {
                ImageListStatus.Source = null;
            }
        }

        private ImageSource getImageListStatus(string listStatus)
        {
            
            // Matching is exact and case-sensitive, so a value like "Added" falls through to the
            // default icon.
            switch (listStatus)
            {
                case "add":
                    return ImageSource.FromFile("add_to_list.png");
                case "added":
                    return ImageSource.FromFile("added_on_list.png");
                case "update":
                    return ImageSource.FromFile("update_needed.png");
            }

            return ImageSource.FromFile("default_list.png");

            
        }
    }
}
