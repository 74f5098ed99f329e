/*
 * Resolves a Guid to display text. It tries the App.Translations table for the current language
 * first, then on Android a colon-separated form of the Guid's last group, and otherwise the plain
 * Guid text. A value that doesn't parse as a Guid gives an empty string.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using Xamarin.Forms;

namespace QuabeTro.Converters
{
    public class GuidToStringConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            Guid guid;
            if (!Guid.TryParse(value.ToString(), out guid)) return "";

            var str = (string)null;
            var dict = new Dictionary<Guid, string>();
            // The table key is the first two letters of the language, uppercased, so "de-DE"
            // becomes "DE".
            var lang = GlobalSettings.Instance.CurrentLanguage.Substring(0,2).ToUpper();

            if(App.Translations.ContainsKey(lang))
            {
                App.Translations[lang]?.TryGetValue(guid, out str);
            }

            if (str == null && Device.RuntimePlatform == "Android")
            {
                str = guid.ToString().Split('-').Last();
                str = str.ToUpper();
                // Each insert shifts later positions by one, so inserting at 2, 5, 8, 11 and 14
                // turns "AABBCCDDEEFF" into "AA:BB:CC:DD:EE:FF".
                for (int n = 2; n < str.Length; n += 3)
                {
                    str = str.Insert(n, ":");
                }
            }

            return str ?? guid.ToString();
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotImplementedException("GuidConverter is one-way");
        }
    }
}
