/*
 * Formats a bound DateTime as text using the "g" pattern (short date plus short time) of the app's
 * current language, ignoring the culture the binding passes in; both directions apply the same
 * formatting.
 */
using System;
using System.Globalization;
using Xamarin.Forms;
using QuabeTro.Helper;

namespace QuabeTro.Converters
{
    public class DateConverter : IValueConverter
    {

        public DateConverter()
        {
        }

        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            CultureInfo cultureInfo = new CultureInfo(GlobalSettings.Instance.CurrentLanguage);
            // The value must be a boxed DateTime; any other type makes the cast throw.
            return ((DateTime)value).ToString("g", cultureInfo);
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            CultureInfo cultureInfo = new CultureInfo(GlobalSettings.Instance.CurrentLanguage);
            return ((DateTime)value).ToString("g", cultureInfo);
        }
    }
}
