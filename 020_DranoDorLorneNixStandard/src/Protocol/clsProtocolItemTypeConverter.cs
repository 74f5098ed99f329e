/*
 * Scales raw protocol item values into display values and names item types through localized
 * Language strings, with the enum name as the fallback for unlisted types.
 */
namespace DranoDor.LorneNix.Standard.Protocol
{
    public static class clsProtocolItemTypeConverter
    {
        public static double getFormatedValue(PROTOCOL_ITEM_TYPE type, double value)
        {
            double returnValue = value;

            switch (type)
            {
                // Both temperatures arrive in tenths: a raw 235 becomes 23.5.
                case PROTOCOL_ITEM_TYPE.AMBIENT_TEMP:
                case PROTOCOL_ITEM_TYPE.IGBT_TEMP:
                    returnValue /= 10.0;
                    break;
                // Motor current arrives in hundredths: a raw 1250 becomes 12.5.
                case PROTOCOL_ITEM_TYPE.MOTOR_CURRENT:
                    returnValue /= 100.0;
                    break;
                // Speed, last errors and every other type, including DC link voltage and power,
                // are returned unscaled.
                case PROTOCOL_ITEM_TYPE.SPEED:

                    break;
                case PROTOCOL_ITEM_TYPE.LAST_ERRORS:
                    break;
                default:
                    break;
            }

            return returnValue;
        }

        /// <summary>
        /// Seven item types have a Language entry; any other type returns its enum name.
        /// </summary>
        public static string getEnumCultureString(PROTOCOL_ITEM_TYPE type)
        {

            switch (type)
            {
                case PROTOCOL_ITEM_TYPE.AMBIENT_TEMP:
                    return Language.AMBIENT_TEMP;
                case PROTOCOL_ITEM_TYPE.IGBT_TEMP:
                    return Language.IGBT_TEMP;
                case PROTOCOL_ITEM_TYPE.DC_LINK_VOLT:
                    return Language.DC_LINK_VOLT;
                case PROTOCOL_ITEM_TYPE.POWER:
                    return Language.POWER;
                case PROTOCOL_ITEM_TYPE.MOTOR_CURRENT:
                    return Language.MOTOR_CURRENT;
                case PROTOCOL_ITEM_TYPE.SPEED:
                    return Language.SPEED;
                case PROTOCOL_ITEM_TYPE.LAST_ERRORS:
                    return Language.LAST_ERRORS;
                default:
                    return type.ToString();
            }

        }
    }
}
