/*
 * Renders an integer reading as text according to a unit taken from the Text of a Label passed as
 * the converter parameter. Seconds and hours become a days/hours/minutes/seconds string, counts
 * stay bare numbers, and other units are appended after the number. Without a Label or text, the
 * plain number is returned.
 */
using System;
using System.Globalization;
using System.Text;
using Xamarin.Forms;
using QuabeTro.Helper;

namespace QuabeTro.Converters
{
    public class HumanReadableConverter : IValueConverter
    {
        public enum unreadable
        {
            sec,
            h,
            count
        }

        public HumanReadableConverter()
        {

        }

        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            CultureInfo cultureInfo = new CultureInfo(GlobalSettings.Instance.CurrentLanguage);
            int val = int.Parse(value.ToString());
            var result = val.ToString();
            var unit = (parameter as Label)?.Text;

            if (unit != null)
            {
                // The unit text is matched against the member names ignoring case, so "Sec"
                // selects the seconds branch.
                switch (unit.ToEnum<unreadable>())
                {
                    case unreadable.sec:
                        result = secondsToHumanReadable(val);
                        break;
                    // Values with unit h are hours and are converted to seconds first.
                    case unreadable.h:
                        // Example: 30 h is 108000 s, which prints as "01d 06h ".
                        result = secondsToHumanReadable(val * 3600);
                        break;
                    case unreadable.count:
                        result = val.ToString();
                        break;
                    // Reached for a parsed value outside the three members; the number is followed
                    // by a space and the unit text.
                    default:
                        result = val.ToString() + " " + unit;;
                        break;
                }
            }

            return result;
        }

        /// <summary>
        /// Builds the text from nonzero parts only, each padded to two digits. 3725 s gives "01h ",
        /// a line break, then "02m 05s"; zero seconds gives an empty string.
        /// </summary>
        private string secondsToHumanReadable(int seconds)
        {
            StringBuilder sb = new StringBuilder();
            TimeSpan interval = TimeSpan.FromSeconds(seconds);

            if (interval.Days != 0)
            {
                sb.AppendFormat("{0:D2}d ", interval.Days);
            }
            if (interval.Hours != 0)
            {
                sb.AppendFormat("{0:D2}h ", interval.Hours);
            }
            // The line break is added only when a day or hour part is followed by a minute or
            // second part, splitting large and small units onto two lines.
            if (interval.Hours > 0 || interval.Days > 0)
            {
                if (interval.Minutes > 0 || interval.Seconds > 0)
                {
                    sb.AppendLine();
                }
            }   
            if (interval.Minutes != 0)
            {
                
                sb.AppendFormat("{0:D2}m ", interval.Minutes);
            }
            if (interval.Seconds != 0)
            {
                sb.AppendFormat("{0:D2}s", interval.Seconds);
            }    
            return sb.ToString();
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            CultureInfo cultureInfo = new CultureInfo(GlobalSettings.Instance.CurrentLanguage);
            return ((DateTime)value).ToString("g", cultureInfo);
        }
    }
}
