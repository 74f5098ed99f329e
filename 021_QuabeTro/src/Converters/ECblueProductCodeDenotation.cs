/*
 * Turns a product code string into "code - name" using the table from Tools.getProductsDict, so
 * "0100" shows as "0100 - ECblue". Unknown codes pass through unchanged, null yields null, and the
 * reverse direction is not supported.
 */
using NLog;
using System;
using System.Globalization;
using Xamarin.Forms;
using QuabeTro.Helper;

namespace QuabeTro.Converters
{
    public class ECblueProductCodeDenotation : IValueConverter
    {
        private static Logger logger = LogManager.GetCurrentClassLogger();

        public ECblueProductCodeDenotation()
        {
        }


        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            if(value == null)
            {
                return null;
            }
            var dict = Tools.getProductsDict();

            // Codes are matched exactly as strings, so "100" does not match "0100".
            if (Tools.getProductsDict().ContainsKey((string)value))
            {
                return value + " - " + dict[(string)value];
            }
            else return value;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
}
