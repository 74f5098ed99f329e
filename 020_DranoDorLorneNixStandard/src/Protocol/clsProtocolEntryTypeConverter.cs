/*
 * Maps the four coming and going error and warning entry types to localized Language strings; any
 * other type falls back to its enum name.
 */
namespace DranoDor.LorneNix.Standard.Protocol
{
    public static class clsProtocolEntryTypeConverter
    {
        public static string getEnumCultureString(PROTOCOL_ENTRY_TYPE type)
        {
            switch (type)
            {
                case PROTOCOL_ENTRY_TYPE.ERROR_COMING:
                    return Language.ERROR_COMING;
                case PROTOCOL_ENTRY_TYPE.ERROR_GOING:
                    return Language.ERROR_GOING;
                case PROTOCOL_ENTRY_TYPE.WARNING_COMING:
                    return Language.WARNING_COMING;
                case PROTOCOL_ENTRY_TYPE.WARNING_GOING:
                    return Language.WARNING_GOING;
                default:
                    return type.ToString();
            }
        }
    }
}
