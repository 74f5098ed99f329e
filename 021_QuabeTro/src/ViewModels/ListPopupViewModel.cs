/*
 * Backs a popup that lists language names. When one is picked, it stores the matching culture code
 * in GlobalSettings.Instance.CurrentLanguage and broadcasts a CultureChangedMessage. Display names
 * map to codes through LanguagesToCulture, whose keys also fill Languages, and the popup closes
 * through the injected navigation.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Input;
using ReactiveUI.SourceGenerators;
using Rg.Plugins.Popup.Extensions;
using QuabeTro.Messages;
using QuabeTro.Models;
using QuabeTro.Services;
using System.Reactive.Concurrency;
using Xamarin.Forms;
using ReactiveUI;

namespace QuabeTro.ViewModels
{
	public partial class ListPopupViewModel: BaseViewModel
	{
        /// <summary>
        /// Not set in this class; it has to be assigned before CloseCommand runs.
        /// </summary>
        internal INavigation _navigation;

        private Dictionary<string, string> LanguagesToCulture;
        
        private string _selectedLanguage;

        /// <summary>
        /// Each read of this property creates a new Command.
        /// </summary>
        public ICommand CloseCommand { get { return new Command(CloseButton_ClickedAsync); } }


        [Reactive] public partial List<string> Languages { get; set; }

        public string SelectedLanguageItem
        {
            get { return _selectedLanguage; }
            // A name missing from the dictionary leaves value1 null, which is then stored as
            // CurrentLanguage and sent in the message; a null name makes TryGetValue throw
            // ArgumentNullException.
            set
            {
                string value1;
                LanguagesToCulture.TryGetValue(value, out value1);
                GlobalSettings.Instance.CurrentLanguage = value1;
                _selectedLanguage = value;
                SetLanguage();
            }
        }

        public ListPopupViewModel(IScheduler mainThreadScheduler = null, IScheduler taskPoolScheduler = null, IScreen hostScreen = null) : base("ListPopup", mainThreadScheduler, taskPoolScheduler, hostScreen)
        {
            LanguagesToCulture = new Dictionary<string, string>
                {
                    { "Deutsch", "de-DE" },
                    { "English", "en-US" },
                    
                };

            Languages = new List<string>() { };
            // If no code matches the stored language, FirstOrDefault yields a default pair, so the
            // selection starts as null.
            _selectedLanguage = LanguagesToCulture.Where(x => x.Value == GlobalSettings.Instance.CurrentLanguage).FirstOrDefault().Key;
            foreach (var c in LanguagesToCulture.Keys)
            {
                Languages.Add(c);
            }

            
           
        }


        private async void CloseButton_ClickedAsync(object obj)
        {

            await _navigation.PopPopupAsync();

        }

        private void SetLanguage()
        {

            MessagingCenter.Send<object, CultureChangedMessage>(this, "CultureChangedMessage", new CultureChangedMessage(GlobalSettings.Instance.CurrentLanguage));
        }
    }
}
