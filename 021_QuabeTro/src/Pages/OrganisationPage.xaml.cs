/*
 * Shows the current user's organisation details on a page: each time the page is activated, four
 * fields of the view model's user organisation are bound to the text of named controls.
 */
using ReactiveUI;
using ReactiveUI.XamForms;
using System.Reactive.Disposables;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using QuabeTro.ViewModels;

namespace QuabeTro.Pages
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class OrganisationPage : ReactiveContentPage<OrganisationViewModel>
    {
        public OrganisationPage()
        {
            InitializeComponent();
            // The bindings are created inside the activation block, so they are set up each time
            // the page becomes active rather than once in the constructor.
            this.WhenActivated(disposables =>
            {
                // Bind is two-way, so edits to this text are written back through the whole
                // CurrentUser.IoTuser.Organization path.
                this.Bind(ViewModel,
                    viewModel => viewModel.CurrentUser.IoTuser.Organization.Name,
                    view => view.UserOrganisationName.Text);
                this.Bind(ViewModel,
                    viewModel => viewModel.CurrentUser.IoTuser.Organization.OrganizationType,
                    view => view.UserOrganizationType.Text);
                this.Bind(ViewModel,
                    viewModel => viewModel.CurrentUser.IoTuser.Organization.Country,
                    view => view.UserOrganisationCountry.Text);
                this.Bind(ViewModel,
                    viewModel => viewModel.CurrentUser.IoTuser.Organization.ServiceLevel,
                    view => view.UserOrganisationServiceLevel.Text);

            });
        }
    }
}
