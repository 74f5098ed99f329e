/*
 * Walks the tree of DeviceMenuItems under a DeviceMenuMainItem, where each item holds Parameters
 * and nested SubMenus. The first two methods flatten and search the parameters. The visibility
 * methods copy the dashboard, analysis and parameter tab flags from saved settings onto the
 * submenus or parameters whose ID matches, changing only those flags and never the tree's
 * structure.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using QuabeTro.Models;
using DranoDor.DeviceMenu.Models;

namespace QuabeTro.Extensions
{
    static class DeviceMenuMainItemExtenstions
    {
        /// <summary>
        /// Gets all parameter items in all submenus of a DeviceMenuMainItem.
        /// </summary>
        /// <param name="deviceMenuMainItem">A <see cref="DeviceMenuMainItem" />.</param>
        /// <returns>A list of <see cref="DeviceParameterItem" />.</returns>
        public static List<DeviceParameterItem> getAllParameterItems(this DeviceMenuMainItem deviceMenuMainItem)
        {
            // Depth-first: an item's own parameters come before those of its submenus, in list
            // order.
            List<DeviceParameterItem> deviceParameterItems = new List<DeviceParameterItem>();

            void addItems (List<DeviceMenuItem> menus) {
                foreach (DeviceMenuItem deviceMenuItem in menus)
                {
                    deviceParameterItems.AddRange(deviceMenuItem.Parameters);
                    addItems(deviceMenuItem.SubMenus);
                }
            }
            addItems(deviceMenuMainItem.Menus);
            return deviceParameterItems;
        }

        /// <summary>
        /// Gets a <see cref="DeviceParameterItem" /> of a <see cref="DeviceMenuMainItem" /> by the id of the DeviceParameterItem.
        /// </summary>
        /// <param name="deviceMenuMainItem">A <see cref="DeviceMenuMainItem" />.</param>
        /// <param name="id">A Guid.</param>
        /// <returns>A <see cref="DeviceParameterItem" />.</returns>
        public static DeviceParameterItem getParameterItem(this DeviceMenuMainItem deviceMenuMainItem, Guid id)
        {
            // The whole tree is flattened on each call. Returns null when no parameter has the id,
            // and the first match in walk order if several do.
            return (from item in deviceMenuMainItem.getAllParameterItems()
                    where item.ID == id
                    select item).FirstOrDefault();
        }

        /// <summary>
        /// Alters the parts of the device menu that the user has changed. Only the parameters and submenus of the device menu get changed, not the structure.
        /// </summary>
        /// <param name="deviceMenuMainItem">The device menu main item.</param>
        /// <param name="parameterVisibiltySettings">The new parameter visibility settings.</param>
        public static void AdjustParameterVisibilitySettings(this DeviceMenuMainItem deviceMenuMainItem, List<DeviceParameterOrSubmenu> parameterVisibiltySettings)
        {

            // Each setting is tried against every top-level menu, so the work grows with the
            // number of settings times the size of the tree.
            foreach (var parameterVisibilitySetting in parameterVisibiltySettings)
            {
                foreach (var deviceMenu in deviceMenuMainItem.Menus)
                {
                    ChangeVisbility(parameterVisibilitySetting, deviceMenu);
                }
            }
        }

        /// <summary>
        /// A setting with a Submenu targets a menu item; otherwise it targets a parameter, and its
        /// Parameter must be set. Each return ends only the current call, so callers higher up keep
        /// scanning their remaining siblings.
        /// </summary>
        public static void ChangeVisbility(DeviceParameterOrSubmenu parameterVisibilitySetting, DeviceMenuItem deviceMenuItem)
        {
            if (parameterVisibilitySetting.Submenu != null)
            {
                if (deviceMenuItem.ID == parameterVisibilitySetting.Id)
                {
                    deviceMenuItem.ShowOnDashboardTabPage = parameterVisibilitySetting.Submenu.ShowOnDashboardTabPage;
                    deviceMenuItem.ShowOnAnalysisTabPage = parameterVisibilitySetting.Submenu.ShowOnAnalysisTabPage;
                    deviceMenuItem.ShowOnParameterTabPage = parameterVisibilitySetting.Submenu.ShowOnParameterTabPage;
                    return;
                }
                // Each direct child's ID is checked before recursing into it, and a match ends the
                // scan of this item's children.
                foreach (var subMenu in deviceMenuItem.SubMenus)
                {
                    if (subMenu.ID == parameterVisibilitySetting.Id)
                    {
                        subMenu.ShowOnDashboardTabPage = parameterVisibilitySetting.Submenu.ShowOnDashboardTabPage;
                        subMenu.ShowOnAnalysisTabPage = parameterVisibilitySetting.Submenu.ShowOnAnalysisTabPage;
                        subMenu.ShowOnParameterTabPage = parameterVisibilitySetting.Submenu.ShowOnParameterTabPage;
                        return;
                    }
                    ChangeVisbility(parameterVisibilitySetting, subMenu);
                }
            }
            else
            {
                // A match among this item's own parameters returns before its submenus are
                // searched.
                if (deviceMenuItem.Parameters.Count != 0)
                {
                    foreach (var parameter in deviceMenuItem.Parameters)
                    {
                        if (parameter.ID == parameterVisibilitySetting.Id)
                        {
                            parameter.ShowOnDashboardTabPage = parameterVisibilitySetting.Parameter.ShowOnDashboardTabPage;
                            parameter.ShowOnAnalysisTabPage = parameterVisibilitySetting.Parameter.ShowOnAnalysisTabPage;
                            parameter.ShowOnParameterTabPage = parameterVisibilitySetting.Parameter.ShowOnParameterTabPage;
                            return;
                        }
                    }
                }
                // With no match here, the search continues into every submenu.
                if (deviceMenuItem.SubMenus.Count != 0)
                {
                    foreach (var subMenu in deviceMenuItem.SubMenus)
                    {
                        ChangeVisbility(parameterVisibilitySetting, subMenu);
                    }
                }
            }
        }
    }
}
