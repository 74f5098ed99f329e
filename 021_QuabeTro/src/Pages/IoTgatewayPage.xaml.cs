/*
 * Code-behind for a ReactiveUI content page bound to IoTgatewayViewModel; the constructor only
 * loads the compiled XAML layout.
 */
using ReactiveUI;
using ReactiveUI.XamForms;
using System.Reactive.Disposables;
using System.Reactive.Linq;


using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using QuabeTro.ViewModels;

namespace QuabeTro.Pages
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class IoTgatewayPage : ReactiveContentPage<IoTgatewayViewModel>
    {
        public IoTgatewayPage()
        {
            InitializeComponent();
        }
    }
}
