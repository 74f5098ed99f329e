/*
 * Lists the top-level menus of a device's parameter menu that hold at least one parameter the
 * current access level may see, and opens a settings view for the menu the user picks. The list is
 * built in the constructor from the injected device service and rebuilt by InitializeAsync from
 * the service passed as navigation data. Both paths use the recursive MenuIsEmpty filter, which
 * reads _accessLevel. Selecting an item stores it in ParameterMenu_Selected, navigates through the
 * host screen's router and then clears it.
 */
using Acr.UserDialogs;
using System.Reactive.Linq;
using System.Collections.Generic;
using System;
using System.Reactive;
using QuabeTro.Services;
using QuabeTro.Pages;
using NLog;
using System.Threading.Tasks;
using QuabeTro.LanguageResources;
using System.Reactive.Concurrency;
using DranoDor.DeviceMenu.Models;
using ReactiveUI;
using ReactiveUI.SourceGenerators;
using Xamarin.Forms;
using System.Collections.ObjectModel;
using QuabeTro.Converters;

namespace QuabeTro.ViewModels
{
    public partial class LoadedParameterMenuViewModel : BaseViewModel
    {
        static Logger logger = LogManager.GetCurrentClassLogger();

        private GuidToStringConverter _guidConverter = new GuidToStringConverter();

        private IDeviceService _deviceService;
        /// <summary>
        /// Every parameter's AccessLevel is compared against this value, so it must be set before
        /// any menu list is built.
        /// </summary>
        private int _accessLevel;

        [Reactive] public partial List<DeviceMenuItem> ParameterMenuList { get; set; }

        public ReactiveCommand<DeviceMenuItem, Unit> Item_SelectedCommand { get; set; }



        /// <summary>
        /// deviceService defaults to null but is dereferenced at once, so constructing without one
        /// throws a NullReferenceException.
        /// </summary>
        public LoadedParameterMenuViewModel(IDeviceService deviceService= null, IScheduler mainThreadScheduler = null, IScheduler taskPoolScheduler = null, IScreen hostScreen = null)
            : base(AppResources.SelectParameterMenu, mainThreadScheduler, taskPoolScheduler, hostScreen)
        {
            Acr.UserDialogs.UserDialogs.Instance.ShowLoading();
            _deviceService = deviceService;

            _accessLevel = _deviceService.GetDevice().AccessLevel;


            DeviceMenuMainItem i = _deviceService.GetDevice().DeviceMenu;

            // With a null canExecute the command can always run; each menu item it receives goes
            // to Item_Selected.
            Item_SelectedCommand = ReactiveCommand.CreateFromTask<DeviceMenuItem>(
            async (deviceMenu) =>
            {
                    await Item_Selected(deviceMenu);
            }, null
            );

            ParameterMenuList = new List<DeviceMenuItem>();
            ParameterMenuList.Clear();
            foreach (var subMenu in i.Menus)
            {
                if (!MenuIsEmpty(subMenu))
                {
                    ParameterMenuList.Add(subMenu);
                    Splat.LogHost.Log(this).Debug("subMenu added: " + subMenu.Name.ToString());
                }
            }
            Acr.UserDialogs.UserDialogs.Instance.HideLoading();

        }

        /// <summary>
        /// A navigationData that is not an IDeviceService becomes null through the as cast and the
        /// next call throws; the finally block still hides the loading dialog.
        /// </summary>
        public async override Task InitializeAsync(object navigationData)
        {
            Acr.UserDialogs.UserDialogs.Instance.ShowLoading();
            try
            {
            _deviceService = navigationData as IDeviceService;

            _accessLevel = await _deviceService.GetAccessLevelAsync();

            Title = AppResources.SelectParameterMenu;

            Acr.UserDialogs.UserDialogs.Instance.ShowLoading();

            DeviceMenuMainItem i = _deviceService.GetDevice().DeviceMenu;
            var menuList = new List<DeviceMenuItem>();
            menuList.Clear();
            foreach (var subMenu in i.Menus)
            {
                if (!MenuIsEmpty(subMenu))
                {
                    menuList.Add(subMenu);
                    Splat.LogHost.Log(this).Debug("subMenu added: " + subMenu.Name.ToString());
                }
            }
            // Assigning a new list to the reactive property raises a change notification, which
            // adding to the old list would not.
            ParameterMenuList = menuList;


            await base.InitializeAsync(navigationData);
            }
            finally
            {
                Acr.UserDialogs.UserDialogs.Instance.HideLoading();
            }
        }

        /// <summary>
        /// Recursively decides whether a menu shows nothing at the current access level. A
        /// parameter is visible when ShowOnLowerAccessLevel is set or its AccessLevel is at most
        /// _accessLevel, and the first visible parameter or non-empty submenu returns false.
        /// Example: with _accessLevel 2, a menu whose only parameter has level 3 is empty unless
        /// some submenu at any depth holds a level-2-or-lower parameter.
        /// </summary>
        public bool MenuIsEmpty(DeviceMenuItem submenu)
        {
            if (submenu.Parameters.Count != 0)
            {
                foreach (var param in submenu.Parameters)
                {
                    if (param.ShowOnLowerAccessLevel || param.AccessLevel <= _accessLevel)
                    {
                        return false;
                    }
                }
            }

            foreach(var smenu in submenu.SubMenus)
            {
                if(!MenuIsEmpty(smenu))
                {
                    return false;
                }
            }
            
            return true;
        }

        /// <summary>
        /// Builds a row view model for each non-empty submenu and each visible parameter, and
        /// returns true only if none were built; the rows are not returned.
        /// </summary>
        public bool ParameterAndSubMenusEmpty(DeviceMenuItem menu)
        {
            ObservableCollection<ParameterAndSubmenuViewModel> deviceMenuFilteredList = new ObservableCollection<ParameterAndSubmenuViewModel>();
     
            foreach(var smenu in menu.SubMenus)
            {
                if (!MenuIsEmpty(smenu))
                {
                    deviceMenuFilteredList.Add(new ParameterAndSubmenuViewModel()
                    {
                        Name = (string)_guidConverter.Convert(smenu.Name, typeof(Guid), null, null),
                        Type = smenu.GetType(),
                        Submenu = smenu,
                        IsParameter = false
                    }
                    );
                }
            }

            foreach(var param in menu.Parameters)
            {
                if (param.ShowOnLowerAccessLevel || param.AccessLevel <= _accessLevel)
                {
            deviceMenuFilteredList.Add(new ParameterAndSubmenuViewModel()
                    {
                        Name = (string)_guidConverter.Convert(param.Name, typeof(Guid), null, null),
                        Type = param.GetType(),
                        Submenu = null,
                        Parameter = param,
                        RegisterItemValue = " ",
                        RegisterItemValueIsVisible = true,
                        IsParameter = true,
                        DeviceService = _deviceService,
                        CurrentAccessLevel = _accessLevel
                    }
                    );
                }
            }

            if(deviceMenuFilteredList.Count == 0)
            {
                return true;
            }

            return false;
        }

        public DeviceMenuItem ParameterMenu_Selected { get; set; }

        /// <summary>
        /// Anything that is not a DeviceMenuItem is ignored. Otherwise it opens a
        /// LoadedParameterSettingsViewModel with the same device service and resets
        /// ParameterMenu_Selected once navigation completes.
        /// </summary>
        public async Task Item_Selected(object sender)
        {
            if(sender is DeviceMenuItem)
            {
                    ParameterMenu_Selected = sender as DeviceMenuItem;
                    await HostScreen.Router.Navigate.Execute(
                        new LoadedParameterSettingsViewModel(_deviceService, deviceMenuItem: ParameterMenu_Selected)
                        );
                    ParameterMenu_Selected = null;
                
            }
           
        }

    }
}
