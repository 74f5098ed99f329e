/*
 * Lets the user switch the app language between German and English and applies the choice. The
 * constructor and each activation preselect the item matching
 * GlobalSettings.Instance.CurrentLanguage while init is true, so that preselection passes through
 * the SelectedLanguageItem setter without side effects. Once init is false, every later assignment
 * stores the new culture id and runs setLanguage, which broadcasts the change, saves it and
 * rebuilds the main page's menu.
 */
using System;
using System.Collections.ObjectModel;
using System.Linq;
using Acr.UserDialogs;
using Rg.Plugins.Popup.Services;
using ReactiveUI;
using Xamarin.Forms;
using QuabeTro.LanguageResources;
using System.Reactive.Concurrency;
using System.Reactive.Disposables;
using QuabeTro.Messages;
using QuabeTro.Models;
using QuabeTro.Pages;
using QuabeTro.Services;

namespace QuabeTro.ViewModels
{
    public class LanguageChangeViewModel : BaseViewModel
    {
        /// <summary>
        /// While true, the setter skips setLanguage; it stays true from construction until the
        /// main-thread preselection in WhenActivated has run.
        /// </summary>
        public bool init;
        private ListItemWithIcon _selectedLanguage;
        public ObservableCollection<ListItemWithIcon> LanguagesToCulture { get; set; }
        public ListItemWithIcon SelectedLanguageItem
        {
            get { return _selectedLanguage; }
            // The setter reads value.Id, so assigning null throws a NullReferenceException.
            set
            {
                _selectedLanguage = value;
                GlobalSettings.Instance.CurrentLanguage = _selectedLanguage.Id;
                if (!init)
                {
                    setLanguage();
                }
                
            }
        }

        public LanguageChangeViewModel(IScheduler mainThreadScheduler = null, IScheduler taskPoolScheduler = null, IScreen hostScreen = null): base(AppResources.ChooseLanguage, mainThreadScheduler, taskPoolScheduler, hostScreen)
        {

            Title = AppResources.ChooseLanguage;

            LanguagesToCulture = new ObservableCollection<ListItemWithIcon>
                {
                    new ListItemWithIcon { Id = "de-DE", Title = AppResources.German },
                    new ListItemWithIcon { Id = "en-US", Title = AppResources.English },
                };

             init = true;
            // First throws InvalidOperationException if the stored language is neither de-DE nor
            // en-US; the field is written directly so the setter does not run.
            _selectedLanguage = LanguagesToCulture.Where(item => item.Id == GlobalSettings.Instance.CurrentLanguage).First();
            this.WhenActivated((CompositeDisposable compDisp) =>
            {
                init = true;
                Device.BeginInvokeOnMainThread(() =>
                {
                    SelectedLanguageItem = LanguagesToCulture.Where(item => item.Id == GlobalSettings.Instance.CurrentLanguage).First();
                    init = false;
                });

            });
        }


        /// <summary>
        /// Because this is async void, the setter returns before saving, menu rebuilding and the
        /// toast finish; Application.Current.MainPage must be a MainPage or the cast throws.
        /// </summary>
        private async void setLanguage()
        {
            MessagingCenter.Send<object, CultureChangedMessage>(this, "CultureChangedMessage", new CultureChangedMessage(GlobalSettings.Instance.CurrentLanguage));
            Title = QuabeTro.LanguageResources.AppResources.ChooseLanguage;

            await PersistenceManager.setUserChangedLanguageInfo(GlobalSettings.Instance.CurrentLanguage);

            var t = ((MainPage)Xamarin.Forms.Application.Current.MainPage).ViewModel;
            t.setupMainMenuItems();
            await t.checkIfLoggedIn();

            UserDialogs.Instance.Toast(AppResources.LanguageChanged);
        }
    }
}
