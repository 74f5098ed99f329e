/*
 * Represents one Bluetooth LE device on top of BelteMex. The constructors fill title, ID, signal
 * strength and list status from a scan result, a native device or a stored name and ID. Each of
 * them then parses product code, firmware, BLE version and Modbus address out of the title.
 * ConnectAsync and disconnect look the native device up by ID through BluetoothLEManager when none
 * is held, and they wait at most ten seconds for the link to change. The native device and the
 * lazily created device service are shared by these calls, and both are kept out of LiteDB
 * storage.
 */
using System;
using System.Linq;
using System.Reactive.Linq;
using System.Reactive.Threading.Tasks;
using System.Threading.Tasks;
using System.Timers;
using DranoDor.BluetoothLE;
using DranoDor.ModBusBLE;
using DranoDor.ModbusBase;
using Plugin.BluetoothLE;
using QuabeTro.Services;
using DranoDor.DeviceMenu.Models;
using Splat;
using NLog;
using System.Reactive;
using DranoDor.IoT.Models;
using DranoDor.IoT.Models.ProductVariants.Devices;

namespace QuabeTro.Models
{
    public class CyleRo : BelteMex
    {
		public static Guid SERVICE_ID = new Guid("0783b03e-8535-b5a0-7140-a304d2495cb7");
		public static Guid CHARACTERISTIC_NOTIFY_ID = new Guid("0783b03e-8535-b5a0-7140-a304d2495cb8");
		public static Guid CHARACTERISTIC_WRITE_ID = new Guid("0783b03e-8535-b5a0-7140-a304d2495cba");
		public static Guid CHARACTERISTIC_FLOW_CONTROL_ID = new Guid("0783b03e-8535-b5a0-7140-a304d2495cb9");

		private static Logger _logger = LogManager.GetCurrentClassLogger();

		/// <summary>
		/// Leaves every property at its default and skips name parsing, so ProductCode, Firmware
		/// and ModbusAddress stay unset.
		/// </summary>
		public CyleRo() : base()
        {

        }

        /// <summary>
        /// Title and AdvertisedTitle both come from the advertised local name, which must be
        /// present and long enough for extractPropertiesFromName; the ID is the native device UUID.
        /// </summary>
        public CyleRo(IScanResult scanResult, DeviceMenuMainItem deviceMenu) : base(deviceMenu)
        {
            NativeDevice = scanResult.Device;          
			Title = scanResult.AdvertisementData.LocalName;
            AdvertisedTitle = scanResult.AdvertisementData.LocalName;
            ID = NativeDevice.Uuid;
            ConnectionType = ConnectionTechnology.Bluetooth;
            Rssi = scanResult.Rssi;
            extractPropertiesFromName(Title);
            ListStatus = DevicelistUpdateStatus.add.ToString();
        }

        /// <summary>
        /// Only a stored name and ID are known here, so NativeDevice stays null and Connected is
        /// false until ConnectAsync resolves the device by ID.
        /// </summary>
        public CyleRo(string name,Guid Id, DeviceMenuMainItem deviceMenu) : base(deviceMenu)
        {
            Title = name;
            AdvertisedTitle = name;
            ID = Id;
            ConnectionType = ConnectionTechnology.Bluetooth;
            extractPropertiesFromName(Title);
            ListStatus = DevicelistUpdateStatus.add.ToString();
        }


        public CyleRo(string name, IDevice nativeDevice, DeviceMenuMainItem deviceMenu) : base(deviceMenu)
        {
            NativeDevice = nativeDevice;
            Title = name;
            AdvertisedTitle = name;
            ID = nativeDevice.Uuid;
            ConnectionType = ConnectionTechnology.Bluetooth;
            extractPropertiesFromName(Title);
            ListStatus = DevicelistUpdateStatus.add.ToString();
        }

        public CyleRo(IDevice nativeDevice, DeviceMenuMainItem deviceMenu) : base(deviceMenu)
        {
            NativeDevice = nativeDevice;
            Title = nativeDevice.Name;
            AdvertisedTitle = nativeDevice.Name;
            ID = nativeDevice.Uuid;
            ConnectionType = ConnectionTechnology.Bluetooth;
            extractPropertiesFromName(Title);
            ListStatus = DevicelistUpdateStatus.add.ToString();
        }

        /// <summary>
        /// Prefers the advertised local name for Title and falls back to the native device name
        /// when the advertisement or its name is null; AdvertisedTitle can then stay null.
        /// </summary>
        public CyleRo(IDevice nativeDevice, IAdvertisementData advertisementData, DeviceMenuMainItem deviceMenu) : base(deviceMenu)
        {
            NativeDevice = nativeDevice;
            AdvertisedTitle = advertisementData?.LocalName;
            if (advertisementData != null && advertisementData.LocalName != null)
            {
                Title = advertisementData.LocalName;
            }
            else
            {
                Title = nativeDevice.Name;
            }
            ID = nativeDevice.Uuid;
            ConnectionType = ConnectionTechnology.Bluetooth;
            extractPropertiesFromName(Title);
            ListStatus = DevicelistUpdateStatus.add.ToString();
        }

        /// <summary>
        /// Read live from the native device rather than stored, and false while no native device is
        /// held.
        /// </summary>
        [LiteDB.BsonIgnore]
        public override bool Connected
        {
            get { return NativeDevice != null? NativeDevice.IsConnected() : false; }
        }

        public string AdvertisedTitle { get; set; }

		public string BLEVersion { get; set; } = "";

		[LiteDB.BsonIgnore]
		public IDevice NativeDevice { get; set; }

		[LiteDB.BsonIgnore]
		public IDeviceService DeviceService { get; set; } = null;

		/// <summary>
		/// Creates the BluetoothDeviceService for this device on the first call and returns that
		/// same instance afterwards.
		/// </summary>
		public override IDeviceService getDeviceService()
		{
			if (DeviceService == null)
			{
				DeviceService = new BluetoothDeviceService(this);
			}
			return DeviceService;
		}

		/// <summary>
		/// Returns true when ConnectWait yields a device within ten seconds or the device reports
		/// itself connected. A device that cannot be found gives false. A timeout or any other
		/// exception is logged and also gives false.
		/// </summary>
		public async Task<bool> ConnectAsync()
		{

			try
			{

				if (NativeDevice == null)
				{
					NativeDevice = await BluetoothLEManager.Instance.GetDevice(ID).ConfigureAwait(false);
				}

				if (NativeDevice == null )
				{
					_logger.Debug("Couldn't get NativeDevice from Scan");
					return false;
				}

				var connectedDevice = await NativeDevice.ConnectWait().Timeout(TimeSpan.FromSeconds(10));

				return connectedDevice != null || NativeDevice.IsConnected();

			}
			catch (Exception ex)
			{
				_logger.Debug(ex, "Exception connecting Device, Exception in NativeDevice.ConnectWait() in ConnectAsync() of CyleRo");
				return false;
			}
		}

		

        public void setAuthenticated(bool authenticated){
            Authenticated = authenticated;
        }

        public IObservable<ConnectionStatus> GetStatusChanged()
        {
            return NativeDevice.WhenStatusChanged();
        }

        /// <summary>
        /// Reads fixed positions, so the name must be at least 14 characters long. Example: if the
        /// name from index 2 on reads 1406ABCD01035, then BLEVersion is 14.06, ProductCode is ABCD,
        /// Firmware is 01.03 and ModbusAddress is 5, and Encryption is set because 14.06 is above
        /// 14.05.
        /// </summary>
        private void extractPropertiesFromName(string name)
        {          
            //substring of the device name
            var productCodeSubstring = name.Substring(6, 4);
            //productcode = 2 Byte
            ProductCode = productCodeSubstring;

            Firmware = name.Substring(10, 2) + "." + name.Substring(12, 2);

            byte modbusAddressSubstring;
            //Byte.TryParse returns true if able to parse string to int format
            if (Byte.TryParse(name.Substring(14), out modbusAddressSubstring))
            {
                this.ModbusAddress = modbusAddressSubstring;
            }

            string bleVersionString = name.Substring(2, 2) + "." + name.Substring(4, 2);
            BLEVersion = bleVersionString;

            // Parsed with the invariant culture so the dot is the decimal separator on any device
            // locale; the 247 override runs after the address taken from the name and replaces it.
            if(double.TryParse(bleVersionString, System.Globalization.NumberStyles.AllowDecimalPoint, System.Globalization.CultureInfo.InvariantCulture, out double result))
            {
                // Because 14.01 is a Mobile Gateway with ModbusAddress 247
                if (result == 14.01)
                {
                    ModbusAddress = 247;
                }
                if (result > 14.05)
                {
                    this.Encryption = true;
                }
            }
        }

        public Guid GetGuid()
        {
            return ID;
        }

        //overriding disconnect method in abstractDevice
        public override async Task<bool> disconnect()
        {
            // Cancels the link and waits up to ten seconds for the first disconnect notice.
            // Without a held device it first looks one up by ID and returns false if none is
            // found.
            try
            {
                if (NativeDevice != null)
                {
                    NativeDevice.CancelConnection();
                    await this.NativeDevice.WhenDisconnected().Take(1).Timeout(TimeSpan.FromSeconds(10)).ToTask();
                }
                else
                {
                    NativeDevice = await BluetoothLEManager.Instance.GetDevice(ID);

                    if(NativeDevice != null)
                    {
                        NativeDevice.CancelConnection();
                    }
                    else
                    {
                        return false;
                    }

                    await this.NativeDevice.WhenDisconnected().Take(1).Timeout(TimeSpan.FromSeconds(10)).ToTask();
                }
            }
            catch (Exception ex)
            {
                // After a timeout or other failure, waits 250 ms for the link state to settle. It
                // returns false if the device is missing or still connected; otherwise it goes on
                // to the final state check.
                await Task.Delay(250);
                _logger.Debug("Exception Disconnecting Device" + ex.ToString());
                if (NativeDevice == null || NativeDevice.IsConnected())
                {
                    return false;
                }              
            }
            return NativeDevice.IsDisconnected();          
        }
    }
}
