using System;
using System.Collections.Generic;

namespace DranoDor.DeviceMenu.Models
{
    /// <summary>
    /// Translated texts for one language. DeviceMenuFunctions files it under the upper-cased code
    /// passed to setLanguageObject, not under LanguageCode.
    /// </summary>
    public class DeviceMenuText
    {

        /// <summary>
        /// Texts starts empty. CreationDateUTC is the construction time unless loaded JSON replaces
        /// it.
        /// </summary>
        public DeviceMenuText()
        {
            Texts = new Dictionary<Guid, string>();
            CreationDateUTC = DateTime.UtcNow;
        }

        public DeviceMenuText(Guid menuid)
            :this()
        {
            MenuId = menuid;
        }

        public DeviceMenuText(Guid menuid,string languagecode, string productCode)
            :this(menuid)
        {
            LanguageCode = languagecode;
            DeviceProductCode = productCode;
        }

    /// <summary>
    /// Holds the DeviceMenuItem id
    /// </summary>
        public Guid MenuId { get; set; }
        /// <summary>
        /// ISO 2 Char Language Code
        /// </summary>
        public string LanguageCode { get; set; }
        /// <summary>
        /// The device product code
        /// </summary>
        public string DeviceProductCode { get; set; }
        /// <summary>
        /// Holds the UTC time stamp when this item was created
        /// </summary>
        public DateTime CreationDateUTC { get; set; }
        /// <summary>
        /// The Key is the menu or parameter ID and the value is the text for the UI translation
        /// </summary>
        public Dictionary<Guid, string> Texts { get; set; }
    }
}
