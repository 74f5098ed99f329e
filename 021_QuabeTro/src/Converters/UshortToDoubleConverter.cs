using System;
using System.Globalization;
using Xamarin.Forms;

namespace QuabeTro.Converters
{
    public class UshortToDoubleConverter : IValueConverter
    {
        /// <summary>
        /// Both directions return a double, so binding back does not restore a ushort.
        /// </summary>
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return System.Convert.ToDouble(value);
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return System.Convert.ToDouble(value);
        }
    }
}
