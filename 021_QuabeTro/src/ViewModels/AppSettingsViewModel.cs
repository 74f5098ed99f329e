/*
 * Backs the settings page. Each activation rebuilds the list of entries with theme-matched icons
 * and resets the title. Selecting an entry runs ListItemSelectedCommand, which matches the entry's
 * localized title and navigates the ReactiveUI router to a view model resolved from Splat. The
 * back button closes an open popup first and otherwise steps back in the router. isValidLogin asks
 * the identity service whether the stored token is still valid.
 */
using Plugin.SecureStorage;
using ReactiveUI;
using ReactiveUI.SourceGenerators;
using Rg.Plugins.Popup.Services;
using Splat;
using System;
using System.Collections.ObjectModel;
using System.Reactive;
using System.Reactive.Concurrency;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using System.Threading.Tasks;
using Xamarin.Forms;
using QuabeTro.Models;
using QuabeTro.Services;

namespace QuabeTro.ViewModels
{
    public class AppSettingsViewModel : BaseViewModel
    {
        /// <summary>
        /// Backing field for InfoCollection. The setter raises a change notification, so bindings
        /// pick up the new collection created on each activation.
        /// </summary>
        ObservableCollection<ListItemWithIcon> apn;
        public ReactiveCommand<ListItemWithIcon, Unit> ListItemSelectedCommand { get; set; }
        public ObservableCollection<ListItemWithIcon> InfoCollection { get => apn; set => this.RaiseAndSetIfChanged(ref apn, value); }

        
        public AppSettingsViewModel(IScheduler mainThreadScheduler = null, IScheduler taskPoolScheduler = null, IScreen hostScreen = null) 
            : base(QuabeTro.LanguageResources.AppResources.Settings, mainThreadScheduler, taskPoolScheduler, hostScreen)
        {
            ListItemSelectedCommand = ReactiveCommand.CreateFromTask<ListItemWithIcon>(async (ListItemWithIcon listItem) =>
            {
                // ConfigureAwait(false) lets the continuation leave the UI thread; the navigation
                // itself is observed on MainThreadScheduler.
                await infoPageItem_SelectedAsync(listItem).ConfigureAwait(false);
            });
            Title = QuabeTro.LanguageResources.AppResources.Settings;

            // Runs on every activation, so the list and title reflect the theme and language
            // current at that moment rather than at construction.
            this.WhenActivated((CompositeDisposable disposables) =>
            {
                InfoCollection = getSettingsList();
                Title = QuabeTro.LanguageResources.AppResources.Settings;
            });

        }

        /// <summary>
        /// Light theme selects the "_white" icon variants, for example "language_white.png". Dark
        /// and unspecified themes use "language.png". The arrow icon is the same for every theme.
        /// </summary>
        public ObservableCollection<ListItemWithIcon> getSettingsList()
        {
            var theme = GlobalSettings.Instance.CurrentTheme;
            string whiteExt = "";
            if (theme == OSAppTheme.Light)
                whiteExt = "_white";

            ObservableCollection<ListItemWithIcon> SettingsPageItems = new ObservableCollection<ListItemWithIcon>()
            {
                new ListItemWithIcon
                {
                    Title = QuabeTro.LanguageResources.AppResources.Language,
                    ImageItem = ImageSource.FromFile($"language{whiteExt}.png"),
                    Icon = ImageSource.FromFile("arrow_right.png")
                },
                new ListItemWithIcon
                {
                    Title = QuabeTro.LanguageResources.AppResources.SystemOfUnits,
                    ImageItem = ImageSource.FromFile($"metrics{whiteExt}.png"),
                    Icon = ImageSource.FromFile("arrow_right.png")
                },
                new ListItemWithIcon
                {
                    Title = QuabeTro.LanguageResources.AppResources.TermsOfUse,
                    ImageItem = ImageSource.FromFile($"termsOfUse{whiteExt}.png"),
                    Icon = ImageSource.FromFile("arrow_right.png")
                },
                new ListItemWithIcon
                {
                    Title = QuabeTro.LanguageResources.AppResources.Licenses,
                    ImageItem = ImageSource.FromFile($"licences{whiteExt}.png"),
                    Icon = ImageSource.FromFile("arrow_right.png")
                }
            };
            return SettingsPageItems;
        }

        /// <summary>
        /// Matching is by exact localized title, so an entry's Title must equal the resource string
        /// in the current culture. A null item or an unmatched title does nothing. Each check is
        /// independent, and each one that matches triggers a navigation.
        /// </summary>
        public async Task infoPageItem_SelectedAsync(ListItemWithIcon sender)
        {
            ListItemWithIcon tapItem = sender;

            if (tapItem != null)
            {
                if (tapItem.Title.Equals(QuabeTro.LanguageResources.AppResources.TermsOfUse))
                    await HostScreen.Router.Navigate.Execute(Locator.Current.GetService<TermsOfUseViewModel>()).ObserveOn(MainThreadScheduler);
                if (tapItem.Title.Equals(QuabeTro.LanguageResources.AppResources.DataProtection))
                    await HostScreen.Router.Navigate.Execute(Locator.Current.GetService<DataProtectionViewModel>()).ObserveOn(MainThreadScheduler);
                if (tapItem.Title.Equals(QuabeTro.LanguageResources.AppResources.Language))
                    await HostScreen.Router.Navigate.Execute(Locator.Current.GetService<LanguageChangeViewModel>()).ObserveOn(MainThreadScheduler);
                if (tapItem.Title.Equals(QuabeTro.LanguageResources.AppResources.SystemOfUnits))
                    await HostScreen.Router.Navigate.Execute(Locator.Current.GetService<ChangeMetricsViewModel>()).ObserveOn(MainThreadScheduler);
                if (tapItem.Title.Equals(QuabeTro.LanguageResources.AppResources.HelpAndManual))
                    await HostScreen.Router.Navigate.Execute(Locator.Current.GetService<ManualViewModel>()).ObserveOn(MainThreadScheduler);
                if (tapItem.Title.Equals(QuabeTro.LanguageResources.AppResources.Licenses))
                    await HostScreen.Router.Navigate.Execute(Locator.Current.GetService<LicensesViewModel>()).ObserveOn(MainThreadScheduler);
            }
        }
        public async Task<bool> isValidLogin()
        {
            // Only the token check sits inside the try; a missing "UserName" key throws from the
            // Properties indexer before it.
            string username = (string)Application.Current.Properties["UserName"];
            string password = CrossSecureStorage.Current.GetValue(username);
            var identityService = Locator.Current.GetService<IIdentityService>();

            try
            {
                // Any exception from the check is logged at debug level and reported as an invalid
                // login.
                return await identityService.isValidToken();
            }
            catch (Exception e)
            {
                LogHost.Log(this).Debug(e, "Exception when logging in");
                return false;
            }
        }

        internal async Task OnBackButtonPressedAsync()
        {
            // An open popup is closed first, so the back press dismisses only the popup and not
            // the page.
            if (PopupNavigation.Instance.PopupStack.Count != 0)
            {
                await PopupNavigation.Instance.PopAsync(true);
                return;
            }

            // Stepping back only with more than one entry keeps the root page on the stack; with a
            // single entry the press does nothing here.
            if (HostScreen.Router.NavigationStack.Count > 1)
                await HostScreen.Router.NavigateBack.Execute().ObserveOn(MainThreadScheduler);
        }

    }

}
