/*
 * List cell whose layout comes from its XAML, compiled at build time.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace QuabeTro.Pages.Cells {
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ParameterViewCell : ViewCell {
        public ParameterViewCell() {
            // Loads the XAML layout; without it the cell has no view.
            InitializeComponent();
        }
    }
}
