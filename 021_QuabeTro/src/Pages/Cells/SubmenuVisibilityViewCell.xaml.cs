/*
 * Xamarin.Forms list cell whose layout is defined in its XAML, compiled at build time.
 */
using System.CodeDom.Compiler;
using Xamarin.Forms.Xaml;

namespace QuabeTro.Pages.Cells {
	[XamlCompilation(XamlCompilationOptions.Compile)]
	public partial class SubmenuVisibilityViewCell : Xamarin.Forms.ViewCell {
		public SubmenuVisibilityViewCell () {
			// Builds the XAML-defined content; without this call the cell stays empty.
			InitializeComponent ();
		}
	}
}
