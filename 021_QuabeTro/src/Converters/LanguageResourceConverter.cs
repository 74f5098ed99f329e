/*
 * Looks up the bound value's text as a key in the AppResources strings for the app's current
 * language and returns the translation, or the key itself when no entry exists. A new
 * ResourceManager is created on every conversion, and the reverse direction is not supported.
 */
using NLog;
using System;
using System.Globalization;
using System.Resources;
using System.Text;
using Xamarin.Forms;
using QuabeTro.LanguageResources;

namespace QuabeTro.Converters
{
    public class LanguageResourceConverter : IValueConverter
    {
        private static Logger logger = LogManager.GetCurrentClassLogger();
        private ResourceManager ResourceManager { get; set; }

        public LanguageResourceConverter()
        {
            
        }

        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            ResourceManager = new ResourceManager(typeof(AppResources));
            var language = value.ToString();
            var result = ResourceManager.GetString(language, new CultureInfo(GlobalSettings.Instance.CurrentLanguage));
            return result ?? language;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
}
