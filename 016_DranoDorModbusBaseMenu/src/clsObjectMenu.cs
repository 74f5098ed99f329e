/*
 * Describes a menu object. On top of the clsObjectHeader fields it keeps the ID of its object
 * list, the source and ID of its top-level menu, and a title. Only the title setter does any work,
 * which is to remove NUL characters.
 */
using System;

namespace DranoDor.ModbusBase.Menu
{
    public class clsObjectMenu : clsObjectHeader
    {
        private UInt16 _ObjectListID;
        /// <summary>
        /// The source and the top-level ID both start at 0, so they read as 0 when a menu sets
        /// neither.
        /// </summary>
        private byte _SourceTopLevelMenu= 0x00;
        private UInt16 _IdTopLevelMenu = 0x00;
        /// <summary>
        /// Null until assigned; the MenuTitle setter throws NullReferenceException if given null.
        /// </summary>
        private string _MenuTitle;

        public UInt16 ObjectListID
        {
            get
            {
                return _ObjectListID;
            }

            set
            {
                _ObjectListID = value;
            }
        }

        public byte SourceTopLevelMenu
        {
            get
            {
                return _SourceTopLevelMenu;
            }

            set
            {
                _SourceTopLevelMenu = value;
            }
        }

        public UInt16 IdTopLevelMenu
        {
            get
            {
                return _IdTopLevelMenu;
            }

            set
            {
                _IdTopLevelMenu = value;
            }
        }

        public string MenuTitle
        {
            get
            {
                return _MenuTitle;
            }

            set
            {
                _MenuTitle = value.Replace("\0", "");
            }
        }
    }
}
