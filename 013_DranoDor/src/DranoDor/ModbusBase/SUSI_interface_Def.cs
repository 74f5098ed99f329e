namespace DranoDor.ModBusBase
{
  public enum SubIdTypes
  {
    /// <summary>
    /// Numbering starts at 1, so default(SubIdTypes), which is 0, matches no named member.
    /// </summary>
    MDTyp_Byte = 1,
    MDTyp_ByteTable,
    MDTyp_Word,
    MDTyp_WordTable,
    MDTyp_STR,
    MDTyp_EnumTable,
    MDTyp_ActionTable,
    MDTyp_DWord,
    MDTyp_DWordTable
  }
  public enum ObjectTypes
  {
    /// <summary>
    /// 0 is the default, so an unset object type reads as OTyp_NA. The trailing comments give the
    /// implicit values of the members.
    /// </summary>
    OTyp_NA,
    MOTyo_MenProp,   // 1
    MOTyp_MenInfo,   // 2
    MOTyp_MenAst,    // 3
    MOTyp_ObjMenu,   // 4
    MOTyp_ObjPara,   // 5
    MOTyp_ObjEnum,   // 6
    MOTyp_ObjMult,   // 7
    MOTyp_ObjText,   // 8
    MOTyp_ObjClock,  // 9
    MOTyp_ObjDate,   // 10
    MOTyp_DataEnum,  // 11
    MOTyp_DataLID,   // 12
    MOTyp_DataActL,  // 13
    MOTyp_ObjTime16, // 14
    MOTyp_ObjTime32, // 15
    MOTyp_ObjDate16  // 16
  };
  public enum MSDTyp
  {
    /// <summary>
    /// The NA member holds 0, so a default value means no data source.
    /// </summary>
    MSDTyp_NA,
    MSDTyp_MB_RWCoil,
    MSDTyp_MB_InCoil,
    MSDTyp_MB_RWRegister,
    MSDTyp_MB_InRegister,
    MSDTyp_MEI1ID,
    MSDTyp_MEI2ID,
    MSDTyp_Constant,
  };
  public enum SendReceiveType
  {
    send,
    receive
  };

  /// <summary>
  /// Each value is a distinct power of two, so statuses can be ORed together. Without a Flags
  /// attribute, a combined value such as 6 prints as a number.
  /// </summary>
  public enum MOStats
  {
    MOStat_Normal = 1,
    MOStat_2Quit = 2,
    MOStat_InfoT = 4,
    MOStat_Goto = 8,
    MOStat_Assi = 16
  };

  /**************************************************************************
  * define the menu change
  **************************************************************************/
  public enum MOChange_t
  {
    MOChange_NO = 1,
    MOChange_Self = 2,
    MOChange_Prop = 4,
    MOChange_All = 8,
    /// <summary>
    /// Value 10 is the flag union of Self (2) and All (8), so a change can be tested against either
    /// bit with a mask.
    /// </summary>
    MOChange_Reset = (MOChange_Self | MOChange_All), //10
    MOChange_RR = 20
  };
}

namespace ElbeVex.ModbusConnection
{
  public enum ModbusCodes               // Communications module for OBREVAN
  {
    READ_COILS = 0x01,                  // Modbus function 01
    READ_DISCRETE_INPUTS = 0x02,        // Modbus function 02
    READ_HOLDING_REGISTERS = 0x03,      // Modbus function 03
    READ_INPUT_REGISTERS = 0x04,        // Modbus function 04
    WRITE_SINGLE_COIL = 0x05,           // Modbus function 05
    WRITE_SINGLE_REGISTER = 0x06,       // Modbus function 06
    READ_EXCEPTION_STATUS = 0x07,       // Modbus function 07
    DIAGNOSTIC = 0x08,                  // Modbus function 08
    GET_COM_EVENT_COUNTER = 0x0B,		// Modbus function 11
    GET_COM_EVENT_LOG = 0x0C,			// Modbus function 12
    WRITE_MULTIPLE_COILS = 0x0F,        // Modbus function 15
    WRITE_MULTIPLE_REGISTERS = 0x10,    // Modbus function 16
    REPORT_SLAVE_ID = 0x11,             // Modbus function 17
    READ_FILE_RECORD = 0x14,            // Modbus function 20
    WRITE_FILE_RECORD = 0x15,           // Modbus function 21
    MASK_WRITE_REGISTER = 0x16,         // Modbus function 22
    READ_WRITE_MULTIPLE_REGISTERS = 0x17,// Modbus function 23
    READ_FIFO_QUEUE = 0x18,             // Modbus function 24
    /// <summary>
    /// Written in decimal, unlike its neighbours: 43 is 0x2B, the function code the protocol sends
    /// on the wire.
    /// </summary>
    READ_DEVICE_IDENTIFICATION = 43,    // Modbus function 2B
    /*--------Modbus function code for OBREVAN-----*/
    ZA_USER_CODES = 103,                // Modbus function 67 for OBREVAN define some function codes
    ZA_AUTHENTIFICATION = 104,          // Modbus function 68 for Authentification 
    ZA_Menu_SYSTEM = 107,                // Modbus function 6B for menu system
  };

  /// <summary>
  /// The values are fixed explicitly. Reordering the members keeps each table's number.
  /// </summary>
  public enum ModbusDBTables
  {
    DISCRETE_INPUTS_REGISTERS = 0,
    COIL_REGISTERS = 1,
    INPUT_REGISTERS = 2,
    HOLDING_REGISTERS = 3
  };

  public enum ConnectionType
  {
    SERIAL_RTU,
    SERIAL_ASCII,
    TCP_IP,
    UDP_IP,
    EXTERNAL_QUERY,
    RTU_TCP_IP,
    BLE_TCP_IP
  };

  public enum ModbusSerialType
  {
    RTU,
    ASCII
  }

  public enum DeviceType
  {
    MASTER,
    SLAVE
  }

  public enum ReadDeviceIdCode
  {
    basicDevice = 0x01, //Stream access only; Individual access optional
    regularDevice = 0x02, //Stream access only; Individual access optional
    extendedDevice = 0x03, //Stream access only; Individual access optional
    specificIdentification = 0x04 //Can access only individuals VendorName,ProductCode,MajorMinorRevision
  }
  public enum ZA_USER_CODES_FTP_Mode
  {
    /// <summary>
    /// Modes start at 1, so 0 is not a valid mode.
    /// </summary>
    READ = 0x01,             
    WRITE = 0x02,              
    APPEND = 0x03      
  };
}
