/*
 * Turns an error code into localized texts, one per set bit, looked up under the keys
 * MCAPP_ERROR_BIT_0 to MCAPP_ERROR_BIT_31.
 */
using System;
using System.Text;
using System.Collections;
using System.Collections.Generic;

namespace DranoDor.LorneNix.Standard.Protocol
{
    public static class clsProtocolEntryErrorCodeConverter
    {
        public static List<string> getErrorCodeCultureStrings(int errorCode)
        {
            List<string> returnVal = new List<string>();

            // The 32 bits are visited from the least significant on little-endian hosts, so an
            // error code of 5 yields the texts for bits 0 and 2; a missing key adds null.
            BitArray bits = new BitArray(BitConverter.GetBytes((uint)errorCode));

            for (int i = 0; i < bits.Length; i++)
            {
                if (bits[i])
                {
                    string LanguageStr = Language.ResourceManager.GetString("MCAPP_ERROR_BIT_" + i);

                    returnVal.Add(LanguageStr);
                }
            }

            return returnVal;
        }
    }
}
