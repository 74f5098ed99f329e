/*
 * Records whether a parameter or a submenu, given by ID, is visible on a given tab; the
 * constructor sets all four values at once.
 */
using System;

namespace QuabeTro.Models
{
    class ParameterVisibilitySetting
    {
        public ParameterVisibilitySetting(bool isSubMenu, Guid id, TabType tabType, bool isVisible)
        {
            IsSubmenu = isSubMenu;
            Id = id;
            TabType = tabType;
            IsVisible = isVisible;
        }

        public bool IsSubmenu { get; set; }
        public Guid Id { get; set; }
        public TabType TabType { get; set; }
        public bool IsVisible { get; set; }
    }
}
