/*
 * Connects the login page's controls to its view model once the page is activated: the entries,
 * hub picker and checkbox sync with view model properties, the button runs Login, and picker
 * changes and finishing the password entry invoke view model commands.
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
    public partial class LoginPage : ReactiveContentPage<LoginViewModel>
    {
        public LoginPage()
        {
            InitializeComponent();

            // Bindings are set up on activation, after InitializeComponent has created the named
            // controls; subscriptions added to d are disposed when the page deactivates.
            this.WhenActivated(d =>
            {
                this.Bind(ViewModel,
                    vm => vm.UserName,
                    v => v.UserNameEntry.Text);

                this.Bind(ViewModel,
                    vm => vm.Password,
                    v => v.PasswordEntry.Text);

                this.BindCommand(ViewModel,
                    vm => vm.Login,
                    v => v.LoginButton);

                this.OneWayBind(ViewModel,
                    vm => vm.HubPickerItems,
                    v => v.HubPicker.ItemsSource);

                this.Bind(ViewModel,
                    vm => vm.SelectedIndex,
                    v => v.HubPicker.SelectedItem);

                this.Bind(ViewModel,
                    vm => vm.RemainLoggedIn,
                    v => v.RemainLoggedInCheckbox.IsChecked);

                HubPicker.Events()
                    .SelectedIndexChanged
                    .InvokeCommand(ViewModel.SelectedIndexChangedCommand)
                    .DisposeWith(d);

                // Pressing return in the password entry also runs Login, with the event args
                // dropped and Unit passed as the parameter.
                PasswordEntry.Events()
                    .Completed
                    .Select(_ => System.Reactive.Unit.Default)
                    .InvokeCommand(ViewModel.Login)
                    .DisposeWith(d);

            });
        }
    }
}
