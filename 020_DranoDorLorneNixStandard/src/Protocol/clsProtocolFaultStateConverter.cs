/*
 * Localizes a fault state by using its enum name as a resource key and returns the name itself
 * when the key is missing.
 */
using System.Text;

namespace DranoDor.LorneNix.Standard.Protocol
{
    public static class clsProtocolFaultStateConverter
    {
        public static string getEnumCultureString(PROTOCOL_FAULT_STATE type)
        {
            string result = Language.ResourceManager.GetString(type.ToString());

            if (result != null)
                return result;
            else
                return type.ToString();
        }
    }
}
