/*
 * Formats a raw Modbus register value for display using the DeviceParameterItem passed as the
 * converter parameter. The value is sign-extended for INT registers and narrowed to the item's bit
 * range. It is then either mapped to an enum name or scaled by divisor and decimals, localized and
 * given its unit, with °C switched to °F for the US measurement system. Units and enum names that
 * are Guids are resolved through GuidToStringConverter. Any exception, including a parameter that
 * is not a DeviceParameterItem, is logged at debug level and yields an empty string.
 */
using NLog;
using System;
using System.Diagnostics;
using System.Globalization;
using System.Linq;
using Xamarin;
using Xamarin.Forms;
using QuabeTro.Helper;
using DranoDor.DeviceMenu.Models;
using Splat;

namespace QuabeTro.Converters
{
    public class RegisterItemConverter : IValueConverter, IEnableLogger
    {
        private static Logger logger = LogManager.GetCurrentClassLogger();

        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            try
            {
                var guidToStringConverter = new GuidToStringConverter();

                if (value == null) return " ";

                var paramterItem = parameter as DeviceParameterItem;

                if(paramterItem.ModbusRegisterItem.DataType == DATA_TYPE.INT && (value is int))
                {
                    var tempValue = (int)value;
                    // Treats the value as a 16-bit two's complement number, so 40000 becomes 40000
                    // - 65536 = -25536.
                    if (tempValue >= 32768)
                    {
                        tempValue -= 65536;
                        value = tempValue;
                    }
                }

                var passedParameter = value.ToString();
                // A value whose text doesn't parse as an int leaves tempPassedParameter at 0.
                Int32.TryParse(passedParameter, out int tempPassedParameter);
                // Ranges of 16 or more bits are used whole; narrower ones are masked and shifted
                // down. For bits 4 to 7 the mask is 240, and 171 & 240 = 160, which divided by 16
                // gives 10.
                if ((paramterItem.ModbusRegisterItem.BitStop - paramterItem.ModbusRegisterItem.BitStart) < 15)
                {
                    int mask = 0;
                    for (int i = paramterItem.ModbusRegisterItem.BitStart; i <= paramterItem.ModbusRegisterItem.BitStop; i++)
                    {
                        mask += (int)Math.Pow(2, i);
                    }
                    tempPassedParameter = (int)((tempPassedParameter & mask) / Math.Pow(2, paramterItem.ModbusRegisterItem.BitStart));
                }

                var tempUnit = paramterItem.Unit;
                var unitString = "";
                if (Guid.TryParse(tempUnit, out Guid unitGuid))
                {
                    unitString = (string)guidToStringConverter.Convert(unitGuid, typeof(Guid), null, null);
                    // A resolved unit text starting with "0000" is replaced by the raw unit
                    // string.
                    if (unitString.StartsWith("0000"))
                    {
                        unitString = tempUnit;
                    }
                }
                else
                {
                    unitString = tempUnit;
                }

                if (paramterItem.isEnum)
                {
                    var enumValue = tempPassedParameter;
                    // The enum lookup uses the masked value; a value with no matching entry is
                    // shown as its number.
                    var enumObj = paramterItem.Enums.Where(v => v.Value == enumValue).FirstOrDefault();
                    if(enumObj != null)
                    {
                        passedParameter = (string)guidToStringConverter.Convert(enumObj.Name, typeof(Guid), null, null);
                    }
                    else
                    {
                        passedParameter = enumValue.ToString() ?? "";
                    }
                    
                    return string.IsNullOrWhiteSpace(passedParameter) ? "<un-named device>" : passedParameter;
                }

                double result = double.Parse(tempPassedParameter.ToString());
                var divisor = paramterItem.Divisor;
                if (divisor != 1)
                {
                    result = result / divisor;
                }
                var decimals = paramterItem.Decimals;
                // Example: raw 235 with divisor 1 and 1 decimal gives 23.5, while a raw 0 skips
                // the decimal step and is only rounded.
                if (decimals > 0 && tempPassedParameter != 0)
                {
                    result = result / Math.Pow(10, decimals);
                    result = Math.Round(result, decimals);
                }
                else
                {
                    result = Math.Round(result, 0);
                }

                passedParameter = result.ToString("G", CultureInfo.CreateSpecificCulture(GlobalSettings.Instance.CurrentLanguage));

                if (unitString == "°C" && GlobalSettings.Instance.MeasurementSystem == "US")
                {
                    // The formatted number is parsed back with the same culture before converting,
                    // so 23.5 °C becomes 23.5 * 1.8 + 32 = 74.3 °F.
                    passedParameter = ((System.Convert.ToDouble(passedParameter, CultureInfo.CreateSpecificCulture(GlobalSettings.Instance.CurrentLanguage)) * 1.8) + 32).ToString() + " °F";
                }
                else
                {
                    passedParameter = passedParameter + " " + unitString;
                }

                return string.IsNullOrWhiteSpace(passedParameter) ? "<un-named device>" : passedParameter;
            }
            catch (Exception e)
            {
                this.Log().Debug(e, "Exception converting RegisterItem: ");
                return "";
            }
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotImplementedException("EmptyStringConverter is one-way");
        }
    }
}
