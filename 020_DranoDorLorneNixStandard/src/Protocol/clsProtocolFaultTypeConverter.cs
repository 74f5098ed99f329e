/*
 * Localizes a fault type in three forms: the plain enum name, and the name with a _SOURCE or
 * _DETAIL suffix. Each form is looked up as a resource key. A missing key returns the key text
 * itself, so these methods do not return null.
 */
using System.Text;

namespace DranoDor.LorneNix.Standard.Protocol
{
    public static class clsProtocolFaultTypeConverter
    {
        public static string getEnumCultureString(PROTOCOL_FAULT_TYPE type)
        {
            string result = Language.ResourceManager.GetString(type.ToString());

            if (result != null)
                return result;
            else
                return type.ToString();
        }

        public static string getEnumCultureStringSource(PROTOCOL_FAULT_TYPE type)
        {
            string result = Language.ResourceManager.GetString(type.ToString() + "_SOURCE");

            if (result != null)
                return result;
            else
                return type.ToString() + "_SOURCE";
        }

        public static string getEnumCultureStringDetail(PROTOCOL_FAULT_TYPE type)
        {
            string result = Language.ResourceManager.GetString(type.ToString() + "_DETAIL");

            if (result != null)
                return result;
            else
                return type.ToString() + "_DETAIL";
        }

    }
}
