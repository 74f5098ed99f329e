using System;
using System.IO.Ports;
namespace DranoDor.MBDeviceSimulator
{
    /// <summary>
    /// Connection settings passed to MBslave, which reads the mode, baudrate, parity and stop bits
    /// and always uses 8 data bits.
    /// </summary>
    public class clsComPortProperty
    {
        public clsComPortProperty()
        {
        
        }
       
        /// <summary>
        /// MBslave only accepts MODBUS_SERIAL and MODBUS_TCP, and only TCP creates a slave; any
        /// other mode makes its constructor throw.
        /// </summary>
        public enum Enum_COM_Mode 
        {
            MODBUS_SERIAL = 10,
            MODBUS_TCP = 11,
            MODBUS_PPP_TCP = 12,
            MODBUS_RTU_TCP = 13,
            RTU_485_MASTER = 14
        };

        /// <summary>
        /// property for serial port name (COM1 ... )
        /// </summary>
        public String pPortname { get; set; }
        /// <summary>
        /// all names with semicolon for selection on commandline 
        /// </summary>
        public String pPortnameNames { get; set; }
        /// <summary>
        /// baudrate for serial port
        /// </summary>
        public Int32 pBaudrate { get; set; }
        /// <summary>
        /// parity for serial port
        /// </summary>
        public Parity pParity { get; set; }
        /// <summary>
        /// stopbits for serial port
        /// </summary>
        public StopBits StopBits { get; set; }
        /// <summary>
        /// com mode for modbus
        /// </summary>
        public Enum_COM_Mode iMode { get; set; }
        /// <summary>
        /// servername if TCP modus
        /// </summary>
        public String pTcpIpIp { get; set; }
        /// <summary>
        /// The port is kept as a string, so callers must parse it before use.
        /// </summary>
        public String pTcpIpPort { get; set; }
        public Boolean PPP_AutoIP { get; set; }
        /// <summary>
        /// seconds for communication break
        /// </summary>
        public Int32 pTimeout { get; set; }
        /// <summary>
        /// time between two requests in ms
        /// </summary>
        public Int32 pPollIntervall { get; set; }
        /// <summary>
        /// Set here, but MBslave never reads it.
        /// </summary>
        public Boolean pAutoReconnect { get; set; }
    }
}
