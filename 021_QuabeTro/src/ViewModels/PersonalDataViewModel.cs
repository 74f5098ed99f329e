/*
 * Drives the personal-data screen: on activation it loads the signed-in user's details through
 * UserManagement, fills a sorted picker of two-letter country codes from a built-in table, and
 * maps the stored salutation onto two flags kept mutually exclusive. Changing the country picker
 * or either salutation flag, or editing entry text while all mandatory fields hold text, turns on
 * SaveButtonEnabled. SaveChanges copies the picker and salutation back into the loaded details,
 * then checks mandatory fields, email, phone and mobile in that order. It sends the profile
 * through UserManagement and alerts the user at every outcome. The same country table supplies
 * both the picker entries and the accepted phone prefixes.
 */
using System;
using System.Reactive;
using System.Reactive.Concurrency;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using System.Threading.Tasks;
using Acr.UserDialogs;
using ReactiveUI;
using ReactiveUI.SourceGenerators;
using Splat;
using DranoDor.IoT.Models.User;
using QuabeTro.LanguageResources;
using QuabeTro.Models;
using QuabeTro.Services;
using QuabeTro.BrateVik;
using System.Collections.ObjectModel;
using Xamarin.Forms;
using System.Net.Mail;
using System.Linq;
using QuabeTro.Services.Database;

namespace QuabeTro.ViewModels
{
    public partial class PersonalDataViewModel : BaseViewModel
    {
        UserLiteDBService _userDBService;
        bool _salutationMale;
        bool _salutationFemale;

        /// <summary>
        /// Taken from GlobalSettings.Instance.CurrentUser each time the view activates; the shown
        /// code only reads it there.
        /// </summary>
        [ReactiveAttribute]
        public partial User CurrentUser { get; set; }

        /// <summary>
        /// User details fetched from UserManagement.getUserAsync on activation. SaveChangesImpl
        /// edits this same object in place, writing country and salutation into it, and then wraps
        /// it in a ChangeUserProfile to send.
        /// </summary>
        [ReactiveAttribute]
        public partial UserDetails IoTuser { get; private set; }

        /// <summary>
        /// Set from the stored salutation on load; each later change also forces SalutationFemale
        /// to the opposite value and enables saving.
        /// </summary>
        [ReactiveAttribute]
        public partial bool SalutationMale { get; set; }
        [ReactiveAttribute]
        public partial bool SalutationFemale { get; set; }

        /// <summary>
        /// Turned on by any picker or salutation change after load, and by text edits once every
        /// mandatory field is filled. It goes back to false only after a save attempt reaches the
        /// server, whatever the answer; a save rejected by local validation leaves it on.
        /// </summary>
        [ReactiveAttribute]
        public partial bool SaveButtonEnabled { get; set; }
        /// <summary>
        /// Bound to the save action; each execution yields the Task started by SaveChangesImpl.
        /// </summary>
        public ReactiveCommand<Unit, Task> SaveChanges { get; private set; }
        /// <summary>
        /// Receives the entry's text-changed event; the event args are passed on but not inspected.
        /// </summary>
        public ReactiveCommand<TextChangedEventArgs, Task> EntryTextChanged { get; private set; }

        #region Coutry Picker
        /// <summary>
        /// Distinct two-letter codes in sorted order, rebuilt from getCountries on every
        /// activation.
        /// </summary>
        [ReactiveAttribute]
        public partial ObservableCollection<string> Countries { get; set; }

        /// <summary>
        /// Holds a code from Countries, or null if the stored profile country has no match in the
        /// list.
        /// </summary>
        [ReactiveAttribute]
        public partial string SelectedCountry { get; set; }
        #endregion

        public bool IsValidEmail { get; set; } = false;

        /// <summary>
        /// All three parameters default to null and are handed to BaseViewModel together with the
        /// localized page title.
        /// </summary>
        public PersonalDataViewModel(
                IScheduler mainThreadScheduler = null,
                IScheduler taskPoolScheduler = null,
                IScreen hostScreen = null
                ) : base(AppResources.PersonalData, mainThreadScheduler, taskPoolScheduler, hostScreen)
        {
            // Commands are created in the constructor, before activation, so the view can bind
            // them at once.
            SaveChanges = ReactiveCommand.CreateFromObservable(()=>SaveChangesImpl());
            EntryTextChanged = ReactiveCommand.CreateFromObservable((TextChangedEventArgs arg)=>EntryTextChangedImpl(arg));

            // Everything inside runs on each activation: load, fill the picker, map the
            // salutation, and only then subscribe to changes.
            this.WhenActivated(
                async (CompositeDisposable disposables) =>
                {
                    // Any failure while loading, such as a null IoTuser or Profile at the country
                    // lookup, is only logged, and the remaining setup steps are skipped.
                    try
                    {
                        // Shown before the await and hidden after the try/catch, so the loading
                        // indicator is dismissed whether loading succeeds or throws.
                        UserDialogs.Instance.ShowLoading();

                        UserManagement manager = new UserManagement();
                        CurrentUser = GlobalSettings.Instance.CurrentUser;
                        IoTuser = await manager.getUserAsync();

                        // Column 2 of each country row is the two-letter code; Distinct removes
                        // any repeats before they are sorted for display.
                        var countriesOrder = getTwoLetterCountryCodes().Distinct().OrderBy(x => x);
                        Countries = new ObservableCollection<string>(countriesOrder);
                        // Matches the stored country exactly. For example, a stored "DE" selects
                        // "DE", while a stored "de" or a full country name gives null and leaves
                        // the picker empty.
                        SelectedCountry = Countries.Where(x => x == IoTuser.Profile.Country).FirstOrDefault();

                        // The check uses a case-sensitive "Mr": only that exact value selects
                        // male, any other non-null value such as "Ms" or "mr" selects female, and
                        // null leaves both flags false.
                        string salutation = IoTuser?.Salutation;
                        if (salutation != null)
                        {
                            if (salutation.Equals("Mr"))
                            {
                                SalutationMale = true;
                                SalutationFemale = false;
                            }
                            else
                            {
                                SalutationMale = false;
                                SalutationFemale = true;
                            }
                        }

                        // WhenAnyValue emits the current value as soon as it is subscribed;
                        // Skip(1) drops that first emission so the load itself does not enable
                        // saving.
                        this.WhenAnyValue(x => x.SelectedCountry)
                            .Skip(1)
                            .Subscribe((x) =>
                            {
                                SaveButtonEnabled = true;
                            });

                        // Keeps the two flags opposite. Setting female to true sets male to false,
                        // which fires the male subscription; it sets female to !false, which is
                        // true again, so there is no new change and the chain ends.
                        this.WhenAnyValue(x => x.SalutationFemale)
                            .Skip(1)
                            .Subscribe((isFemale) =>
                            {
                                SaveButtonEnabled = true;
                                SalutationMale = !isFemale;
                            });

                        // Mirror of the female subscription, so whichever flag the view changes,
                        // the other follows and saving becomes enabled.
                        this.WhenAnyValue(x => x.SalutationMale)
                            .Skip(1)
                            .Subscribe((isMale) =>
                            {
                                SaveButtonEnabled = true;
                                SalutationFemale = !isMale;
                            });
                    }
                    catch (Exception)
                    {
                        // Only a debug line is written; the exception itself is discarded, and the
                        // screen stays with whatever values were set before the failure.
                        this.Log().Debug("Exception Loading ProfileView");
                    }
                    UserDialogs.Instance.HideLoading();
                }
            );
        }

        /// <summary>
        /// Runs the check on the scheduler Observable.Start uses and hands the property update back
        /// to the UI thread. It can only enable saving: if a field is cleared, the button keeps its
        /// current state.
        /// </summary>
        IObservable<Task> EntryTextChangedImpl(TextChangedEventArgs arg)
        {
            return Observable.Start(async () =>
            {
                if(mandatoryFieldsFilledOut())
                {
                    Device.BeginInvokeOnMainThread(() =>
                    {
                        SaveButtonEnabled = true;
                    });
                }
            });
        }

        /// <summary>
        /// Returns true only when email, country, preferred language, given name and surname all
        /// contain non-whitespace text. The null checks are already covered by IsNullOrWhiteSpace.
        /// A null IoTuser or Profile throws instead of returning false.
        /// </summary>
        bool mandatoryFieldsFilledOut()
        {
            if (IoTuser.Email == null || string.IsNullOrWhiteSpace(IoTuser.Email))
            {
                return false;
            }
            if (IoTuser.Profile.Country == null || string.IsNullOrWhiteSpace(IoTuser.Profile.Country))
            {
                return false;
            }
            if (IoTuser.Profile.PreferredLanguage == null || string.IsNullOrWhiteSpace(IoTuser.Profile.PreferredLanguage))
            {
                return false;
            }
            if (IoTuser.GivenName == null || string.IsNullOrWhiteSpace(IoTuser.GivenName))
            {
                return false;
            }
            if (IoTuser.Surname == null || string.IsNullOrWhiteSpace(IoTuser.Surname))
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// Applies the same five non-blank checks as mandatoryFieldsFilledOut and returns the same
        /// result for the same data.
        /// </summary>
        bool textActuallyChanged()
        {
            if (IoTuser.Email == null || string.IsNullOrWhiteSpace(IoTuser.Email))
            {
                return false;
            }
            if (IoTuser.Profile.Country == null || string.IsNullOrWhiteSpace(IoTuser.Profile.Country))
            {
                return false;
            }
            if (IoTuser.Profile.PreferredLanguage == null || string.IsNullOrWhiteSpace(IoTuser.Profile.PreferredLanguage))
            {
                return false;
            }
            if (IoTuser.GivenName == null || string.IsNullOrWhiteSpace(IoTuser.GivenName))
            {
                return false;
            }
            if (IoTuser.Surname == null || string.IsNullOrWhiteSpace(IoTuser.Surname))
            {
                return false;
            }

            return true;
        }

        bool isValidEmail(string email)
        {
            try
            {
                var addr = new System.Net.Mail.MailAddress(email);
                return addr.Address == email;
            }
            catch
            {
                return false;
            }
        }

        /// <summary>
        /// An empty or whitespace number is accepted, so both phone fields are optional. Otherwise
        /// the number must start with one of the table's dial codes, exactly as written there. For
        /// example, "+4930123" matches "+49" and passes, "+15551234" matches "+1" and passes, and
        /// "004930123" matches nothing and fails.
        /// </summary>
        bool isValidPhoneNumber(string phoneNumber)
        {
            try
            {
                if(string.IsNullOrWhiteSpace(phoneNumber))
                {
                    return true;
                }

                // Codes are checked in table order, and the first prefix that matches returns
                // true. Codes written with a space, such as "+1 684", only match numbers written
                // with that same space.
                var phoneCodes = getCountryPhoneCodes();
                foreach (var code in phoneCodes)
                {
                    if (phoneNumber.StartsWith(code))
                    {
                        return true;
                    }
                }

                return false;
            }
            catch
            {
                return false;
            }
        }

        /// <summary>
        /// Runs the whole save on a background scheduler, and only the keyboard hide and the final
        /// button update are sent to the UI thread. The command's observable yields the Task once
        /// the lambda first awaits, not when the save finishes.
        /// </summary>
        public IObservable<Task> SaveChangesImpl()
        {
            return Observable.Start(async () =>
            {
                //Hide keyboard
                Device.BeginInvokeOnMainThread(()=> {
                    DependencyService.Get<IKeyboardHelper>().HideKeyboard();
                });

                UserManagement manager = new UserManagement();
                // The country and salutation are written into IoTuser before validation, so they
                // stay in it even if a check below rejects the save. A null SelectedCountry clears
                // the country, and the mandatory check then fails.
                IoTuser.Profile.Country = SelectedCountry;

                // When neither flag is set, which happens when the stored salutation was null and
                // the user never chose one, this stores "Mr".
                if(SalutationFemale)
                {
                    IoTuser.Salutation = "Ms";
                }
                else
                {
                    IoTuser.Salutation = "Mr";
                }

                // Checks stop at the first failure and show one alert, so a user with several
                // problems sees them one at a time. Each early return leaves SaveButtonEnabled
                // unchanged, so the user can retry.
                if (!mandatoryFieldsFilledOut())
                {
                    await UserDialogs.Instance.AlertAsync(AppResources.FillOutMandatory, null, AppResources.OK);
                    return;
                }
                if (!isValidEmail(IoTuser.Email))
                {
                    await UserDialogs.Instance.AlertAsync(AppResources.InvalidEmail, null, AppResources.OK);
                    return;
                }
                if (!isValidPhoneNumber(IoTuser.Profile.Phone))
                {
                    await UserDialogs.Instance.AlertAsync(AppResources.InvalidPhoneNumber, null, AppResources.OK);
                    return;
                }
                if (!isValidPhoneNumber(IoTuser.Profile.Mobile))
                {
                    await UserDialogs.Instance.AlertAsync(AppResources.InvalidMobilePhone, null, AppResources.OK);
                    return;
                }

                // Reached only after all four checks pass; changeMyProfile returns a bool that
                // chooses the success or failure alert.
                ChangeUserProfile newUserProfile = new ChangeUserProfile(IoTuser);
                var answer = await manager.changeMyProfile(newUserProfile);
                if (answer)
                {
                    await UserDialogs.Instance.AlertAsync(AppResources.SavedChanges);
                }
                else
                {
                    await UserDialogs.Instance.AlertAsync(AppResources.CouldntSaveChanges);
                }

                // Runs after either alert, so a failed server save also disables the button until
                // the next edit.
                Device.BeginInvokeOnMainThread(() =>
                {
                    SaveButtonEnabled = false;
                });
            });
        }

        /// <summary>
        /// Each row is {country name, dial code, two-letter code}, and the two helpers below read
        /// columns 1 and 2. A new array is built on every call, and several dial codes appear in
        /// more than one row.
        /// </summary>
        string[][] getCountries()
        {
            return new string[][] {
                new string[] {"Afghanistan", "+93", "AF"},
                new string[] {"Albania", "+355", "AL"},
                new string[] {"Algeria", "+213", "DZ"},
                new string[] {"AmericanSamoa", "+1 684", "AS"},
                new string[] {"Andorra", "+376", "AD"},
                new string[] {"Angola", "+244", "AO"},
                new string[] {"Anguilla", "+1 264", "AI"},
                new string[] {"Antigua and Barbuda", "+1268", "AG"},
                new string[] {"Argentina", "+54", "AR"},
                new string[] {"Armenia", "+374", "AM"},
                new string[] {"Aruba", "+297", "AW"},
                new string[] {"Australia", "+61", "AU"},
                new string[] {"Austria", "+43", "AT"},
                new string[] {"Azerbaijan", "+994", "AZ"},
                new string[] {"Bahamas", "+1 242", "BS"},
                new string[] {"Bahrain", "+973", "BH"},
                new string[] {"Bangladesh", "+880", "BD"},
                new string[] {"Barbados", "+1 246", "BB"},
                new string[] {"Belarus", "+375", "BY"},
                new string[] {"Belgium", "+32", "BE"},
                new string[] {"Belize", "+501", "BZ"},
                new string[] {"Benin", "+229", "BJ"},
                new string[] {"Bermuda", "+1 441", "BM"},
                new string[] {"Bhutan", "+975", "BT"},
                new string[] {"Bosnia and Herzegovina", "+387", "BA"},
                new string[] {"Botswana", "+267", "BW"},
                new string[] {"Brazil", "+55", "BR"},
                new string[] {"British Indian Ocean Territory", "+246", "IO"},
                new string[] {"Bulgaria", "+359", "BG"},
                new string[] {"Burkina Faso", "+226", "BF"},
                new string[] {"Burundi", "+257", "BI"},
                new string[] {"Cambodia", "+855", "KH"},
                new string[] {"Cameroon", "+237", "CM"},
                new string[] {"Canada", "+1", "CA"},
                new string[] {"Cape Verde", "+238", "CV"},
                new string[] {"Cayman Islands", "+ 345", "KY"},
                new string[] {"Central African Republic", "+236", "CF"},
                new string[] {"Chad", "+235", "TD"},
                new string[] {"Chile", "+56", "CL"},
                new string[] {"China", "+86", "CN"},
                new string[] {"Christmas Island", "+61", "CX"},
                new string[] {"Colombia", "+57", "CO"},
                new string[] {"Comoros", "+269", "KM"},
                new string[] {"Congo", "+242", "CG"},
                new string[] {"Cook Islands", "+682", "CK"},
                new string[] {"Costa Rica", "+506", "CR"},
                new string[] {"Croatia", "+385", "HR"},
                new string[] {"Cuba", "+53", "CU"},
                new string[] {"Cyprus", "+537", "CY"},
                new string[] {"Czech Republic", "+420", "CZ"},
                new string[] {"Denmark", "+45", "DK"},
                new string[] {"Djibouti", "+253", "DJ"},
                new string[] {"Dominica", "+1 767", "DM"},
                new string[] {"Dominican Republic", "+1 849", "DO"},
                new string[] {"Ecuador", "+593", "EC"},
                new string[] {"Egypt", "+20", "EG"},
                new string[] {"El Salvador", "+503", "SV"},
                new string[] {"Equatorial Guinea", "+240", "GQ"},
                new string[] {"Eritrea", "+291", "ER"},
                new string[] {"Estonia", "+372", "EE"},
                new string[] {"Ethiopia", "+251", "ET"},
                new string[] {"Faroe Islands", "+298", "FO"},
                new string[] {"Fiji", "+679", "FJ"},
                new string[] {"Finland", "+358", "FI"},
                new string[] {"France", "+33", "FR"},
                new string[] {"French Guiana", "+594", "GF"},
                new string[] {"French Polynesia", "+689", "PF"},
                new string[] {"Gabon", "+241", "GA"},
                new string[] {"Gambia", "+220", "GM"},
                new string[] {"Georgia", "+995", "GE"},
                new string[] {"Germany", "+49", "DE"},
                new string[] {"Ghana", "+233", "GH"},
                new string[] {"Gibraltar", "+350", "GI"},
                new string[] {"Greece", "+30", "GR"},
                new string[] {"Greenland", "+299", "GL"},
                new string[] {"Grenada", "+1 473", "GD"},
                new string[] {"Guadeloupe", "+590", "GP"},
                new string[] {"Guam", "+1 671", "GU"},
                new string[] {"Guatemala", "+502", "GT"},
                new string[] {"Guinea", "+224", "GN"},
                new string[] {"Guinea-Bissau", "+245", "GW"},
                new string[] {"Guyana", "+595", "GY"},
                new string[] {"Haiti", "+509", "HT"},
                new string[] {"Honduras", "+504", "HN"},
                new string[] {"Hungary", "+36", "HU"},
                new string[] {"Iceland", "+354", "IS"},
                new string[] {"India", "+91", "IN"},
                new string[] {"Indonesia", "+62", "ID"},
                new string[] {"Iraq", "+964", "IQ"},
                new string[] {"Ireland", "+353", "IE"},
                new string[] {"Israel", "+972", "IL"},
                new string[] {"Italy", "+39", "IT"},
                new string[] {"Jamaica", "+1 876", "JM"},
                new string[] {"Japan", "+81", "JP"},
                new string[] {"Jordan", "+962", "JO"},
                new string[] {"Kazakhstan", "+7 7", "KZ"},
                new string[] {"Kenya", "+254", "KE"},
                new string[] {"Kiribati", "+686", "KI"},
                new string[] {"Kuwait", "+965", "KW"},
                new string[] {"Kyrgyzstan", "+996", "KG"},
                new string[] {"Latvia", "+371", "LV"},
                new string[] {"Lebanon", "+961", "LB"},
                new string[] {"Lesotho", "+266", "LS"},
                new string[] {"Liberia", "+231", "LR"},
                new string[] {"Liechtenstein", "+423", "LI"},
                new string[] {"Lithuania", "+370", "LT"},
                new string[] {"Luxembourg", "+352", "LU"},
                new string[] {"Madagascar", "+261", "MG"},
                new string[] {"Malawi", "+265", "MW"},
                new string[] {"Malaysia", "+60", "MY"},
                new string[] {"Maldives", "+960", "MV"},
                new string[] {"Mali", "+223", "ML"},
                new string[] {"Malta", "+356", "MT"},
                new string[] {"Marshall Islands", "+692", "MH"},
                new string[] {"Martinique", "+596", "MQ"},
                new string[] {"Mauritania", "+222", "MR"},
                new string[] {"Mauritius", "+230", "MU"},
                new string[] {"Mayotte", "+262", "YT"},
                new string[] {"Mexico", "+52", "MX"},
                new string[] {"Monaco", "+377", "MC"},
                new string[] {"Mongolia", "+976", "MN"},
                new string[] {"Montenegro", "+382", "ME"},
                new string[] {"Montserrat", "+1664", "MS"},
                new string[] {"Morocco", "+212", "MA"},
                new string[] {"Myanmar", "+95", "MM"},
                new string[] {"Namibia", "+264", "NA"},
                new string[] {"Nauru", "+674", "NR"},
                new string[] {"Nepal", "+977", "NP"},
                new string[] {"Netherlands", "+31", "NL"},
                new string[] {"Netherlands Antilles", "+599", "AN"},
                new string[] {"New Caledonia", "+687", "NC"},
                new string[] {"New Zealand", "+64", "NZ"},
                new string[] {"Nicaragua", "+505", "NI"},
                new string[] {"Niger", "+227", "NE"},
                new string[] {"Nigeria", "+234", "NG"},
                new string[] {"Niue", "+683", "NU"},
                new string[] {"Northern Mariana Islands", "+1670", "MP"},
                new string[] {"Norway", "+47", "NO"},
                new string[] {"Oman", "+968", "OM"},
                new string[] {"Pakistan", "+92", "PK"},
                new string[] {"Palau", "+680", "PW"},
                new string[] {"Panama", "+507", "PA"},
                new string[] {"Papua New Guinea", "+675", "PG"},
                new string[] {"Paraguay", "+595", "PY"},
                new string[] {"Peru", "+51", "PE"},
                new string[] {"Philippines", "+63", "PH"},
                new string[] {"Poland", "+48", "PL"},
                new string[] {"Portugal", "+351", "PT"},
                new string[] {"Puerto Rico", "+1939", "PR"},
                new string[] {"Qatar", "+974", "QA"},
                new string[] {"Romania", "+40", "RO"},
                new string[] {"Rwanda", "+250", "RW"},
                new string[] {"Samoa", "+685", "WS"},
                new string[] {"San Marino", "+378", "SM"},
                new string[] {"Saudi Arabia", "+966", "SA"},
                new string[] {"Senegal", "+221", "SN"},
                new string[] {"Serbia", "+381", "RS"},
                new string[] {"Seychelles", "+248", "SC"},
                new string[] {"Sierra Leone", "+232", "SL"},
                new string[] {"Singapore", "+65", "SG"},
                new string[] {"Slovakia", "+421", "SK"},
                new string[] {"Slovenia", "+386", "SI"},
                new string[] {"Solomon Islands", "+677", "SB"},
                new string[] {"South Africa", "+27", "ZA"},
                new string[] {"South Georgia and the South Sandwich Islands", "+500", "GS"},
                new string[] {"Spain", "+34", "ES"},
                new string[] {"Sri Lanka", "+94", "LK"},
                new string[] {"Sudan", "+249", "SD"},
                new string[] {"Suriname", "+597", "SR"},
                new string[] {"Swaziland", "+268", "SZ"},
                new string[] {"Sweden", "+46", "SE"},
                new string[] {"Switzerland", "+41", "CH"},
                new string[] {"Tajikistan", "+992", "TJ"},
                new string[] {"Thailand", "+66", "TH"},
                new string[] {"Togo", "+228", "TG"},
                new string[] {"Tokelau", "+690", "TK"},
                new string[] {"Tonga", "+676", "TO"},
                new string[] {"Trinidad and Tobago", "+1 868", "TT"},
                new string[] {"Tunisia", "+216", "TN"},
                new string[] {"Turkey", "+90", "TR"},
                new string[] {"Turkmenistan", "+993", "TM"},
                new string[] {"Turks and Caicos Islands", "+1 649", "TC"},
                new string[] {"Tuvalu", "+688", "TV"},
                new string[] {"Uganda", "+256", "UG"},
                new string[] {"Ukraine", "+380", "UA"},
                new string[] {"United Arab Emirates", "+971", "AE"},
                new string[] {"United Kingdom", "+44", "GB"},
                new string[] {"United States", "+1", "US"},
                new string[] {"Uruguay", "+598", "UY"},
                new string[] {"Uzbekistan", "+998", "UZ"},
                new string[] {"Vanuatu", "+678", "VU"},
                new string[] {"Wallis and Futuna", "+681", "WF"},
                new string[] {"Yemen", "+967", "YE"},
                new string[] {"Zambia", "+260", "ZM"},
                new string[] {"Zimbabwe", "+263", "ZW"},
                new string[] {"Åland Islands", "+358", "AX"},
                new string[] {"Antarctica", "+672", "AQ"},
                new string[] {"Bolivia, Plurinational State of", "+591", "BO"},
                new string[] {"Brunei Darussalam", "+673", "BN"},
                new string[] {"Cocos (Keeling) Islands", "+61", "CC"},
                new string[] {"Congo, The Democratic Republic of the", "+243", "CD"},
                new string[] {"Cote d'Ivoire", "+225", "CI"},
                new string[] {"Falkland Islands (Malvinas)", "+500", "FK"},
                new string[] {"Guernsey", "+44", "GG"},
                new string[] {"Holy See (Vatican City State)", "+379", "VA"},
                new string[] {"Hong Kong", "+852", "HK"},
                new string[] {"Iran, Islamic Republic of", "+98", "IR"},
                new string[] {"Isle of Man", "+44", "IM"},
                new string[] {"Jersey", "+44", "JE"},
                new string[] {"Korea, Democratic People's Republic of", "+850", "KP"},
                new string[] {"Korea, Republic of", "+82", "KR"},
                new string[] {"Lao People's Democratic Republic", "+856", "LA"},
                new string[] {"Libyan Arab Jamahiriya", "+218", "LY"},
                new string[] {"Macao", "+853", "MO"},
                new string[] {"Macedonia, The Former Yugoslav Republic of", "+389", "MK"},
                new string[] {"Micronesia, Federated States of", "+691", "FM"},
                new string[] {"Moldova, Republic of", "+373", "MD"},
                new string[] {"Mozambique", "+258", "MZ"},
                new string[] {"Palestinian Territory, Occupied", "+970", "PS"},
                new string[] {"Pitcairn", "+872", "PN"},
                new string[] {"Réunion", "+262", "RE"},
                new string[] {"Russia", "+7", "RU"},
                new string[] {"Saint Barthélemy", "+590", "BL"},
                new string[] {"Saint Helena, Ascension and Tristan Da Cunha", "+290", "SH"},
                new string[] {"Saint Kitts and Nevis", "+1 869", "KN"},
                new string[] {"Saint Lucia", "+1 758", "LC"},
                new string[] {"Saint Martin", "+590", "MF"},
                new string[] {"Saint Pierre and Miquelon", "+508", "PM"},
                new string[] {"Saint Vincent and the Grenadines", "+1 784", "VC"},
                new string[] {"Sao Tome and Principe", "+239", "ST"},
                new string[] {"Somalia", "+252", "SO"},
                new string[] {"Svalbard and Jan Mayen", "+47", "SJ"},
                new string[] {"Syrian Arab Republic", "+963", "SY"},
                new string[] {"Taiwan, Province of China", "+886", "TW"},
                new string[] {"Tanzania, United Republic of", "+255", "TZ"},
                new string[] {"Timor-Leste", "+670", "TL"},
                new string[] {"Venezuela, Bolivarian Republic of", "+58", "VE"},
                new string[] {"Viet Nam", "+84", "VN"},
                new string[] {"Virgin Islands, British", "+1 284", "VG"},
                new string[] {"Virgin Islands, U.S.", "+1 340", "VI"}
            };
        }

        /// <summary>
        /// Keeps table order and any repeats; the caller applies Distinct and the sort.
        /// </summary>
        string[] getTwoLetterCountryCodes()
        {
            return getCountries().Select(x => x[2]).ToArray();
        }

        /// <summary>
        /// Returns dial codes in table order, repeats included, for the prefix test in
        /// isValidPhoneNumber.
        /// </summary>
        string[] getCountryPhoneCodes()
        {
            return getCountries().Select(x => x[1]).ToArray();
        }
    }
}
