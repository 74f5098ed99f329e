/*
 * Holds one device menu tree and a table of per-language text objects, and turns both to and from
 * JSON with Newtonsoft.Json, as strings or as UTF-8 memory streams. getDeviceMenu walks every menu
 * and submenu and collects the Modbus register of each parameter. It groups those registers by
 * type into read blocks and stores the blocks on the menu itself. Language objects are kept under
 * upper-cased codes, so set and get calls match whatever the case of the code. A loaded or
 * deserialized menu replaces the current one, and its blocks are rebuilt only when getDeviceMenu
 * is called again.
 */
using Newtonsoft.Json;
using DranoDor.DeviceMenu.Models;
using System.Collections.Generic;
using System.Linq;
using System;
using System.IO;

namespace DranoDor.DeviceMenu
{

    public class DeviceMenuFunctions
    {
        /// <summary>
        /// Used by every stream method for both writing and reading. StreamWriter puts the UTF-8
        /// byte order mark at the start of each new stream, and the StreamReader here skips it when
        /// reading back.
        /// </summary>
        System.Text.Encoding _Encoding = System.Text.Encoding.UTF8;

        /// <summary>
        /// Starts with an empty menu and an empty language table, so getDeviceMenu returns empty
        /// block lists before anything is loaded.
        /// </summary>
        public DeviceMenuFunctions()
        {
            DeviceMenu = new DeviceMenuMainItem();
            LanguageObject = new Dictionary<string, DeviceMenuText>();
        }

        /// <summary>
        /// Callers outside the class can only set this property; they read the menu back through
        /// getDeviceMenu, DeserializeMenuObject or setMenuObjectStream.
        /// </summary>
        public DeviceMenuMainItem DeviceMenu { private get; set; }

        #region Hidden methods methods

        /// <summary>
        /// Rebuilds ModbusFunctions and UserDataSet in place on the stored menu and returns that
        /// same object, so the changes show up on any reference the caller already holds.
        /// </summary>
        public DeviceMenuMainItem getDeviceMenu()
        {
            DeviceMenuMainItem dmi = this.DeviceMenu;
            List<DeviceModbusRegisterItem> list = new List<DeviceModbusRegisterItem>();
            int maxReadCount = 50;


            //reset
            if (dmi.ModbusFunctions == null)
            {
                // The list is created or cleared before filling, so repeated calls don't pile up
                // duplicate blocks.
                dmi.ModbusFunctions = new List<ModbusFunction>();
            }
            else
                dmi.ModbusFunctions.Clear();

            //get list of all registers
            list = getDeviceModbusRegisterItems(dmi,999);

            // One pass per register type present. Each pass gets the full list because
            // getListOfModbusFunctions filters by type itself. Every collected entry needs a
            // ModbusRegisterItem, since RegisterType is read from each one.
            foreach (var gr in list.GroupBy(i => i.RegisterType))
            {
                REGISTER_TYPE rt = gr.Key;

                // Reset for each type, so a limit for one type never carries into the next; 50
                // applies when MaximumRegisterCount has no entry.
                maxReadCount = 50;
                if (dmi.MaximumRegisterCount.ContainsKey(rt))
                {
                    maxReadCount = dmi.MaximumRegisterCount[rt];
                }

                // A maxGap of 50 lets a block span unread addresses: registers at 0 and 40 become
                // one read of 41.
                dmi.ModbusFunctions.AddRange(getListOfModbusFunctions(list, rt, maxReadCount, 50).ToArray());

            }

            maxReadCount = 50;
            if (dmi.MaximumRegisterCount.ContainsKey(REGISTER_TYPE.HOLDING))
            {
                maxReadCount = dmi.MaximumRegisterCount[REGISTER_TYPE.HOLDING];
            }

            // UserDataSet holds only holding registers of parameters with AccessLevel 2 or lower.
            // A maxGap of 1 joins only consecutive or repeated addresses: 5, 6 and 8 give (5, 2)
            // and (8, 1).
            dmi.UserDataSet =
                getListOfModbusFunctions(getDeviceModbusRegisterItems(dmi, 2), REGISTER_TYPE.HOLDING, maxReadCount, 1);

            return dmi;
        }


        /// <summary>
        /// Splits the registers of one type, sorted by address, into read blocks. A new block
        /// starts when the next address is maxReadCount or more past the block start (a block
        /// holds at most maxReadCount registers), or more than maxGap past the previous address.
        /// Example with maxReadCount 50 and maxGap 50:
        /// addresses 10, 12, 40 and 100 give (10, 31) and (100, 1), because 100 is 60 past 40.
        /// Duplicate addresses stay in one block. Returns an empty list when no item has this type.
        /// </summary>
        private List<ModbusFunction> getListOfModbusFunctions(List<DeviceModbusRegisterItem> items, REGISTER_TYPE type, int maxReadCount,int maxGap)
        {
            List<ModbusFunction> list = new List<ModbusFunction>();
            // -1 marks that no block is open yet. It stays -1 only when no item has this type, and
            // then the method returns an empty list.
            int startAdd = -1;
            int lastAdd = -1;

            foreach (var i in (from i in items where i.RegisterType == type orderby i.RegisterAddress select i))
            {
                // The first item opens the first block with lastAdd equal to it, so with a
                // positive maxReadCount the split test below cannot fire for it.
                if (startAdd == -1)
                {
                    startAdd = i.RegisterAddress;
                    lastAdd = startAdd;
                }

                if (i.RegisterAddress - startAdd >= maxReadCount || i.RegisterAddress - lastAdd > maxGap)
                {
                    // Closes the block before the current item. The count spans from start to last
                    // address, gaps included: start 100 and last 104 give 5.
                    list.Add(getModbusFunction(type, startAdd, (lastAdd - startAdd) + 1));
                    startAdd = i.RegisterAddress;
                }

                // Set after the test, so the gap check always compares against the previous
                // address, including right after a new block opens.
                lastAdd = i.RegisterAddress;
            }

            // Emits the block still open after the loop; without this the last block would be
            // lost.
            if (startAdd > -1)
            {
                list.Add(getModbusFunction(type, startAdd, (lastAdd - startAdd) + 1));
            }

            return list;
        }

        /// <summary>
        /// The cast stores the enum value as the function code, so HOLDING gives 3, INPUT 4 and
        /// COIL 1.
        /// </summary>
        private ModbusFunction getModbusFunction(REGISTER_TYPE type, int startAdd, int count)
        {
            return  new ModbusFunction()
            {
                FunctionCode = (byte)type,
                RegisterCount = count,
                StartAddress = startAdd
            };
        }

        
        

        /// <summary>
        /// Depth-first walk that threads one list through the recursion, so the order follows the
        /// tree. It adds the register of each parameter at or below maxAccessLevel, then visits
        /// every submenu. Submenus are searched even when all of this menu's parameters are
        /// skipped.
        /// </summary>
        private List<DeviceModbusRegisterItem> getDeviceModbusRegisterItems(DeviceMenuItem item, List<DeviceModbusRegisterItem> list, int maxAccessLevel = 999)
        {
            foreach (var i in (from i in item.Parameters where i.AccessLevel <= maxAccessLevel select i))
            {
                list.Add(i.ModbusRegisterItem);
            }

            foreach (var sm in item.SubMenus)
            {
                list = getDeviceModbusRegisterItems(sm, list, maxAccessLevel);
            }

            return list;
        }

        /// <summary>
        /// Collects from every top-level menu of the DeviceMenu property, in order; the default of
        /// 999 lets every access level up to 999 through.
        /// </summary>
        private List<DeviceModbusRegisterItem> getDeviceModbusRegisterItems(DeviceMenuMainItem deviceMainMenu, int maxAccessLevel = 999)
        {
            List<DeviceModbusRegisterItem> list = new List<DeviceModbusRegisterItem>();

            //load all registers
            foreach (DeviceMenuItem dmi in DeviceMenu.Menus)
            {
                list = getDeviceModbusRegisterItems(dmi, list, maxAccessLevel);
            }

            return list;
        }
        #endregion



        #region public methods


        #region Language methods

        /// <summary>
        /// <para>Holds all language texts</para>
        /// <para>Key: Language code</para>
        /// <para>Value: Object with texts and metadata</para>
        /// </summary>
        Dictionary<string, DeviceMenuText> LanguageObject { get; set; }

        /// <summary>
        /// Sets the object with texts and metadata to the specific language code
        /// </summary>
        /// <param name="lng">Language code</param>
        /// <param name="obj">Language object</param>
        public void setLanguageObject(string lng, DeviceMenuText obj)
        {
            // Codes are stored upper-cased, so "de" and "DE" name the same entry; a null code
            // throws NullReferenceException here.
            lng = lng.ToUpper();

            if (LanguageObject == null)
            {
                LanguageObject = new Dictionary<string, DeviceMenuText>();
            }


            // An existing code is overwritten, so each code keeps only the last object set for it.
            if (LanguageObject.ContainsKey(lng))
            {
                LanguageObject[lng] = obj;
            }
            else
            {
                LanguageObject.Add(lng, obj);
            }
        }

        /// <summary>
        /// Sets the object with texts and metadata to the specific language code
        /// </summary>
        /// <param name="lng">Language code</param>
        /// <param name="obj">Language object as JSON string</param>
        public void setLanguageObject(string lng, string obj)
        {
            // Parses first, so invalid JSON throws from Newtonsoft.Json before anything is stored.
            setLanguageObject(lng, DeserializeTextObject(obj));
        }

        /// <summary>
        /// Returns a list of all loaded language codes
        /// </summary>
        /// <returns>List of all lang codes</returns>
        public List<string> getCurrentLanguages()
        {
            // Returns a new list of the upper-cased keys; changing it does not touch the stored
            // table.
            List<string> list = new List<string>();

            foreach (string key in LanguageObject.Keys)
            {
                list.Add(key);
            }

            return list;
        }

        /// <summary>
        /// Return the language object
        /// </summary>
        /// <param name="lng">Language Code</param>
        /// <returns>Langeage object with texts and metadata</returns>
        public DeviceMenuText getLanguageObject(string lng)
        {
            lng = lng.ToUpper();

            // An unknown code throws a plain Exception instead of returning null. Callers that may
            // ask for a missing code need to check getCurrentLanguages first or catch the
            // exception.
            if (!LanguageObject.ContainsKey(lng))
            {
                throw new Exception("No data for language [" + lng + "]");
            }

            return LanguageObject[lng];

        }


        /// <summary>
        /// Returns a list of all ids that have an own translation
        /// </summary>
        /// <returns></returns>
        public List<Guid> getDeviceMenuTextIds()
        {

            // Includes description ids by default.
            return getDeviceMenuTextIds(true);
        }

        /// <summary>
        /// Returns a list of all ids that have an own translation
        /// </summary>
        /// <returns></returns>
        public List<Guid> getDeviceMenuTextIds(bool withDrescription)
        {
            // Keeps the first occurrence of each id in tree order and drops nulls. Contains scans
            // the list each time, so the cost grows with the square of the id count.
            List<Guid> list = new List<Guid>();

            //don't duplicate ids
            foreach (var value in this.DeviceMenu.getTextIds(withDrescription))
            {
                if (value != null)
                {
                    if (!list.Contains(value.Value))
                    {
                        list.Add(value.Value);
                    }
                }
            }

            return list;
        }

        public MemoryStream getLanguageObjectStream(string lng)
        {

            MemoryStream ms = new MemoryStream();
            // The writer is never disposed, because disposing it would also close the MemoryStream
            // being returned.
            StreamWriter writer = new StreamWriter(ms, _Encoding);
            writer.Write(SerializeTextObject(getLanguageObject(lng)));
            // Pushes the buffered text into the stream; without it the stream could come back
            // empty or short.
            writer.Flush();
            // Rewound so the caller reads from the first byte instead of from the end.
            ms.Seek(0, SeekOrigin.Begin);
            return ms;
        }

        /// <summary>
        /// Like the one-argument version, but the converter is added to the serializer settings.
        /// </summary>
        public MemoryStream getLanguageObjectStream(string lng, JsonConverter converter)
        {

            MemoryStream ms = new MemoryStream();
            StreamWriter writer = new StreamWriter(ms, _Encoding);
            writer.Write(SerializeTextObject(getLanguageObject(lng), converter));
            writer.Flush();
            ms.Seek(0, SeekOrigin.Begin);
            return ms;
        }

        /// <summary>
        /// Reads from the stream's current position to its end, stores the parsed object under the
        /// upper-cased code and returns what was stored. The reader is not disposed, so the
        /// caller's stream stays open.
        /// </summary>
        public DeviceMenuText setLanguageObjectStream(string lng,Stream stream)
        {

            StreamReader sr = new StreamReader(stream,_Encoding);

            setLanguageObject(lng,sr.ReadToEnd());

            return getLanguageObject(lng);

        }


        #endregion


        #region Menu object Methods

        /// <summary>
        /// Serializes the current menu as it is; call getDeviceMenu first if its read blocks should
        /// be current.
        /// </summary>
        public MemoryStream getMenuObjectStream()
        {

            MemoryStream ms = new MemoryStream();
            StreamWriter writer = new StreamWriter(ms, _Encoding);
            writer.Write(SerializeMenuObject());
            writer.Flush();
            ms.Seek(0, SeekOrigin.Begin);
            return ms;
        }

        public MemoryStream getMenuObjectStream(JsonConverter converter)
        {

            MemoryStream ms = new MemoryStream();
            StreamWriter writer = new StreamWriter(ms, _Encoding);
            writer.Write(SerializeMenuObject(converter));
            writer.Flush();
            ms.Seek(0, SeekOrigin.Begin);
            return ms;
        }


        /// <summary>
        /// Replaces the current menu with the parsed one. ModbusFunctions and UserDataSet keep the
        /// values from the JSON until getDeviceMenu rebuilds them.
        /// </summary>
        public DeviceMenuMainItem setMenuObjectStream(Stream stream)
        {

            StreamReader sr = new StreamReader(stream,_Encoding);

            DeserializeMenuObject(sr.ReadToEnd());

            return this.DeviceMenu;

        }

        #endregion

        #endregion

        #region direct serializer

        public string SerializeMenuObject()
        {
            return JsonConvert.SerializeObject(this.DeviceMenu);
        }

        public string SerializeMenuObject(JsonConverter converter)
        {

            JsonSerializerSettings jss = new JsonSerializerSettings();
            // With DeviceMenuEmbeddedConverter, whose CanConvert accepts any type, the root menu
            // goes through its WriteJson, and its children are built by JToken.FromObject without
            // these settings.
            jss.Converters.Add(converter);

            return JsonConvert.SerializeObject(this.DeviceMenu, jss);
        }

        public string SerializeMenuObject(DeviceMenuMainItem item)
        {
            return JsonConvert.SerializeObject(item);
        }

        public string SerializeMenuObject(DeviceMenuMainItem item, JsonConverter converter)
        {
            JsonSerializerSettings jss = new JsonSerializerSettings();
            jss.Converters.Add(converter);

            return JsonConvert.SerializeObject(item,jss);
        }

        public DeviceMenuMainItem DeserializeMenuObject(string value)
        {
            // Replaces DeviceMenu outright; the previous tree and its computed blocks are dropped.
            this.DeviceMenu = JsonConvert.DeserializeObject<DeviceMenuMainItem>(value);

            return this.DeviceMenu;
        }

        public string SerializeTextObject(DeviceMenuText item)
        {
            return JsonConvert.SerializeObject(item);
        }

        public string SerializeTextObject(DeviceMenuText item, JsonConverter converter)
        {
            JsonSerializerSettings jss = new JsonSerializerSettings();
            jss.Converters.Add(converter);

            return JsonConvert.SerializeObject(item,jss);
        }

        public DeviceMenuText DeserializeTextObject(string value)
        {
            // Only parses; storing the result under a code is left to setLanguageObject.
            return JsonConvert.DeserializeObject<DeviceMenuText>(value);
        }


        #endregion
        
    }
}
