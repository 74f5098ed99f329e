/*
 * Builds the row templates for the devices list: a BelteMexCellView row that shows the MAC address
 * and hides list status, and a ZAwiFiDeviceCellView row. Both get the same "More" and "Delete"
 * context actions from AddDeviceContextActions. Those actions call commands on the page's view
 * model and pass the row's own item.
 */
using Cells = QuabeTro.Pages.Cells;

using Acr.UserDialogs;
using Plugin.BluetoothLE;
using Plugin.Connectivity;


using ReactiveUI;

using Xamarin.Forms;
using QuabeTro.Pages.Cells;
using QuabeTro.ModBusDevice;
using QuabeTro.Helpers;
using QuabeTro.Models;
using QuabeTro.Repository;
using QuabeTro.ViewModels;
using NLog;
using Exceptions = QuabeTro.Logger.Exceptions;
using Rg.Plugins.Popup.Extensions;
using QuabeTro.Pages.Popup;
using Xamarin.Essentials;
using QuabeTro.Extensions;
using QuabeTro.Services.Converter;
using DranoDor.DeviceMenu;
using DranoDor.IoT.Gateway.Models;
using DranoDor.Communication;
using QuabeTro.Pages.Dialog;

using Microsoft.AppCenter.Analytics;

namespace QuabeTro.Pages
{
    public partial class MyDevicesPage : QuabeTro.Controls.ISecondaryMenuSupport
    {
        static NLog.Logger logger = NLog.LogManager.GetCurrentClassLogger();

        DataTemplate CreateDeviceTemplate()
        {
            // The factory runs once per created cell, so each row gets its own new MenuItem
            // instances rather than sharing them.
            return new DataTemplate(() =>
            {
                var cell = new BelteMexCellView
                {
                    IsListStatusVisible = false,
                    IsMacAddressVisible = true
                };
                AddDeviceContextActions(cell);
                return cell;
            });
        }

        DataTemplate CreateWiFiDeviceTemplate()
        {
            return new DataTemplate(() =>
            {
                var cell = new ZAwiFiDeviceCellView();
                AddDeviceContextActions(cell);
                return cell;
            });
        }

        /// <summary>
        /// Items are added in order, so "More" comes before "Delete" in the cell's action menu.
        /// </summary>
        void AddDeviceContextActions(Cell cell)
        {
            var settingsItem = new Xamarin.Forms.MenuItem { Text = "More" };
            // Setting source to the page makes the path resolve against the page's BindingContext,
            // not the row's item, which lacks the command.
            settingsItem.SetBinding(Xamarin.Forms.MenuItem.CommandProperty, new Xamarin.Forms.Binding("BindingContext.OnSettingsCommand", source: this));
            // The "." path binds to the cell's own BindingContext, so the command receives the
            // device shown in that row.
            settingsItem.SetBinding(Xamarin.Forms.MenuItem.CommandParameterProperty, new Xamarin.Forms.Binding("."));
            settingsItem.SetValue(Xamarin.Forms.MenuItem.IconProperty, ImageSource.FromFile("settings_white.png"));
            cell.ContextActions.Add(settingsItem);

            // IsDestructive asks the platform to style this action as destructive.
            var deleteItem = new Xamarin.Forms.MenuItem { Text = "Delete", IsDestructive = true };
            deleteItem.SetBinding(Xamarin.Forms.MenuItem.CommandProperty, new Xamarin.Forms.Binding("BindingContext.OnDeleteCommand", source: this));
            deleteItem.SetBinding(Xamarin.Forms.MenuItem.CommandParameterProperty, new Xamarin.Forms.Binding("."));
            deleteItem.SetValue(Xamarin.Forms.MenuItem.IconProperty, ImageSource.FromFile("delete.png"));
            cell.ContextActions.Add(deleteItem);
        }
    }
}
