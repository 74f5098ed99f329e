/*
 * Builds the profile menu for a signed-in user and routes taps on its entries. On each activation
 * getSettingsListAsync rebuilds ProfileData from the current theme and token state.
 * ListItemSelectedCommand passes the tapped item to profileDataItem_SelectedAsync, which matches
 * the item's localized title and navigates through the host screen's router to a view model
 * resolved from Splat's locator. Choosing logout asks for confirmation, signs out through
 * IIdentityService, removes the last menu entry, resets navigation to a new HomeViewModel and
 * broadcasts a LogoutMessage.
 */
using Acr.UserDialogs;
using Plugin.FilePicker;
using Plugin.FilePicker.Abstractions;
using Plugin.Media;
using System;
using Xamarin.Forms;
using System.Reactive;
using ReactiveUI.SourceGenerators;
using ReactiveUI;
using Splat;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using System.Reactive.Subjects;
using System.Threading.Tasks;
using QuabeTro.Models;
using Xamarin.Forms.PlatformConfiguration;
using System.Collections.ObjectModel;
using QuabeTro.Services;
using QuabeTro.Messages;
using QuabeTro.LanguageResources;
using System.Reactive.Concurrency;

namespace QuabeTro.ViewModels
{
    public partial class ProfileViewModel : BaseViewModel
    {
        /// <summary>
        /// Replaced as a whole on every activation, so bound views get a new collection rather than
        /// item changes, except on logout, where one item is removed in place.
        /// </summary>
        [Reactive]
        public partial ObservableCollection<ListItemWithIcon> ProfileData { get; set; }

        public ReactiveCommand<ListItemWithIcon, Unit> ListItemSelectedCommand { get; set; }

        public ProfileViewModel(
            IScheduler mainThreadScheduler = null,
            IScheduler taskPoolScheduler = null,
            IScreen hostScreen = null)
            : base(AppResources.ProfileData, mainThreadScheduler, taskPoolScheduler, hostScreen)
        {
            // Each execution awaits the selection handler; ConfigureAwait(false) lets its
            // continuation finish on any thread.
            ListItemSelectedCommand = ReactiveCommand.CreateFromTask<ListItemWithIcon>(
            async (listItem) => await profileDataItem_SelectedAsync(listItem).ConfigureAwait(false));

            // Runs each time the view activates, so the menu reflects the token state and theme at
            // that moment rather than at construction.
            this.WhenActivated(async (CompositeDisposable disposables) =>
            {
                ProfileData = await getSettingsListAsync();
                Title = AppResources.ProfileData;
            });
        }


        /// <summary>
        /// Picks the action by comparing the item's title with localized resource strings, so
        /// titles must match exactly in the current language; a null item or an unmatched title
        /// does nothing.
        /// </summary>
        private async Task profileDataItem_SelectedAsync(ListItemWithIcon sender)
        {
            if (sender != null)
            {
                if (sender.Title.Equals(AppResources.PersonalData))
                {
                    var userDialogs = UserDialogs.Instance;
                    // The loading indicator stays up until navigation completes and is dismissed
                    // when the using block disposes it.
                    using (var progress = userDialogs.Loading())
                    {
                        await HostScreen.Router.Navigate.Execute(Locator.Current.GetService<PersonalDataViewModel>()).ObserveOn(this.MainThreadScheduler);
                    }
                }
                else if (sender.Title.Equals(AppResources.Language))
                {
                    await HostScreen.Router.Navigate.Execute(Locator.Current.GetService<LanguageChangeViewModel>()).ObserveOn(this.MainThreadScheduler);
                }
                else if (sender.Title.Equals(AppResources.SystemOfUnits))
                {
                    await HostScreen.Router.Navigate.Execute(Locator.Current.GetService<ChangeMetricsViewModel>()).ObserveOn(this.MainThreadScheduler);
                }
                else if (sender.Title.Equals(AppResources.Organisation))
                {
                    await HostScreen.Router.Navigate.Execute(Locator.Current.GetService<OrganisationViewModel>()).ObserveOn(this.MainThreadScheduler);
                }
                else if(sender.Title.Equals(AppResources.Notifications))
                {
                    await HostScreen.Router.Navigate.Execute(Locator.Current.GetService<NotificationSettingsViewModel>()).ObserveOn(this.MainThreadScheduler);
                }
                else if (sender.Title.Equals(AppResources.Logout))
                {
                    var result = await UserDialogs.Instance.ConfirmAsync(AppResources.WantToLogout, okText: AppResources.OK, cancelText: AppResources.Cancel);
                    // If the user cancels, nothing further happens.
                    if (result)
                    {
                        await Locator.Current.GetService<IIdentityService>().signOutAsync();
                        
                        UserDialogs.Instance.Toast(AppResources.SuccessfullySignedOut);
                        // The logout entry is the last item the list builder adds, so removing the
                        // final element drops it; the change is marshalled to the UI thread
                        // because the collection is bound to the view.
                        Device.BeginInvokeOnMainThread(() =>
                        {
                            ProfileData.RemoveAt(ProfileData.Count - 1);
                        });
                        var homeViewModel = new HomeViewModel();
                        // Clears the navigation stack so the user cannot go back to signed-in
                        // pages; the execution is subscribed to rather than awaited.
                        HostScreen.Router.NavigateAndReset.Execute(homeViewModel).ObserveOn(this.MainThreadScheduler).Subscribe();

                        MessagingCenter.Send(new LogoutMessage(), "LogoutMessage");
                    }
                }
            }
        }

        private async Task<ObservableCollection<ListItemWithIcon>> getSettingsListAsync()
        {
            var appTheme = GlobalSettings.Instance.CurrentTheme;
            // Icon files are a base name plus this suffix: with the dark theme "person" becomes
            // person_white.png, otherwise person_blue.png.
            var darkModeIdentifier = "_blue";
            if (appTheme == OSAppTheme.Dark)
            {
                darkModeIdentifier = "_white";
            }

            var settingsList = new ObservableCollection<ListItemWithIcon>();

            // Without a valid token the returned list stays empty.
            if (await Locator.Current.GetService<IIdentityService>().isValidToken())
            {
                // Inserting at 0 and then 1 into an empty list gives the same order as Add, so the
                // final order is personal data, organisation, notifications, logout.
                settingsList.Insert(0, new ListItemWithIcon() { Title = AppResources.PersonalData, ImageItem = ImageSource.FromFile("person" + darkModeIdentifier + ".png"), Icon = ImageSource.FromFile("arrow_right.png") });
                settingsList.Insert(1, new ListItemWithIcon() { Title = AppResources.Organisation, ImageItem = ImageSource.FromFile("organisation" + darkModeIdentifier + ".png"), Icon = ImageSource.FromFile("arrow_right.png") });
                settingsList.Add(new ListItemWithIcon() { Title = AppResources.Notifications, ImageItem = ImageSource.FromFile("notification" + darkModeIdentifier + ".png"), Icon = ImageSource.FromFile("arrow_right.png") });
                settingsList.Add(new ListItemWithIcon() { Title = AppResources.Logout, ImageItem = ImageSource.FromFile("logout" + darkModeIdentifier + ".png"), Icon = ImageSource.FromFile("arrow_right.png") });
            }            

            return settingsList;
        }
    }
}
