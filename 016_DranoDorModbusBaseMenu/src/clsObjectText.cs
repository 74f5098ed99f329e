/*
 * Holds a text object. Besides the clsObjectHeader fields it keeps a short text, a picture number,
 * a fragment count and a list of text fragments. Fragments are appended one at a time through the
 * write-only AddText property, read back through GetText and removed with ClearText.
 */
using System;
using System.Collections.Generic;

namespace DranoDor.ModbusBase.Menu
{
    public class clsObjectText : clsObjectHeader
    {
        private string _ShortText;
        private UInt16 _picNumber;
        /// <summary>
        /// Not updated by AddText or ClearText, so it can differ from GetText.Count.
        /// </summary>
        private byte _NumberOfTextFragments;
        private List<string> _Text = new List<string>();

        #region Zugriffsmethoden
        public string ShortText
        {
            get
            {
                return _ShortText;
            }

            set
            {
                _ShortText = value.Replace("\0", "");
            }
        }

        public UInt16 picNumber
        {
            get
            {
                return _picNumber;
            }

            set
            {
                _picNumber = value;
            }
        }

        public byte NumberOfTextFragments
        {
            get
            {
                return _NumberOfTextFragments;
            }

            set
            {
                _NumberOfTextFragments = value;
            }
        }

        public string AddText
        {
            set
            {
                // Each assignment appends a fragment instead of replacing the list, after removing
                // NUL characters; assigning null throws NullReferenceException.
                _Text.Add(value.Replace("\0", ""));
            }
        }

        public void ClearText()
        {
            _Text.Clear();
        }

        /// <summary>
        /// Returns the live list, so callers can change the stored fragments through it.
        /// </summary>
        public List<string> GetText
        {
            get
            {
                return _Text;
            }
        }
        #endregion
    }
}
