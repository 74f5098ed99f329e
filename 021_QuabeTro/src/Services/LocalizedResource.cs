/*
 * Looks up localized strings by key through an indexer, using a ResourceManager built over a
 * resource type and a culture. Each instance subscribes to "CultureChangedMessage" through
 * MessagingCenter. When that message arrives, it switches its culture, sets AppResources.Culture,
 * and raises PropertyChanged, so bindings through the indexer pick up the new language.
 */
using System;
using System.Globalization;
using System.Resources;
using System.ComponentModel;

using Xamarin.Forms;

using QuabeTro.LanguageResources;
using QuabeTro.Messages;

namespace QuabeTro.Services
{
    public class LocalizedResource : INotifyPropertyChanged
    {
        readonly ResourceManager ResourceManager;
        CultureInfo CurrentCultureInfo;

        public string this[string key]
        {
            // GetString returns null when the key is not in the resources for that culture or its
            // fallbacks.
            get { return ResourceManager.GetString(key, CurrentCultureInfo); }
        }

        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Resource for app resource file
        /// </summary>
        public LocalizedResource()
        {
            // The starting culture comes from GlobalSettings, and an unknown culture name makes
            // the CultureInfo constructor throw.
            CurrentCultureInfo = new CultureInfo(GlobalSettings.Instance.CurrentLanguage);
            ResourceManager = new ResourceManager(typeof(AppResources));            
            MessagingCenter.Subscribe<object, CultureChangedMessage>(this, "CultureChangedMessage", OnCultureChanged);
            
        }
        /// <summary>
        /// Resource for other resoutce files
        /// </summary>
        /// <param name="resource">Resource type</param>
        /// <param name="language">Language (optional)</param>
        public LocalizedResource(Type resource, string language = null) : 
            this(resource, new CultureInfo(language ?? GlobalSettings.Instance.CurrentLanguage)) { }

        /// <summary>
        /// Takes an explicit culture, which stays in use until the next culture-changed message.
        /// </summary>
        public LocalizedResource(Type resource, CultureInfo cultureInfo)
        {
            CurrentCultureInfo = cultureInfo;
            ResourceManager = new ResourceManager(resource);
            MessagingCenter.Subscribe<object, CultureChangedMessage>(this, "CultureChangedMessage", OnCultureChanged);
        }

        public void OnCultureChanged(object s, CultureChangedMessage ccm)
        {
            CurrentCultureInfo = ccm.NewCultureInfo;
            // Instances over other resource types also set AppResources.Culture, so the main
            // resource culture follows every message.
            AppResources.Culture = CurrentCultureInfo;
            // "Item" is the indexer's property name, so bindings such as [key] re-read their
            // strings.
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("Item"));
        }
    }
   
}
