/*
 * Appends a unit suffix, chosen by an integer converter parameter, to the value's text with no
 * space between. 1 and 2 give "1/min", 3 gives "%", and any other or unparsable parameter gives no
 * suffix. The reverse direction converts the value to double.
 */
using System;
using System.Globalization;
using Xamarin.Forms;

namespace QuabeTro.Converters
{
    public class UnitConverter : IValueConverter
    {

        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            var unit = "";
            var result = 0;
            Int32.TryParse(parameter.ToString(), out result);
            if (result == 1)
            {
                //Rpm
                unit = "1/min";
            }
            else if (result == 2)
            {
                //Rpm
                unit = "1/min";
            }
            else if (result == 3)
            {
                //Percent
                unit = "%";
            }

            return value?.ToString() + unit;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return System.Convert.ToDouble(value);
        }
    }
}
