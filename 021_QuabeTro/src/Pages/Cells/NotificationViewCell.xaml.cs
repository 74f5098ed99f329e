/*
 * Loads the compiled XAML layout of a notification list cell when the cell is constructed.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using QuabeTro.ViewModels;

namespace QuabeTro.Pages.Cells
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class NotificationViewCell
    {
        public NotificationViewCell()
        {
            InitializeComponent();
        }
    }
}
