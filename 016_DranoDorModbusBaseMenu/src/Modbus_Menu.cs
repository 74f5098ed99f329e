using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Sockets;

namespace DranoDor.ModbusBase.Menu
{
    #region Enums
    public enum MBDaten
    {
        MBDaten_NA,
        MBDaten_UChar,
        MBDaten_Schar,
        MBDaten_UInt,
        MBDaten_SInt,
        MBDaten_ULong,
        MBDaten_SLong
    }

    public enum MOChange_t
    {
        MOChange_NO = 0x01,
        MOChange_Self = 0x02,
        MOChange_Prop = 0x04,
        MOChange_All = 0x08,
        MOChange_Reset = 10,
        MOChange_RR = 20,
        // No change allowed: a parameter is read-only until its device says otherwise.
        Readonly = MOChange_NO
    };

    public enum MOStats
    {
        MOStat_Normal = 0x01,
        MOStat_2Quit = 0x02,
        MOStat_InfoT = 0x04,
        MOStat_Goto = 0x08,
        MOStat_Assi = 0x10
    };

    public enum MSDTyp
    {
        MSDTyp_NA,
        MSDTyp_MB_RWCoil,
        MSDTyp_MB_InCoil,
        MSDTyp_MB_RWRegister,
        MSDTyp_MB_InRegister,
        MSDTyp_MEI1ID,
        MSDTyp_MEI2ID,
        MSDTyp_Constant
    };

    public enum ObjectTypes
    {
        OTyp_NA,
        MOTyo_MenProp,
        MOTyp_MenInfo,
        MOTyp_MenAst,
        MOTyp_ObjMenu,
        MOTyp_ObjPara,
        MOTyp_ObjEnum,
        MOTyp_ObjMult,
        MOTyp_ObjText,
        MOTyp_ObjClock,
        MOTyp_ObjDate,
        MOTyp_DataEnum,
        MOTyp_DataLID,
        MOTyp_DataActL,
        MOTyp_ObjTime16,
        MOTyp_ObjTime32,
        MOTyp_ObjDate16
    };

    public enum SubIdTypes
    {
        MDTyp_Byte = 1,
        MDTyp_ByteTable = 2,
        MDTyp_Word = 3,
        MDTyp_WordTable = 4,
        MDTyp_STR = 5,
        MDTyp_EnumTable = 6,
        MDTyp_ActionTable = 7,
        MDTyp_DWord = 8,
        MDTyp_DWordTable = 9
    };
    #endregion

    public static class ModbusMasterMenu
    {
        #region Extend Master-Class for Menu-Functions

        /// <summary>
        /// get an Object for the given Id
        /// </summary>
        /// <param name="master">the current master object</param>
        /// <param name="unit_id">the slave id</param>
        /// <param name="ObjectId">Object ID of the needed Object-ID</param>
        /// <.param name="language">language Id (0=English)</.param>
        /// <returns>an object with the needed properties and data</returns>
        public static clsObjectIdList getObjectIdList(this ModbusMaster master, byte unit_id, UInt16 ObjectId, byte language)
        {
            //request object from slave
            clsResponseObject responseObject = getObject(master, unit_id, ObjectId, language);

            if (responseObject == null)
                return null;

            return master.convertFromResponseSubsToObjectIdList(responseObject.ResponseSubs);
        }

        /// <summary>
        /// Returns a menu object for the passed data
        /// </summary>
        /// <param name="master">the current master object</param>
        /// <param name="unit_id">the slave id</param>
        /// <param name="ObjectId">Object ID of the needed Object-ID</param>
        /// <param name="language">language Id (0=English)</param>
        /// <returns>an object with the needed properties and data</returns>
        public static clsObjectMenu getObjectMenu(this ModbusMaster master, byte unit_id, UInt16 ObjectId , byte language)
        {
            //request object from slave
            clsObject responseObject = getObject(master, unit_id, ObjectId, language);

            //if request returned OK --> convert
            if (master.Error == Errors.OK)
            {
                return master.convertFromResponseSubsToObjectMenu(responseObject.ResponseSubs);
            }
            else
                return null;
        }

        /// <summary>
        /// Returns an object for the passed data
        /// </summary>
        /// <param name="master">the current master object</param>
        /// <param name="unit_id">the slave id</param>
        /// <param name="ObjectId">Object ID of the needed Object-ID</param>
        /// <param name="language">language Id (0=English)</param>
        /// <returns>an object with the needed properties and data</returns>
        public static clsObject getObject(this ModbusMaster master, byte unit_id, UInt16 ObjectId, byte language)
        {
            clsResponseHeader responseHeaderData = new clsResponseHeader();
            List<byte> bArResponseData = new List<byte>();
            int iAddedObjects = 0;


            //mnulti-Request, while more data is possible -----------------------------------------
            responseHeaderData.MoreFollows = 0xFF;
            // Paging starts at sub id 0 with MoreFollows forced to 0xFF so the loop always sends
            // at least one request; a response decides whether another page is fetched.
            responseHeaderData.NextSubID = 0x00;
            while (responseHeaderData.MoreFollows == 0xFF)
            {
                byte requestedSubID = responseHeaderData.NextSubID;

                //send request to slave
                master.sendMenuRequest(unit_id, ObjectId, responseHeaderData.NextSubID, language );
                if (master.Error == Errors.OK)
                {

                    //read header and append the received data
                    responseHeaderData = master.getResponseHeader();

                    //further pages must continue behind the requested sub id
                    if (responseHeaderData.MoreFollows == 0xFF && responseHeaderData.NextSubID <= requestedSubID)
                        responseHeaderData.MoreFollows = 0;

                    // NumberOfObjects is summed over all pages because the payloads are
                    // concatenated into one byte list and parsed in a single pass afterwards; e.g.
                    // pages with 12 and 9 objects give 21 sub entries to read.
                    iAddedObjects += responseHeaderData.NumberOfObjects;
                    bArResponseData.AddRange(master.getMenuResponseData());
                }
                else
                    responseHeaderData.MoreFollows = 0;
            }
            //-------------------------------------------------------------------------------------

            //if still OK --> convert to object
            if (master.Error == Errors.OK)
            {
                // Header fields copied here come from the last page received, so NumberOfObjects
                // and NextSubID describe only that final page, not the whole object.
                clsObject data = new clsObject();

                data.MEI_type = responseHeaderData.MEI_type;
                data.MoreFollows = responseHeaderData.MoreFollows;
                data.NextSubID = responseHeaderData.NextSubID;
                data.NumberOfObjects = responseHeaderData.NumberOfObjects;
                data.ObjectID = responseHeaderData.ObjectID;

                //return object array
                data.ResponseSubs = cbyteToResponseSubs(0, bArResponseData, iAddedObjects);

                //read obj type
                data.ObjectType = master.getObjectType(data.ResponseSubs);

                //depending on type create object data
                switch (data.ObjectType)
                {
                    // All these object types share the header at sub ids 0 to 6 and are read with
                    // the 32 bit parameter layout, whose parameter blocks start at sub ids 9, 17,
                    // 25 and 33.
                    case ObjectTypes.MOTyp_MenInfo:
                    case ObjectTypes.MOTyp_MenAst:
                    case ObjectTypes.MOTyp_ObjPara:
                    case ObjectTypes.MOTyp_ObjEnum:
                    case ObjectTypes.MOTyp_ObjMult:
                    case ObjectTypes.MOTyp_ObjClock:
                    case ObjectTypes.MOTyp_ObjDate:
                    case ObjectTypes.MOTyp_ObjTime16:
                    case ObjectTypes.MOTyp_ObjTime32:
                    case ObjectTypes.MOTyp_ObjDate16:
                        //Object-Data
                        clsObjectHeader obh = master.getObjectHeader(data.ResponseSubs);

                        // getObjectData32 always returns a new instance in the shown code, so the
                        // null check below never skips the copy.
                        clsObjectData ob = master.getObjectData32(data.ResponseSubs);

                        if (ob != null)
                        {

                            //copy object parameter
                            ob.MEI107_ObjectID = obh.MEI107_ObjectID;
                            ob.ObjectType = obh.ObjectType;
                            ob.ObjectVersion = obh.ObjectVersion;
                            ob.ParameterProperties = obh.ParameterProperties;
                            ob.MEI107_MultiPageID = obh.MEI107_MultiPageID;
                            ob.MEI107_HelpObjectID = obh.MEI107_HelpObjectID;
                            ob.ObjectStatus = obh.ObjectStatus;


                            //read the enum tables from the slave
                            for (int i = 0; i < ob.ParameterList.Count; i++)
                            {
                                // Enum tables are fetched with further requests to the same unit,
                                // one per parameter with a nonzero table id; a ParameterSource
                                // above 247 is excluded, matching the highest Modbus slave address
                                // 247.
                                if ((ob.ParameterList[i].IdEnumTable > 0) && (ob.ParameterList[i].ParameterSource <= 247))
                                {
                                    // Both branches make the same call, so table 0x8011 is
                                    // currently read like every other table.
                                    if (ob.ParameterList[i].IdEnumTable == 0x8011)  //Modbus: Drehrichtung ändern? Da haben die Enum und Parameter keine Beziehung!!
                                        ob.ParameterList[i].EnumData = master.getEnumDataObject(unit_id, ob.ParameterList[i].IdEnumTable, language).EnumObjectList;
                                    else
                                    {
                                        ob.ParameterList[i].EnumData = master.getEnumDataObject(unit_id, ob.ParameterList[i].IdEnumTable, language).EnumObjectList;
                                    }
                                }
                            }
                        }

                        data.DataObject = ob;
                        break;

                    // Menu properties trigger a second object read for the object list they
                    // reference, so this case issues at least two paged request sequences.
                    case ObjectTypes.MOTyo_MenProp:
                        data.ObjectMenuProperties = master.convertFromResponseSubsToMenuProperties(data.ResponseSubs);
                        data.ObjectMenuProperties.ObjectList = master.getObjectIdList(unit_id, data.ObjectMenuProperties.MEI107_ID_ObjectList, language);
                        break;

                    case ObjectTypes.MOTyp_DataLID:
                        data.ObjectIdList = master.convertFromResponseSubsToObjectIdList(data.ResponseSubs);
                        break;

                    case ObjectTypes.MOTyp_ObjMenu:
                        data.ObjectMenu = master.convertFromResponseSubsToObjectMenu(data.ResponseSubs);
                        break;

                    case ObjectTypes.MOTyp_ObjText:
                        data.ObjectText = master.convertFromResponseSubsToObjectText(data.ResponseSubs);
                        break;
                }

                return data;
            }
            else
                return null;
        }

        /// <summary>
        /// Returns the type byte of the first sub entry with sub id 1, or OTyp_NA when none exists,
        /// so a response without that entry falls through the switch in getObject and only the raw
        /// subs are returned.
        /// </summary>
        private static ObjectTypes getObjectType(this ModbusMaster master, List<clsResponseSubs> data)
        {
            for (int i = 0; i < data.Count; i++)
            {
                switch (data[i].SubID)
                {
                    case 1:         //object type
                        // Throws when sub id 1 arrives with zero data bytes.
                        return (ObjectTypes)data[i].ObjectData.ToArray()[0];
                }
            }
            return ObjectTypes.OTyp_NA;
        }

        /// <summary>
        /// Converts a List of ResponseSubs into a Parameter object
        /// </summary>
        /// <param name="ob">The List of ResponseSubs</param>
        /// <returns>clsObjectData with more Sub-Objects (Parameter)</returns>
        public static clsObjectData getObjectData(this ModbusMaster master, List<clsResponseSubs> data)
        {
            clsObjectData ob = new clsObjectData();

            //convert to data
            for (int i = 0; i < data.Count; i++)
            {
                switch (data[i].SubID)
                {
                    case 6:         //sub id 6 --> number of parameter
                        ob.NumberOfParameter = data[i].ObjectData[0];
                        break;

                    case 7:         //sub id 7 --> PV: parameter
                        // The block start is passed as both a list index and a sub id base, so
                        // this only lines up when the list index of each entry equals its sub id,
                        // i.e. when sub ids arrive without gaps from 0.
                        ob.ParameterList.Add(master.getParameter(7, data));
                        break;

                    case 22:        //sub id 22 --> SP1: limit value 1
                        ob.ParameterList.Add(master.getParameter(22, data));
                        break;

                    case 37:        //sub id 37 --> SP2: limit value 2
                        ob.ParameterList.Add(master.getParameter(37, data));
                        break;

                    case 52:        //sub id 52 --> SP1: limit value 3
                        ob.ParameterList.Add(master.getParameter(52, data));
                        break;
                }
            }

            return ob;
        }

        /// <summary>
        /// 32 bit layout: parameter blocks are 8 sub ids long starting at 9, 17, 25 and 33, and 9 +
        /// 8 = 17, 17 + 8 = 25, 25 + 8 = 33.
        /// </summary>
        public static clsObjectData getObjectData32(this ModbusMaster master, List<clsResponseSubs> data)
        {
            clsObjectData ob = new clsObjectData();

            //convert to data
            for (int i = 0; i < data.Count; i++)
            {
                switch (data[i].SubID)
                {
                    case 7:     //sub id 7 --> AssistantTable ID
                        ob.idAssistantTable = master.toUInt16(data[i].ObjectData.ToArray(), 0);
                        break;

                    case 8:         //sub id 8 --> number of parameter
                        ob.NumberOfParameter = data[i].ObjectData[0];
                        break;

                    case 9:         //sub id 9 --> PV: parameter
                        ob.ParameterList.Add(master.getParameter32(9, data));
                        break;

                    case 17:        //sub id 17 --> SP1: limit value 1
                        ob.ParameterList.Add(master.getParameter32(17, data));
                        break;

                    case 25:        //sub id 25 --> SP2: limit value 2
                        ob.ParameterList.Add(master.getParameter32(25, data));
                        break;

                    case 33:        //sub id 33 --> SP3: limit value 3
                        ob.ParameterList.Add(master.getParameter32(33, data));
                        break;
                }
            }

            return ob;
        }

        /// <summary>
        /// Converts a List of ResponseSubs into a Parameter object
        /// </summary>
        /// <param name="pointer">the pointer in the List</param>
        /// <param name="data">List of ResponseSubs</param>
        /// <returns>object clsParameter each value</returns>
        public static clsParameter getParameter(this ModbusMaster master, int pointer, List<clsResponseSubs> data)
        {
            clsParameter ob = new clsParameter();

            //convert to data
            for (int i = pointer; i < pointer + 15 && i < data.Count; i++)
            {
                switch (data[i].SubID - pointer)
                {
                    case 0: ob.AccessLevel = data[i].ObjectData[0]; //with array
                        break;

                    case 1: ob.MOCange_t = (MOChange_t)data[i].ObjectData[0];
                        break;

                    // Sub entry at offset 2 must carry at least four bytes: data type, source, min
                    // type and max type.
                    case 2:
                        ob.ParameterPropertiesType = (MBDaten)data[i].ObjectData[0];
                        ob.ParameterPropertiesSource = (MSDTyp)data[i].ObjectData[1];
                        ob.ParameterPropertiesMin = (MSDTyp)data[i].ObjectData[2];
                        ob.ParameterPropertiesMax = (MSDTyp)data[i].ObjectData[3];
                        break;

                    case 3: ob.ParameterSource = data[i].ObjectData[0];
                        break;

                    case 4: ob.Parameter = master.toUInt16(data[i].ObjectData.ToArray(), 0);
                        break;

                    case 5: ob.LimitMin = master.toUInt16(data[i].ObjectData.ToArray(), 0);
                        break;

                    case 6: ob.LimitMax = master.toUInt16(data[i].ObjectData.ToArray(), 0);
                        break;

                    case 7: ob.Mask = master.toUInt16(data[i].ObjectData.ToArray(), 0);
                        break;

                    case 8: ob.a = master.toUInt16(data[i].ObjectData.ToArray(), 0);
                        break;

                    case 9: ob.b = data[i].ObjectData[0];
                        break;

                    case 10: ob.c = master.toUInt16(data[i].ObjectData.ToArray(), 0);
                        break;

                    case 11: ob.d = master.toUInt16(data[i].ObjectData.ToArray(), 0);
                        break;

                    case 12: ob.Description = master.convertFromByteArrayToUTF8(data[i].ObjectData.ToArray());
                        break;

                    case 13: ob.Unit = master.convertFromByteArrayToUTF8(data[i].ObjectData.ToArray());
                        break;

                    case 14: ob.IdEnumTable = master.toUInt16(data[i].ObjectData.ToArray(), 0);
                        break;
                }
            }

            return ob;
        }

        public static clsParameter getParameter32(this ModbusMaster master, int pointer, List<clsResponseSubs> data)
        {
            clsParameter ob = new clsParameter();

            //convert to data
            for (int i = pointer; i < pointer + 8 && i < data.Count; i++)     //Quelle: Hinweise u. Modbus TFD und ANH!
            {
                switch (data[i].SubID - pointer)
                {
                    case 0: ob.AccessLevel = data[i].ObjectData[0]; //with array
                        break;

                    case 1: ob.MOCange_t = (MOChange_t)data[i].ObjectData[0];
                        break;

                    case 2:
                        ob.ParameterPropertiesType = (MBDaten)data[i].ObjectData[0];
                        ob.ParameterPropertiesSource = (MSDTyp)data[i].ObjectData[1];
                        ob.ParameterPropertiesMin = (MSDTyp)data[i].ObjectData[2];
                        ob.ParameterPropertiesMax = (MSDTyp)data[i].ObjectData[3];
                        break;

                    case 3: ob.ParameterSource = data[i].ObjectData[0];
                        break;

                    // Offset 4 carries nine four byte values back to back, so this entry must hold
                    // at least 36 bytes; Parameter, limits, Mask and e are read unsigned, a to d
                    // signed.
                    case 4:
                        ob.Parameter = convertParameterValue(data[i].ObjectData.ToArray(), 0, MBDaten.MBDaten_ULong);
                        ob.LimitMin = convertParameterValue(data[i].ObjectData.ToArray(), 4, MBDaten.MBDaten_ULong);
                        ob.LimitMax = convertParameterValue(data[i].ObjectData.ToArray(), 8, MBDaten.MBDaten_ULong);
                        ob.Mask = convertParameterValue(data[i].ObjectData.ToArray(), 12, MBDaten.MBDaten_ULong);
                        ob.a = convertParameterValue(data[i].ObjectData.ToArray(), 16, MBDaten.MBDaten_SLong);
                        ob.b = convertParameterValue(data[i].ObjectData.ToArray(), 20, MBDaten.MBDaten_SLong);
                        ob.c = convertParameterValue(data[i].ObjectData.ToArray(), 24, MBDaten.MBDaten_SLong);
                        ob.d = convertParameterValue(data[i].ObjectData.ToArray(), 28, MBDaten.MBDaten_SLong);
                        ob.e = convertParameterValue(data[i].ObjectData.ToArray(), 32, MBDaten.MBDaten_ULong);
                        break;

                    case 5: ob.Description = master.convertFromByteArrayToUTF8(data[i].ObjectData.ToArray());
                        break;

                    case 6: ob.Unit = master.convertFromByteArrayToUTF8(data[i].ObjectData.ToArray());
                        break;

                    case 7: ob.IdEnumTable = master.toUInt16(data[i].ObjectData.ToArray(), 0);  //Hinweis: Text copy statt Enum als ID
                        break;
                }
            }

            return ob;
        }

        /// <summary>
        /// Returns an enum object for the passed data
        /// </summary>
        /// <param name="master">the current master object</param>
        /// <param name="unit_id">the slave id</param>
        /// <param name="ObjectId">Object ID of the needed Object-ID</param>
        /// <param name="language">language Id (0=English)</param>
        /// <returns>an object with the needed properties and data</returns>
        public static clsEnumData getEnumDataObject(this ModbusMaster master, byte unit_id, UInt16 ObjectId, byte language)
        {
            clsEnumData enumData = new clsEnumData();
            clsResponseHeader responseHeaderData = new clsResponseHeader();

            List<byte> bArResponseData = new List<byte>();
            int iAddedObjects = 0;

            //mnulti-Request, while more data is possible -----------------------------------------
            responseHeaderData.MoreFollows = 0xFF;
            responseHeaderData.NextSubID = 0x00;
            while (responseHeaderData.MoreFollows == 0xFF)
            {
                byte requestedSubID = responseHeaderData.NextSubID;

                //send request to slave
                master.sendMenuRequest(unit_id, ObjectId, responseHeaderData.NextSubID, language);
                if (master.Error == Errors.OK)
                {

                    //read header and append the received data
                    responseHeaderData = master.getResponseHeader();

                    //further pages must continue behind the requested sub id
                    if (responseHeaderData.MoreFollows == 0xFF && responseHeaderData.NextSubID <= requestedSubID)
                        responseHeaderData.MoreFollows = 0;

                    iAddedObjects += responseHeaderData.NumberOfObjects;
                    bArResponseData.AddRange(master.getMenuResponseData());
                }
                else
                    responseHeaderData.MoreFollows = 0;
            }
            //-------------------------------------------------------------------------------------

            //if still OK --> convert to object
            if (master.Error == Errors.OK)
            {
                //return object array
                List<clsResponseSubs> data = cbyteToResponseSubs(0, bArResponseData, iAddedObjects);
                for (int i = 0; i < data.Count; i++)
                {
                    switch (data[i].SubID)
                    {
                        case 0:
                            enumData.MEI107_ObjectID = master.toUInt16(data[i].ObjectData.ToArray(), 0);
                            break;

                        case 1:
                            enumData.ObjectType = (ObjectTypes)data[i].ObjectData[0];
                            break;

                        case 2:
                            enumData.ObjectVersion = master.toUInt16(data[i].ObjectData.ToArray(), 0);
                            break;

                        case 3:
                            enumData.NumberOfParameter = data[i].ObjectData[0];
                            break;

                        default:

                            // Every sub id above 3 is one enum entry: a four byte signed value
                            // followed by its UTF-8 text, e.g. 7 bytes give value from bytes 0 to
                            // 3 and a three byte text.
                            if (data[i].SubID > 3)
                            {
                                clsEnumObject o = new clsEnumObject();
                                // Throws when an enum entry has fewer than four data bytes.
                                o.EnumValue = Convert.ToInt32(convertParameterValue(data[i].ObjectData.ToArray(), 0, MBDaten.MBDaten_SLong));

                                //text
                                List<byte> text = new List<byte>();
                                for (int j = 4; j < data[i].ObjectData.Count; j++)
                                {
                                    text.Add(data[i].ObjectData[j]);
                                }

                                o.EnumDescription = master.convertFromByteArrayToUTF8(text.ToArray());

                                enumData.EnumObjectList.Add(o);
                            }

                            break;
                    }
                }
            }

            return enumData;
        }

        /// <summary>
        /// Reads a value from value at start, reversing byte order into bAr before BitConverter, so
        /// the wire is taken as big endian on a little endian host. Example for a four byte signed
        /// value: 0xFF 0xFF 0xFF 0xFE gives bAr FE FF FF FF and the result -2.
        /// </summary>
        private static long convertParameterValue(byte[] value, int start, MBDaten type)
        {
            long iParameterValue = 0;

            //convert to long
            byte[] bAr;
            switch (type)
            {
                case MBDaten.MBDaten_UChar:
                    bAr = new byte[1];
                    Array.Copy(value, start, bAr, 0, 1);
                    break;

                // Needs start + 3 to lie inside value, otherwise the index is out of range.
                case MBDaten.MBDaten_ULong:
                case MBDaten.MBDaten_SLong:
                    bAr = new byte[4];
                    for (int i = 0; i <= 3; i++)
                        bAr[i] = value[start + 3 - i];
                    break;

                default:
                    bAr = new byte[2];      //int
                    for (int i = 0; i <= 1; i++)
                        bAr[i] = value[start + 2 - i];
                    break;
            }

            switch (type)
            {
                // Convert.ToInt64 on a byte array has no matching conversion and throws, so UChar
                // cannot be read through this path; no caller in this file passes UChar.
                case MBDaten.MBDaten_UChar: iParameterValue = Convert.ToInt64(bAr); break;
                case MBDaten.MBDaten_Schar: iParameterValue = Convert.ToInt64(BitConverter.ToInt16(bAr, 0)); break;
                case MBDaten.MBDaten_UInt: iParameterValue = Convert.ToInt64(BitConverter.ToUInt16(bAr, 0)); break;
                case MBDaten.MBDaten_SInt: iParameterValue = Convert.ToInt64(BitConverter.ToInt16(bAr, 0)); break;
                case MBDaten.MBDaten_ULong: iParameterValue = Convert.ToInt64(BitConverter.ToUInt32(bAr, 0)); break;
                case MBDaten.MBDaten_SLong: iParameterValue = Convert.ToInt64(BitConverter.ToInt32(bAr, 0)); break;
            }

            return iParameterValue;
        }

        /// <summary>
        /// converts a list of subresponses into a object text
        /// </summary>
        /// <param name="data">list of subresponses</param>
        /// <returns>object text</returns>
        private static clsObjectText convertFromResponseSubsToObjectText(this ModbusMaster master, List<clsResponseSubs> data)
        {
            clsObjectText ot = new clsObjectText();

            //take header from subresponses
            clsObjectHeader oh = master.getObjectHeader(data);

            //copy to objecttext
            ot.MEI107_ObjectID = oh.MEI107_ObjectID;
            ot.ObjectType = oh.ObjectType;
            ot.ObjectVersion = oh.ObjectVersion;
            ot.ParameterProperties = oh.ParameterProperties;
            ot.MEI107_MultiPageID = oh.MEI107_MultiPageID;
            ot.MEI107_HelpObjectID = oh.MEI107_HelpObjectID;
            ot.ObjectStatus = oh.ObjectStatus;

            //convert to data
            for (int i = 7; i < data.Count; i++)
            {
                switch (data[i].SubID)
                {
                    case 7:
                        ot.ShortText = master.convertFromByteArrayToUTF8(data[i].ObjectData.ToArray());
                        break;

                    case 8:
                        ot.picNumber = master.toUInt16(data[i].ObjectData.ToArray(), 0);
                        break;

                    case 9:
                        ot.NumberOfTextFragments = data[i].ObjectData.ToArray()[0];
                        break;

                    default:
                        // Every fragment above sub id 9 is appended to AddText in the order
                        // received.
                        if (data[i].SubID > 9)
                            ot.AddText = master.convertFromByteArrayToUTF8(data[i].ObjectData.ToArray());
                        break;
                }
            }

            return ot;
        }

        /// <summary>
        /// Converts a List of ResponseSubs into a MenuProperties object
        /// </summary>
        /// <param name="ob">The List of ResponseSubs</param>
        /// <returns>clsObjectMenuProperties with properties</returns>
        private static clsObjectMenuProperties convertFromResponseSubsToMenuProperties(this ModbusMaster master, List<clsResponseSubs> data)
        {
            clsObjectMenuProperties mp = new clsObjectMenuProperties();

            //convert to properties
            for (int i = 0; i < data.Count; i++)
            {
                switch (data[i].SubID)
                {
                    case 0:         //sub id 0 --> ObjectID
                        // Only the first byte of the object id is kept here, unlike the header
                        // parsers that read 16 bits.
                        mp.ObjectId = data[i].ObjectData[0];
                        break;

                    case 1:         //sub id 1 --> ObjectType
                        mp.ObjectType = (ObjectTypes)data[i].ObjectData[0];
                        break;

                    case 2:         //sub id 2 --> ObjectVersion
                        mp.ObjectVersion = master.toUInt16(data[i].ObjectData.ToArray(), 0);
                        break;

                    case 3:         //sub id 3 --> Version
                        mp.VersionMenuSystem = master.convertFromByteArrayToUTF8(data[i].ObjectData.ToArray());
                        break;

                    // Sub id 4 packs nine 16 bit values in a row, so it must hold at least 18
                    // bytes.
                    case 4:         //sub id 4 --> MenuProperties
                        mp.Language = master.toUInt16(data[i].ObjectData.ToArray(), 0);
                        mp.View = master.toUInt16(data[i].ObjectData.ToArray(), 2);
                        mp.EnableStartStop = master.toUInt16(data[i].ObjectData.ToArray(), 4);
                        mp.DisplayContrast = master.toUInt16(data[i].ObjectData.ToArray(), 6);
                        mp.BacklightAktiv = master.toUInt16(data[i].ObjectData.ToArray(), 8);
                        mp.BacklightInaktiv = master.toUInt16(data[i].ObjectData.ToArray(), 10);
                        mp.BacklightDelayTime = master.toUInt16(data[i].ObjectData.ToArray(), 12);
                        mp.BacklightDimmingTime = master.toUInt16(data[i].ObjectData.ToArray(), 14);
                        mp.Accesslevel = master.toUInt16(data[i].ObjectData.ToArray(), 16);
                        break;

                    case 5:         //sub id 5 --> MEI107_Source
                        mp.MEI107_Source = data[i].ObjectData[0];
                        break;

                    case 6:         //sub id 6 --> MEI107_MainMenuID
                        mp.MainMenuID = master.toUInt16(data[i].ObjectData.ToArray(), 0);
                        break;

                    case 7:         //sub id 7 --> other ObjectID
                        mp.MEI107_StartObjectID = master.toUInt16(data[i].ObjectData.ToArray(), 0);
                        break;

                    case 8:         //sub id 8 --> MB_DATA_Source
                        mp.MB_DATA_Source = data[i].ObjectData[0];
                        break;

                    case 9:         //sub id 9 --> ID_ObjectList
                        // The object list id may arrive as one byte or as a 16 bit value; the
                        // length decides which.
                        if (data[i].ObjectData.Count == 1)
                            mp.MEI107_ID_ObjectList = data[i].ObjectData[0];
                        else
                            mp.MEI107_ID_ObjectList = master.toUInt16(data[i].ObjectData.ToArray(), 0);
                        break;
                }
            }

            return mp;
        }


        private static clsObjectIdList convertFromResponseSubsToObjectIdList(this ModbusMaster master, List<clsResponseSubs> data)
        {
            clsObjectIdList oIL = new clsObjectIdList();

            //convert to properties
            for (int i = 0; i < data.Count; i++)
            {
                switch (data[i].SubID)
                {
                    case 0:         //sub id 0 --> MEI107_ListId
                        oIL.MEI107_ListId = master.toUInt16(data[i].ObjectData.ToArray(), 0);
                        break;

                    case 1:         //sub id 1 --> ObjectType
                        oIL.ObjectType = (ObjectTypes)data[i].ObjectData[0];
                        break;

                    case 2:         //sub id 2 --> ObjectVersion
                        oIL.ObjectVersion = master.toUInt16(data[i].ObjectData.ToArray(), 0);
                        break;

                    case 3:         //sub id 3 --> NumberOfObjects
                        oIL.NumberOfObjects = data[i].ObjectData[0];
                        break;
                }

                // More than seven sub entries selects the split layout where each list spans two
                // sub ids (4+5, 6+7, 8+9); otherwise each list is a single sub id 4, 5 or 6. Since
                // the loop tests this per entry, the choice depends on the total count only.
                if (data.Count > 7)
                {
                    switch (data[i].SubID)
                    {
                        case 4:         //sub id 4+5 --> AccessLevelOfObjects 
                        case 5:
                            // Steps of four bytes each read one signed 32 bit value; the bound
                            // Count - 1 lets a trailing partial group start and throw, e.g. 9
                            // bytes read at 0 and 4, then fail at 8.
                            for (int j = 0; j < data[i].ObjectData.Count - 1; j += 4)
                            {
                                oIL.AccessLevelOfObjects.Add(Convert.ToInt32(convertParameterValue(data[i].ObjectData.ToArray(), j, MBDaten.MBDaten_SLong)));
                            }
                            break;
                        case 6:
                        case 7:
                            for (int j = 0; j < data[i].ObjectData.Count - 1; j += 4)         //sub id 6+7 --> SourceOfObjects
                            {
                                oIL.SourceOfObjects.Add(Convert.ToInt32(convertParameterValue(data[i].ObjectData.ToArray(), j, MBDaten.MBDaten_SLong)));
                            }
                            break;
                        case 8:
                        case 9:
                            for (int j = 0; j < data[i].ObjectData.Count - 1; j += 4)         //sub id 8+9 --> Id
                            {
                                oIL.IDs.Add(Convert.ToInt32(convertParameterValue(data[i].ObjectData.ToArray(), j, MBDaten.MBDaten_SLong)));
                            }
                            break;
                    }
                }
                else
                {
                    switch (data[i].SubID)
                    {
                        case 4:         //sub id 4 --> AccessLevelOfObjects 
                            for (int j = 0; j < data[i].ObjectData.Count - 1; j += 4)
                            {
                                oIL.AccessLevelOfObjects.Add(Convert.ToInt32(convertParameterValue(data[i].ObjectData.ToArray(), j, MBDaten.MBDaten_SLong)));
                            }
                            break;
                        case 5:         //sub id 5 --> SourceOfObjects
                            for (int j = 0; j < data[i].ObjectData.Count - 1; j += 4)
                            {
                                oIL.SourceOfObjects.Add(Convert.ToInt32(convertParameterValue(data[i].ObjectData.ToArray(), j, MBDaten.MBDaten_SLong)));
                            }
                            break;
                        case 6:         //sub id 6 --> Id
                            for (int j = 0; j < data[i].ObjectData.Count - 1; j += 4)
                            {
                                oIL.IDs.Add(Convert.ToInt32(convertParameterValue(data[i].ObjectData.ToArray(), j, MBDaten.MBDaten_SLong)));
                            }
                            break;
                    }
                }

            }

            return oIL;
        }

        /// <summary>
        /// get the menu properties
        /// </summary>
        /// <param name="master">the current master object</param>
        /// <param name="unit_id">the slave id</param>
        public static clsObjectMenuProperties getMenuProperties(this ModbusMaster master, byte unit_id, UInt16 ObjectId, byte language)
        {
            //request object from slave
            clsResponseObject menuProperties = getObject(master, unit_id, ObjectId, language);

            if (menuProperties == null)
                return null;

            return master.convertFromResponseSubsToMenuProperties(menuProperties.ResponseSubs);
        }



        /// <summary>
        /// send the a menu request to the server
        /// </summary>
        /// <param name="master">the current master object</param>
        /// <param name="unit_id">the slave id</param>
        /// <param name="ObjectID">The Object ID</param>
        /// <param name="SubID">SubID inside the object (0 at default!)</param>
        /// <.param name="language">language (DE=1)</.param>
        private static void sendMenuRequest(this ModbusMaster master, byte unit_id, UInt16 ObjectID, byte SubID, byte language)
        {
            //0+1 setup the header
            master.InitTCPUDPMasterMessage();
            // Request is six bytes: function code, MEI type, two byte object id, start sub id and
            // language; the length passed to query must match.
            master.addSendBuffer(0x6B);    //function code (107)
            master.addSendBuffer(0x02);    //MEI-Type (2)

            //2+3 setup the ObjectID
            master.addRangeSendBuffer(master.getBytes(ObjectID));

            //4+5 Data
            master.addSendBuffer(SubID);        //start INDEX
            master.addSendBuffer(language);      //language

            //send
            master.query(unit_id, 6);
        }

        /// <summary>
        /// build the menu response header from the receive buffer
        /// </summary>
        /// <param name="master">the current master object</param>
        /// <returns>Menu Response Header</returns>
        private static clsResponseHeader getResponseHeader(this ModbusMaster master)
        {
            clsResponseHeader responseHeader = new clsResponseHeader();
            // Receive buffer layout: byte 1 MEI type, bytes 2 and 3 object id, 4 more-follows
            // flag, 5 next sub id, 6 number of sub entries; data starts at byte 7.
            responseHeader.MEI_type = master.getReceiveBuffer[1];
            responseHeader.ObjectID = master.toUInt16(master.getReceiveBuffer, 2);
            responseHeader.MoreFollows = master.getReceiveBuffer[4];
            responseHeader.NextSubID = master.getReceiveBuffer[5];
            responseHeader.NumberOfObjects = master.getReceiveBuffer[6];

            return responseHeader;
        }

        /// <summary>
        /// copy the data of a response from the server
        /// </summary>
        /// <param name="master">the current master object</param>
        /// <returns>Response Data</returns>
        private static List<byte> getMenuResponseData(this ModbusMaster master)
        {
            //generate an byte array for the received data
            List<byte> bArResponseData = new List<byte>();

            //copy request data
            for (int i = 7; i < master.getReceiveBuffer.Length; i++)
            {
                bArResponseData.Add(master.getReceiveBuffer[i]);
            }

            return bArResponseData;
        }

        /// <summary>
        /// Convert byte[] data to clsResponseSubs
        /// </summary>
        /// <param name="pointer">counter for the position in the array</param>
        /// <param name="data">the byte[] with the data</param>
        /// <param name="NumberOfObjects">numberof objects</param>
        /// <returns>array with the subresponses</returns>
        private static List<clsResponseSubs> cbyteToResponseSubs(int pointer, List<byte> data, int NumberOfObjects)
        {
            List<clsResponseSubs> subresponses = new List<clsResponseSubs>();

            //take the number of subresponses
            for (int i = 0; i < NumberOfObjects; i++)
            {
                //stop if the header of the next sub is not in the received data
                if (pointer + 2 > data.Count)
                    break;

                clsResponseSubs subresponse = new clsResponseSubs();

                //take subid
                subresponse.SubID = data[pointer];
                pointer++;

                //take the object length
                subresponse.ObjectLength = data[pointer];
                pointer++;

                //stop if the object length exceeds the received data
                if (pointer + subresponse.ObjectLength > data.Count)
                    break;

                //copy the data into an array
                List<byte> bData = new List<byte>();

                for (int j = pointer; j < (pointer + subresponse.ObjectLength); j++)
                {
                    bData.Add(data[j]);
                }
                subresponse.ObjectData = bData;

                //set pointer to next sub
                pointer += subresponse.ObjectLength;

                //add subobject to list
                subresponses.Add(subresponse);
            }
            return subresponses;
        }

        /// <summary>
        /// parse object header
        /// Header is needed for every object!
        /// </summary>
        /// <param name="master">the current master object</param>
        /// <param name="data">List of subresponses</param>
        /// <returns>object Header</returns>
        private static clsObjectHeader getObjectHeader(this ModbusMaster master, List<clsResponseSubs> data)
        {
            // Fields whose sub id is absent keep their default values.
            clsObjectHeader ob = new clsObjectHeader();

            //convert to data
            for (int i = 0; i < data.Count; i++)
            {
                switch (data[i].SubID)
                {
                    case 0:     //sub id 0 --> ObjectID
                        ob.MEI107_ObjectID = master.toUInt16(data[i].ObjectData.ToArray(), 0);
                        break;

                    case 1:     //sub id 1 --> ObjectType
                        ob.ObjectType = (ObjectTypes)data[i].ObjectData.ToArray()[0];
                        break;

                    case 2:     //sub id 2 --> ObjectVersion
                        ob.ObjectVersion = master.toUInt16(data[i].ObjectData.ToArray(), 0);
                        break;

                    case 3:     //sub id 3 --> ParameterProperties
                        ob.ParameterProperties = master.toUInt16(data[i].ObjectData.ToArray(), 0);
                        break;

                    case 4:     //sub id 4 --> MultipageID
                        ob.MEI107_MultiPageID = master.toUInt16(data[i].ObjectData.ToArray(), 0);
                        break;

                    case 5:     //sub id 5 --> HelpObjectID
                        ob.MEI107_HelpObjectID = master.toUInt16(data[i].ObjectData.ToArray(), 0);
                        break;

                    case 6:     //sub id 6 --> ObjectStatus
                        ob.ObjectStatus = (MOStats)data[i].ObjectData.ToArray()[0];
                        break;
                }
            }

            return ob;
        }

        /// <summary>
        /// Converts a List of ResponseSubs into a Menu object
        /// </summary>
        /// <param name="ob">The List of ResponseSubs</param>
        /// <returns>clsObjectMenu with all menu properties</returns>
        private static clsObjectMenu convertFromResponseSubsToObjectMenu(this ModbusMaster master, List<clsResponseSubs> data)
        {
            clsObjectMenu mnuItem = new clsObjectMenu();

            //convert first 6 subElements to header element
            clsObjectHeader ObjectHeader = master.getObjectHeader(data);

            mnuItem.MEI107_ObjectID = ObjectHeader.MEI107_ObjectID;
            mnuItem.ObjectType = ObjectHeader.ObjectType;
            mnuItem.ObjectVersion = ObjectHeader.ObjectVersion;
            mnuItem.ParameterProperties = ObjectHeader.ParameterProperties;
            mnuItem.MEI107_MultiPageID = ObjectHeader.MEI107_MultiPageID;
            mnuItem.MEI107_HelpObjectID = ObjectHeader.MEI107_HelpObjectID;
            mnuItem.ObjectStatus = ObjectHeader.ObjectStatus;


            //convert to special menu information
            for (int i = 0; i < data.Count; i++)
            {
                switch (data[i].SubID)
                {
                    case 7:         //sub id 7 --> ObjectListID
                        mnuItem.ObjectListID = master.toUInt16(data[i].ObjectData.ToArray(), 0);
                        break;

                    case 8:         //sub id 8 --> SourceTopLevelMenu
                        mnuItem.SourceTopLevelMenu = data[i].ObjectData.ToArray()[0];
                        break;

                    case 9:         //sub id 9 --> IdTopLevelMenu
                        mnuItem.IdTopLevelMenu = master.toUInt16(data[i].ObjectData.ToArray(), 0);
                        break;

                    case 10:         //sub id 10 --> MenuTitle
                        mnuItem.MenuTitle = master.convertFromByteArrayToUTF8(data[i].ObjectData.ToArray());
                        break;
                }
            }

            return mnuItem;
        }

        
        #endregion
    }
}
