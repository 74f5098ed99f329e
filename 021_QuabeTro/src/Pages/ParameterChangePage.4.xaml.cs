/*
 * Defines a Xamarin.Forms page whose XAML is compiled at build time, typed by ReactiveUI to a
 * ParameterChangeViewModel.
 */
using ReactiveUI.XamForms;
using Xamarin.Essentials;
using Xamarin.Forms.Xaml;
using QuabeTro.Behaviors;
using QuabeTro.ViewModels;

namespace QuabeTro.Pages
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
	public partial class ParameterChangePage : ReactiveContentPage<ParameterChangeViewModel>
	{
		public ParameterChangePage ()
		{
			// Builds the controls declared in the page's XAML; without this call the page shows
			// nothing.
			InitializeComponent ();
		}
	}
}
