/*
 * Holds help texts keyed by a 16-bit ID and turns them into a JSON object whose bytes are encoded
 * with a chosen code page, ISO-8859-1 by default.
 */
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Text;
using DranoDor.LorneNix.Standard.Functions;

namespace DranoDor.LorneNix.Standard.FileData.Menu
{
    
    public class clsFileMenuHelpText : clsByteConverter
    {
        private String CODING_PAGE = "ISO-8859-1";
        private Dictionary<UInt16, String> Items { get; set; }
        /// <summary>
        /// Setting an existing ID replaces its text instead of throwing, as Dictionary.Add would.
        /// </summary>
        public void setValue(UInt16 id, string text)
        {
            if (Items.ContainsKey(id))
            {
                Items[id] = text;
                return;
            }
            Items.Add(id, text);
        }
        /// <summary>
        /// An unknown ID throws KeyNotFoundException from the dictionary indexer.
        /// </summary>
        public string getValue(UInt16 id)
        {
            return Items[id];
        }
        public clsFileMenuHelpText()
        {
            Items = new Dictionary<UInt16, String>();
        }
        public clsFileMenuHelpText(string codePage)
        :
            this()
        {
            CODING_PAGE = codePage;
        }
        public byte[] getBytes()
        {
            return Encoding.GetEncoding(CODING_PAGE).GetBytes(JsonConvert.SerializeObject(Items));
        }
    }
}
