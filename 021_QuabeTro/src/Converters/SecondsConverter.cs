/*
 * Turns a count of seconds into the localized "occurred after" text followed by days, hours,
 * minutes and seconds. Each part is always shown and padded to two digits, so 90061 gives "01d 01h
 * 01m 01s".
 */
using System;
using System.Globalization;
using Xamarin.Forms;
using QuabeTro.Helper;

namespace QuabeTro.Converters
{
    class SecondsConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            CultureInfo cultureInfo = new CultureInfo(GlobalSettings.Instance.CurrentLanguage);
            // The value's text must parse as an int; TimeSpan then splits it into whole days and
            // the remaining parts.
            TimeSpan t = TimeSpan.FromSeconds(int.Parse(value.ToString()));
            string answer = string.Format("{0:D2}d {1:D2}h {2:D2}m {3:D2}s",
                            t.Days,
                            t.Hours,
                            t.Minutes,
                            t.Seconds);
            return QuabeTro.LanguageResources.AppResources.OcurredAfter + " " + answer;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            CultureInfo cultureInfo = new CultureInfo(GlobalSettings.Instance.CurrentLanguage);
            return ((DateTime)value).ToString("g", cultureInfo);
        }
    }
}
