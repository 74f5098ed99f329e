using System;
using Xamarin.Forms;
using QuabeTro.Pages.Cells;
using QuabeTro.ViewModels;

namespace QuabeTro.Converters
{
    /// <summary>
    /// Chooses a cell by ListItemTemplate. Any value other than "Parameter" or "SubmenuNavigation"
    /// falls back to the visibility cell.
    /// </summary>
    public class DeviceMenuItemTemplateSelector : DataTemplateSelector
    {
        readonly DataTemplate parameterDataTemplate;
        readonly DataTemplate submenuDataTemplate;
        readonly DataTemplate submenuVisibilityDataTemplate;

        public DeviceMenuItemTemplateSelector()
        {
            this.parameterDataTemplate = new DataTemplate(typeof(ParameterViewCell));
            this.submenuDataTemplate = new DataTemplate(typeof(SubmenuViewCell));
            this.submenuVisibilityDataTemplate = new DataTemplate(typeof(SubmenuVisibilityViewCell));
        }

        /// <summary>
        /// Returns a <see cref="DataTemplate" /> by evaluating the data item that should be templeted. 
        /// </summary>
        /// <param name="item">The data item that is about to be bound to the DataTemplate.</param>
        /// <param name="container">The bindable object that uses the DataTemplate. If null, the selector couldn't determine a binding context for the DataTemplate.</param>
        /// <returns>A <see cref="DataTemplate" />.</returns>
        protected override DataTemplate OnSelectTemplate(object item, BindableObject container)
        {
            var deviceParamterItem = item as ParameterAndSubmenuViewModel;
            if (deviceParamterItem == null)
            {
                // Items that are not ParameterAndSubmenuViewModel get no template.
                return null;
            }
            // Equals throws if ListItemTemplate is null.
            if (deviceParamterItem.ListItemTemplate.Equals("Parameter"))
            {
                return this.parameterDataTemplate;
            }
            if (deviceParamterItem.ListItemTemplate.Equals("SubmenuNavigation"))
            {
                return this.submenuDataTemplate;
            }
            return this.submenuVisibilityDataTemplate;
        }
    }
}
