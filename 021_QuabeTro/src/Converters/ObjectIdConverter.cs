/*
 * Translates an integer object id through AppResources. The id is written as "0x" plus uppercase
 * hex and used as the resource key for the current language, falling back to that hex text when no
 * entry exists.
 */
using NLog;
using System;
using System.Globalization;
using System.Text;
using System.Resources;
using QuabeTro.LanguageResources;
using Xamarin.Forms;

namespace QuabeTro.Converters
{
    class ObjectIdConverter : IValueConverter
    {
        private static Logger logger = LogManager.GetCurrentClassLogger();
        private ResourceManager ResourceManager { get; set; }

        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            ResourceManager = new ResourceManager(typeof(AppResources));
            // The value must be a boxed int. For example, 255 gives the key "0xFF", with no zero
            // padding.
            var objectId = string.Format("0x{0:X}", (int)value);
            var result = ResourceManager.GetString(objectId, new CultureInfo(GlobalSettings.Instance.CurrentLanguage));
            return result ?? objectId;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
}
