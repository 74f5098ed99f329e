using System;
using System.Collections.Generic;
using Xamarin.Forms;

namespace QuabeTro.Controls
{
    /// <summary>
    /// A page that offers toolbar items for a secondary menu.
    /// </summary>
    public interface ISecondaryMenuSupport
    {
        IList<ToolbarItem> GetToolbarItems(EventHandler toolbarItemsUpdated, EventHandler initiateTearDown);
        void RemoveToolbarItem(ToolbarItem toolbarItem);
    }
}
