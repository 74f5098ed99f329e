/*
 * Lets the user edit one parameter. The constructor makes the parameter the page's binding
 * context, turns off scrolling on two list views, builds a ParameterChangeViewModel from the
 * page's navigation and that parameter, and then wires reactive bindings between the view model
 * and the controls.
 */
using Plugin.Media.Abstractions;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using QuabeTro.Controls;
using QuabeTro.Model;
using QuabeTro.ViewModels;
using ReactiveUI;
using ReactiveUI.XamForms;
using System.Reactive.Linq;
using System.Reactive.Concurrency;
using Plugin.InputKit.Shared.Controls;
using Xamarin.Forms.Internals;
using DranoDor.Common;
using Plugin.Media;
using Acr.UserDialogs;
using QuabeTro.Managers;
using QuabeTro.Extension;
using ReactiveUI.Events.XamForms;

namespace QuabeTro.Pages
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ParameterChangePage : ReactiveContentPage<ParameterChangeViewModel>
    {
        public ParameterChangePage (BaseParameterViewModel parameter)
		{
			// Must run first: it creates the named controls that the lines below use.
			InitializeComponent ();
            this.BindingContext = parameter;
            // The ?. skips the call when the named list view is null.
            parameterEnumListView?.DisableScroll();
            parameterVisibilityListView?.DisableScroll();
            // ViewModel must be assigned before setupReactive, because every binding there reads
            // it.
            ViewModel = new ParameterChangeViewModel(Navigation,parameter);
            setupReactive();
        }

        public void setupReactive()
        {
            // Two-way binding of the value to the entry text; both converters return the text
            // unchanged.
            this.Bind(ViewModel, (pk) => pk.parameter.CurrentValue, v => v.parameterValueEntry.Text, (s) =>
               {
                   return s;
               }, (s) =>
                {
                    return s;
                });

            this.BindVisibility(ViewModel, v => v.parameter.IsEnum, v => v.parameterEnumListView);
            this.BindVisibility(ViewModel, v => v.parameter.IsVisibility, v => v.parameterVisibilityListView);
            // The list and the special-tile submenu share one flag, so they appear and hide
            // together.
            this.BindVisibility(ViewModel, v => v.parameter.IsVisibility, v => v.ExplSubmenuToSpecialTile);
            // The value entry shows only while NotVisibility is true.
            this.BindVisibility(ViewModel, v => v.NotVisibility, v => v.ParameterValueEntryStackLayout);
            this.Bind(ViewModel, v => v.parameter.ModbusEntity.MinValue, v => v.MinValue.Text);
        }

        public void FixEntryHandler()
        {
        }
    }
}
