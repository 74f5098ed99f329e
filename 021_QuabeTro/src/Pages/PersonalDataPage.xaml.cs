/*
 * Edits a user's personal data: when the page is activated, each input control is bound to the
 * matching view model property. Every text entry also forwards its later edits to one shared
 * EntryTextChanged command, and the save button's command, enabled state and icon follow the view
 * model.
 */
using System.Reactive.Disposables;
using System.Reactive.Linq;
using ReactiveUI;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using ReactiveUI.XamForms;
using System.Linq;

namespace QuabeTro.Pages
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class PersonalDataPage : ReactiveContentPage<ViewModels.PersonalDataViewModel>
    {
        public PersonalDataPage()
        {
            InitializeComponent();

            // All bindings are set up here, so they exist only while the page is active.
            this.WhenActivated(async disposables =>
            {
                // The two salutation options are bound to separate boolean properties rather than
                // to one shared value.
                this.Bind(ViewModel, vm => vm.SalutationMale, v => v.UserSalutationMale.IsChecked);
                this.Bind(ViewModel, vm => vm.SalutationFemale, v => v.UserSalutationFemale.IsChecked);
                this.Bind(ViewModel, vm => vm.IoTuser.Surname, v => v.UserLastName.Text);
                // Skip(1) drops the first TextChanged event after activation; each later edit
                // invokes EntryTextChanged with its event args. The same pattern repeats for every
                // text entry below.
                UserLastName.Events().TextChanged.Skip(1).InvokeCommand(ViewModel.EntryTextChanged);
                this.Bind(ViewModel, vm => vm.IoTuser.GivenName, v => v.UserFirstName.Text);
                UserFirstName.Events().TextChanged.Skip(1).InvokeCommand(ViewModel.EntryTextChanged);
                this.Bind(ViewModel, vm => vm.IoTuser.Profile.Address, v => v.UserStreetNo.Text);
                UserStreetNo.Events().TextChanged.Skip(1).InvokeCommand(ViewModel.EntryTextChanged);
                this.Bind(ViewModel, vm => vm.IoTuser.Profile.Zip, v => v.UserZipCode.Text);
                UserZipCode.Events().TextChanged.Skip(1).InvokeCommand(ViewModel.EntryTextChanged);
                this.Bind(ViewModel, vm => vm.IoTuser.Profile.City, v => v.UserCity.Text);
                UserCity.Events().TextChanged.Skip(1).InvokeCommand(ViewModel.EntryTextChanged);
                // The country list is only read by the picker, while the selection is bound both
                // ways.
                this.OneWayBind(ViewModel, vm => vm.Countries, v => v.CountryPicker.ItemsSource);
                this.Bind(ViewModel, vm => vm.SelectedCountry, v => v.CountryPicker.SelectedItem);
                this.Bind(ViewModel, vm => vm.IoTuser.Email, v => v.Email.Text);
                Email.Events().TextChanged.Skip(1).InvokeCommand(ViewModel.EntryTextChanged);
                this.Bind(ViewModel, vm => vm.IoTuser.Profile.Phone, v => v.PhoneLandline.Text);
                PhoneLandline.Events().TextChanged.Skip(1).InvokeCommand(ViewModel.EntryTextChanged);
                this.Bind(ViewModel, vm => vm.IoTuser.Profile.Mobile, v => v.PhoneMobile.Text);
                PhoneMobile.Events().TextChanged.Skip(1).InvokeCommand(ViewModel.EntryTextChanged);

                // Clicking the button executes SaveChanges.
                this.BindCommand(ViewModel, vm => vm.SaveChanges, v => v.SavePersonalDataButton);
                this.Bind(ViewModel, vm => vm.SaveButtonEnabled, v => v.SavePersonalDataButton.IsEnabled);
                // The icon follows SaveButtonEnabled: true shows save_white.png, false shows
                // save_gray.png.
                this.OneWayBind(ViewModel, vm => vm.SaveButtonEnabled, v => v.SavePersonalDataButton.IconImageSource, isEnabled => isEnabled ? ImageSource.FromFile("save_white.png") : ImageSource.FromFile("save_gray.png"));
            });
        }
    }
}
