/*
 * Builds the list cell templates for the devices page: simulator and master device cells each get
 * the same More and Delete context actions, and the separator template gives an empty
 * one-unit-high row. The actions send taps to commands on the page's view model and pass the
 * tapped cell's item.
 */
#pragma warning disable 108 // new keyword hiding
#pragma warning disable 114 // new keyword hiding
namespace QuabeTro.Pages {
    using Xamarin.Forms;
    using Xamarin.Forms.Xaml;
    using QuabeTro.Controls;
    using QuabeTro.Pages.Cells;

    public partial class MyDevicesPage : ReactiveUI.XamForms.ReactiveContentPage<QuabeTro.ViewModels.MyDevicesViewModel>, ISecondaryMenuSupport {

        private DataTemplate CreateSimulatorDeviceTemplate() {
            // The lambda runs once for each cell the list creates, so every cell gets its own pair
            // of menu items.
            return new DataTemplate(() => {
                var cell = new ZAsimulatorDeviceCellView();
                AddDeviceContextActions(cell);
                return cell;
            });
        }

        private DataTemplate CreateMasterDeviceTemplate() {
            return new DataTemplate(() => {
                var cell = new MasterDeviceViewCell();
                AddDeviceContextActions(cell);
                return cell;
            });
        }

        private DataTemplate CreateSeparatorTemplate() {
            return new DataTemplate(() => {
                var viewCell = new ViewCell();
                viewCell.Height = 1d;
                viewCell.View = new Grid();
                return viewCell;
            });
        }

        private void AddDeviceContextActions(Cell cell) {
            var settingsItem = new MenuItem();
            // The command is found on the BindingContext of the element named MyDevicesPageName,
            // not on the cell's item. FindByName runs as each cell is built, so that element must
            // exist by then.
            settingsItem.SetBinding(MenuItem.CommandProperty,
                new Binding("BindingContext.OnSettingsCommand", source: this.FindByName<object>("MyDevicesPageName")));
            // The path "." passes the cell's own binding context, the device item, as the command
            // parameter.
            settingsItem.SetBinding(MenuItem.CommandParameterProperty, new Binding("."));
            settingsItem.SetValue(MenuItem.IconProperty, (FileImageSource)"settings_white.png");
            settingsItem.Text = "More";
            cell.ContextActions.Add(settingsItem);

            var deleteItem = new MenuItem();
            deleteItem.SetBinding(MenuItem.CommandProperty,
                new Binding("BindingContext.OnDeleteCommand", source: this.FindByName<object>("MyDevicesPageName")));
            deleteItem.SetBinding(MenuItem.CommandParameterProperty, new Binding("."));
            deleteItem.SetValue(MenuItem.IconProperty, (FileImageSource)"delete.png");
            deleteItem.IsDestructive = true;
            deleteItem.Text = "Delete";
            cell.ContextActions.Add(deleteItem);
        }
    }
}
