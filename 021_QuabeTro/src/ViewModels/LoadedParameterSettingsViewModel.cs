/*
 * Shows one level of a device's menu tree as a list of submenus and parameters that the current
 * user may see, and navigates into submenus or out to a parameter change page. The menus opened so
 * far are kept as a stack in a collection whose first entry is the root menu. Selecting an item or
 * pressing back pushes or pops that stack, rebuilds the breadcrumb and rebuilds the list. The same
 * stack and device service are handed to the parameter change view model, so the list and the
 * parameter change page work on one shared path.
 */
using System;
using Splat;
using System.Collections.ObjectModel;
using System.Linq;
using System.Reactive;
using System.Reactive.Concurrency;
using System.Reactive.Linq;
using System.Threading.Tasks;
using Acr.UserDialogs;
using Newtonsoft.Json;
using ReactiveUI;
using ReactiveUI.SourceGenerators;
using DranoDor.DeviceMenu.Models;
using QuabeTro.Converters;
using QuabeTro.LanguageResources;
using QuabeTro.Models;
using QuabeTro.Services;
using QuabeTro.Services.Database;
using Command = Xamarin.Forms.Command;

namespace QuabeTro.ViewModels
{
    public partial class LoadedParameterSettingsViewModel : BaseViewModel
    {
        #region Private Fields

        /// <summary>
        /// Root menu passed to the constructor; the list is rebuilt from it whenever the stack is
        /// back to one entry.
        /// </summary>
        private DeviceMenuItem _currentMenuItem;
        /// <summary>
        /// Navigation stack of opened menus, with the root at index 0 and the menu on screen last;
        /// its entry count drives the back button and breadcrumb.
        /// </summary>
        private ObservableCollection<DeviceMenuItem> _navigationDeviceMenus;
        private IDeviceService _deviceService;
        private ParameterAndSubmenuViewModel _selectedParameterOrSubmenu;
        /// <summary>
        /// Turns the GUID stored in menu and parameter names into the text shown in the list.
        /// </summary>
        private readonly GuidToStringConverter _guidConverter = new GuidToStringConverter();
        /// <summary>
        /// Resolved through the Splat locator and cast directly, so an instance registered under
        /// another concrete type throws InvalidCastException while this view model is built.
        /// </summary>
        private readonly UserLiteDBService _userLiteDbService = (UserLiteDBService)Splat.Locator.Current.GetService<LiteDBService<User>>();

        #endregion

        #region Commands

        /// <summary>
        /// The expression body builds a new Command on every read of the property.
        /// </summary>
        public Command BackNavigationClickedCommand =>
            new Command(() =>
            {
                BackNavigation_Clicked();
                return;
            });

        [Reactive] public partial ObservableCollection<ParameterAndSubmenuViewModel> ParameterAndSubmenus { get; set; }

        #endregion

        [Reactive] public partial bool BackNavigationButton { get; set; }

        [Reactive] public partial string Breadcrumb { get; set; }

        /// <summary>
        /// Pushes the root menu so the stack starts with one entry; the list itself is built later
        /// by OnAppearing.
        /// </summary>
        public LoadedParameterSettingsViewModel(
            IDeviceService deviceService = null,
            DeviceMenuItem deviceMenuItem = null,
            IScheduler mainThreadScheduler = null,
            IScheduler taskPoolScheduler = null,
            IScreen hostScreen = null)
            : base(AppResources.SelectParameterOrMenu, mainThreadScheduler, taskPoolScheduler, hostScreen)
        {
            _deviceService = deviceService;
            _navigationDeviceMenus = new ObservableCollection<DeviceMenuItem>();
            ParameterAndSubmenus = new ObservableCollection<ParameterAndSubmenuViewModel>();

            _currentMenuItem = deviceMenuItem;
            _navigationDeviceMenus.Add(_currentMenuItem);
        }

        public override async Task InitializeAsync(object navigationData)
        {
            await base.InitializeAsync(navigationData);
        }

        /// <summary>
        /// Rebuilds the list each time the page shows, from the menu on top of the stack, which the
        /// parameter change page shares and may have left in any state. An empty stack gets the
        /// root back first, and only a deeper stack is treated as a submenu.
        /// </summary>
        internal void OnAppearing()
        {
            if (_navigationDeviceMenus.Count == 0)
            {
                _navigationDeviceMenus.Add(_currentMenuItem);
                createParameterListAsync(_currentMenuItem, false);
            }
            else if (_navigationDeviceMenus.Count == 1)
            {
                createParameterListAsync(_navigationDeviceMenus.Last(), false);
            }
            else
            {
                createParameterListAsync(_navigationDeviceMenus.Last(), true);
            }
        }

        /// <summary>
        /// Selection on the CollectionView RightTrigger Navigation "Submenu", "Parameter" or "SubmenuItem". 
        /// </summary>
        public ParameterAndSubmenuViewModel SelectedParameterOrSubmenu
        {
            get => _selectedParameterOrSubmenu;
            set
            {
                // Returning early for the same item stops a repeated selection from navigating
                // twice.
                if (value == _selectedParameterOrSubmenu) return;
                _selectedParameterOrSubmenu = value;

                // The item's template string picks the action: open a submenu, edit a submenu's
                // visibility, or edit one parameter.
                if (_selectedParameterOrSubmenu.ListItemTemplate.Equals("SubmenuNavigation"))
                {
                    Submenu_Selected(_selectedParameterOrSubmenu.Submenu);
                }
                else if (_selectedParameterOrSubmenu.ListItemTemplate.Equals("SubmenuVisibility"))
                {
                    SubMenuItem_Selected(_selectedParameterOrSubmenu.Submenu);
                }
                else if (_selectedParameterOrSubmenu.ListItemTemplate.Equals("Parameter"))
                {
                    ParameterItem_Selected(_selectedParameterOrSubmenu.Parameter);
                }

                this.RaiseAndSetIfChanged(ref _selectedParameterOrSubmenu, value);
            }
        }

        #region Tap functions

        /// <summary>
        /// Pushing before rebuilding makes the new submenu the stack's last entry, which the
        /// breadcrumb and back button count on.
        /// </summary>
        public void Submenu_Selected(DeviceMenuItem selectedSubmenu)
        {
            if (selectedSubmenu == null)
                return;
            
            _navigationDeviceMenus.Add(selectedSubmenu);
            generateBreadcrumb();
            createParameterListAsync(selectedSubmenu, true);
        }

        /// <summary>
        /// Go to the parameter setting page and set the "visibility" on the parameters. 
        /// </summary>
        /// <param name="selectedSubmenuItem"></param>
        public void SubMenuItem_Selected(DeviceMenuItem selectedSubmenuItem)
        {
            if (selectedSubmenuItem == null)
                return;

            ParameterChangeItem parameterChangeItem = new ParameterChangeItem()
            {
                ViewModel = GetType(),
                SubmenuItem = selectedSubmenuItem,
                Parameter = null,
                NavigationDeviceMenus = _navigationDeviceMenus,
                DeviceService = _deviceService,
            };
            

            // The static flag is cleared before the router moves to the parameter change page.
            TabbedDeviceViewModel.DisconnectAndExitTabbedDevice = false;

            ParameterChangeViewModel nextViewModel = new ParameterChangeViewModel(parameterChangeItem);
            HostScreen.Router.Navigate.Execute(nextViewModel)
                .ObserveOn(MainThreadScheduler)
                .Subscribe(x => { });
        }

        /// <summary>
        /// While the graph view is active no page opens; the parameter is stored for the current
        /// user only if that user has no entry with the same ID yet, so selecting it twice stores
        /// it once.
        /// </summary>
        public async void ParameterItem_Selected(DeviceParameterItem selectedParameterItem)
        {
            // Adding the ParameterItem in the list and moving on to the ParameterChange page.
            if (selectedParameterItem == null)
                return;
            
            ParameterChangeItem parameterChangeItem = new ParameterChangeItem()
            {
                ViewModel = GetType(),
                SubmenuItem = null,
                Parameter = selectedParameterItem,
                NavigationDeviceMenus = _navigationDeviceMenus,
                DeviceService = _deviceService
            };

            TabbedDeviceViewModel.DisconnectAndExitTabbedDevice = false;

            // While the graph view is active, store the parameter for the current user instead of navigating.
            if (GraphViewModel.IsGraphViewActive)
            {
                if (_userLiteDbService.GetParameterItem(GlobalSettings.Instance.CurrentUser.Id, selectedParameterItem.ID) == null)
                {
                    _userLiteDbService.upsert(GlobalSettings.Instance.CurrentUser.Id, selectedParameterItem);
                }
            }
            else
            {
                ParameterChangeViewModel nextViewModel = new ParameterChangeViewModel(parameterChangeItem);
                await HostScreen.Router.Navigate.Execute(nextViewModel);
            }
        }

        #endregion

        /// <summary>
        /// Skip(2) leaves out the root and the first submenu; with a stack of root, A, B, C the
        /// result is ".. / B / C". A local converter is built here instead of reusing the field.
        /// </summary>
        public void generateBreadcrumb()
        {
            GuidToStringConverter guidConverter = new GuidToStringConverter();
            Breadcrumb = "..";
            foreach (DeviceMenuItem subMenu in _navigationDeviceMenus.Skip(2))
            {
                Breadcrumb += " / " + (string)guidConverter.Convert(subMenu.Name, typeof(Guid), null, null);
            }
        }

        /// <summary>
        /// Runs as async void, so callers cannot await it and the list fills after they return. The
        /// back button shows only when the stack is deeper than the root. Items come from the given
        /// menu, and a parameter is visible when it is flagged for lower access levels or its level
        /// is at most the user's; for example, level 3 against a user level of 2 without the flag
        /// is left out.
        /// </summary>
        public async void createParameterListAsync(DeviceMenuItem menu, bool isSubmenu)
        {
            UserDialogs.Instance.ShowLoading();
            if (_navigationDeviceMenus.Count == 1)
            {
                BackNavigationButton = false;
            }
            else if (_navigationDeviceMenus.Count > 1)
            {
                BackNavigationButton = true;
            }
            
            ParameterAndSubmenus.Clear();
            ushort currentUserAccessLevel;
            try
            {
                // If reading the access level fails, the loading dialog is closed and the list
                // stays empty, since it was cleared just above.
                currentUserAccessLevel = await _deviceService.GetAccessLevelAsync();
            }
            catch (Exception)
            {
                UserDialogs.Instance.HideLoading();
                return;
            }

            if (isSubmenu)
            {
                // In a submenu, a single visibility entry for the menu itself is added when any
                // visible parameter has both a minimum and a maximum threshold; break keeps it to
                // one entry however many parameters qualify.
                foreach (var submenuParameter in menu.Parameters)
                {
                    if ((submenuParameter.ShowOnLowerAccessLevel ||
                                submenuParameter.AccessLevel <= currentUserAccessLevel))
                    {
                        if (submenuParameter.ThresholdMin != null && submenuParameter.ThresholdMax != null)
                        {
                            ParameterAndSubmenus.Add(new ParameterAndSubmenuViewModel
                            {
                                Name = (string) _guidConverter.Convert(menu.Name, typeof(Guid), null, null),
                                Type = menu.GetType(),
                                ShowOnAnalysisTabPage = menu.ShowOnAnalysisTabPage,
                                ShowOnDashboardTabPage = menu.ShowOnDashboardTabPage,
                                Submenu = menu,
                                ListItemTemplate = "SubmenuVisibility",
                            });
                            break;
                        }
                    }
                }
            }

            // Child menus are listed without an access check.
            foreach (var submenu in menu.SubMenus)
            {
                ParameterAndSubmenus.Add(new ParameterAndSubmenuViewModel
                {
                    Name = (string)_guidConverter.Convert(submenu.Name, typeof(Guid), null, null),
                    Type = submenu.GetType(),
                    Submenu = submenu,
                    ListItemTemplate = "SubmenuNavigation",
                });
            }

            foreach (var submenuParameter in menu.Parameters)
            {
                if ((submenuParameter.ShowOnLowerAccessLevel ||
                            submenuParameter.AccessLevel <= currentUserAccessLevel))
                {
                    bool hasThreshold = false;

                    // Both thresholds must be set; a parameter with only one of them gets
                    // HasThreshold false.
                    if (submenuParameter.ThresholdMin != null &&
                        submenuParameter.ThresholdMax != null)
                    {
                        hasThreshold = true;
                    }

                    ParameterAndSubmenus.Add(new ParameterAndSubmenuViewModel
                    {
                        Name = (string) _guidConverter.Convert(submenuParameter.Name, typeof(Guid), null, null),
                        ShowOnAnalysisTabPage = submenuParameter.ShowOnAnalysisTabPage,
                        ShowOnDashboardTabPage = submenuParameter.ShowOnDashboardTabPage,
                        ShowOnParameterTabPage = submenuParameter.ShowOnParameterTabPage,
                        Parameter = submenuParameter,
                        Type = submenuParameter.GetType(),
                        AlwaysEditable = true,
                        HasThreshold = hasThreshold,
                        ListItemTemplate = "Parameter",
                    });
                }
            }

            // The sorted copy is taken before the old collection is cleared, and OrderBy keeps the
            // insertion order for items with equal PositionIndex. Assigning a new collection
            // raises one property change instead of one change per item.
            var orderedlist = new ObservableCollection<ParameterAndSubmenuViewModel>(
                ParameterAndSubmenus.OrderBy(p => p.PositionIndex));

            ParameterAndSubmenus.Clear();
            ParameterAndSubmenus = orderedlist;

            UserDialogs.Instance.HideLoading();
        }

        #region BackButton

        /// <summary>
        /// Pops the top menu. Back at the root, the breadcrumb is removed and the root is listed as
        /// a top-level menu; deeper, the new top is listed as a submenu. Popping a stack that held
        /// only the root leaves it empty and rebuilds nothing, and the next OnAppearing puts the
        /// root back.
        /// </summary>
        public void BackNavigation_Clicked()
        {
            if (_navigationDeviceMenus.Count > 0)
            {
                _navigationDeviceMenus.RemoveAt(_navigationDeviceMenus.Count - 1);

                if (_navigationDeviceMenus.Count == 1)
                {
                    Breadcrumb = null;
                    createParameterListAsync(_currentMenuItem, false);
                }
                else if (_navigationDeviceMenus.Count > 1)
                {
                    generateBreadcrumb();
                    createParameterListAsync(_navigationDeviceMenus[_navigationDeviceMenus.Count - 1], true);
                }
            }
        }

        #endregion
    }
}
