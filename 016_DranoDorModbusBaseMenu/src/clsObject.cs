/*
 * Wraps one decoded response. clsObject inherits the header fields and the raw ResponseSubs list
 * from clsResponseObject, and adds one slot for each kind of parsed object: menu properties, menu,
 * ID list, data and text. ObjectType is stored next to these slots, but nothing here chooses or
 * checks which slot is filled. The five slots start null until a caller assigns the one that fits.
 */
namespace DranoDor.ModbusBase.Menu
{
    public class clsObject : clsResponseObject
    {
        //Types of an object
        private ObjectTypes _ObjectType = new ObjectTypes();

        //object types:
        private clsObjectMenuProperties _ObjectMenuProperties;
        private clsObjectMenu _ObjectMenu;
        private clsObjectIdList _ObjectIdList;
        private clsObjectData _DataObject;
        private clsObjectText _ObjectText;

        public ObjectTypes ObjectType
        {
            get
            {
                return _ObjectType;
            }

            set
            {
                _ObjectType = value;
            }
        }


        public clsObjectMenuProperties ObjectMenuProperties
        {
            get
            {
                return _ObjectMenuProperties;
            }

            set
            {
                _ObjectMenuProperties = value;
            }
        }

        public clsObjectMenu ObjectMenu
        {
            get
            {
                return _ObjectMenu;
            }

            set
            {
                _ObjectMenu = value;
            }
        }

        public clsObjectIdList ObjectIdList
        {
            get
            {
                return _ObjectIdList;
            }

            set
            {
                _ObjectIdList = value;
            }
        }

        public clsObjectData DataObject
        {
            get
            {
                return _DataObject;
            }

            set
            {
                _DataObject = value;
            }
        }

        public clsObjectText ObjectText
        {
            get
            {
                return _ObjectText;
            }

            set
            {
                _ObjectText = value;
            }
        }
    }
}
