/*
 * Carries what a parameter change view binds to: the device service, a submenu or parameter item,
 * the menu navigation collection, display texts, visibility and icon.
 */
using System;
using System.Collections.ObjectModel;
using Xamarin.Forms;
using DranoDor.DeviceMenu.Models;
using QuabeTro.Services;

namespace QuabeTro.Models
{
    public class ParameterChangeItem
    {
        public IDeviceService DeviceService { get; set; }

        /// <summary>
        /// Holds a Type, not a view model instance.
        /// </summary>
        public Type ViewModel { get; set; }

        public DeviceMenuItem SubmenuItem { get; set; }

        public DeviceParameterItem Parameter { get; set; }

        public ObservableCollection<DeviceMenuItem> NavigationDeviceMenus { get; set; }

        public string Title { get; set; }

        public string SubTitle { get; set; }

        public bool Visibility { get; set; }

        public ImageSource Icon { get; set; }
    }
}
