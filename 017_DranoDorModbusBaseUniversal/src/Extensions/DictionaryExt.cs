/*
 * Each overload adds array elements under consecutive integer keys from startKey. Dictionary.Add
 * throws if a key already exists, so a range overlapping earlier keys fails part way through.
 */
using System;
using System.Collections.Generic;

namespace DranoDor.ModbusBase.Universal.Extensions
{
    internal static class DictionaryExt
    {
        internal static void addRange(this Dictionary<int,UInt16> dic, int startKey, UInt16[] values)
        {
            for (int i = 0; i < values.Length; i++)
                dic.Add(startKey + i, values[i]);
        }

        internal static void addRange(this Dictionary<int,bool> dic, int startKey, bool[] values)
        {
            for (int i = 0; i < values.Length; i++)
                dic.Add(startKey + i, values[i]);
        }
    }
}
