/*
 * List cell whose views come from its XAML, compiled at build time.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace QuabeTro.Pages.Cells
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class SubmenuViewCell : ViewCell
    {
        public SubmenuViewCell()
        {
            // Builds the XAML views; named elements stay null until this runs.
            InitializeComponent();
        }
    }
}
