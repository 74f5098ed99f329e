using System;
using DranoDor.IoT.Gateway.Models;
using DranoDor.IoT.Models.Settings;
using DranoDor.ModbusBase.Universal;

namespace DranoDor.IoT.Gateway
{
    /// <summary>
    /// Reads a sensor's value out of a Modbus response.
    /// </summary>
    public static class SensorFunction
    {
        /// <summary>
        /// Whether the response holds the sensor: the same function code, the device's address and,
        /// for a register read, all the sensor's registers. A file response (function code 5) holds
        /// every sensor of its function code.
        /// </summary>
        public static bool sensorCheck(HandlerDevice device, SettingPublishSensor sensor, ModbusData data)
        {
            if (sensor == null || data == null || data.FunctionCode != sensor.FunctionCode || data.Address != device.Address)
            {
                return false;
            }
            return data.FunctionCode == 5
                || (sensor.RegisterAddress >= data.StartAdress && sensor.RegisterAddress + registers(sensor) <= data.StartAdress + data.Values.Length);
        }

        /// <summary>
        /// The sensor's value: one register, or two with the low word first for a 32-bit type or a
        /// Length of 2; its bits StartBit to StopBit, signed for INT16/INT32; divided by Divisor
        /// (unless 0) and rounded to Decimals. E.g. raw 565 with Divisor 1.414 and Decimals 0 gives
        /// 400.
        /// </summary>
        public static double formatSensor(ModbusData data, SettingPublishSensor sensor)
        {
            int index = sensor.RegisterAddress - data.StartAdress;
            long raw = data.Values[index];
            if (registers(sensor) == 2)
            {
                raw |= (long)data.Values[index + 1] << 16;
            }
            int bits = sensor.StopBit - sensor.StartBit + 1;
            raw = (raw >> sensor.StartBit) & ((1L << bits) - 1);
            bool signed = sensor.DataType == SettingPublishSensor.DATA_TYPE.INT16 || sensor.DataType == SettingPublishSensor.DATA_TYPE.INT32;
            if (signed && (raw & (1L << (bits - 1))) != 0)
            {
                raw -= 1L << bits;
            }
            double value = sensor.Divisor == 0 ? raw : raw / sensor.Divisor;
            return Math.Round(value, sensor.Decimals);
        }

        private static int registers(SettingPublishSensor sensor)
        {
            bool wide = sensor.Length >= 2 || sensor.DataType == SettingPublishSensor.DATA_TYPE.UINT32 || sensor.DataType == SettingPublishSensor.DATA_TYPE.INT32;
            return wide ? 2 : 1;
        }
    }

    /// <summary>
    /// A request of a device's setting as Modbus data for its worker.
    /// </summary>
    public class ModbusDataExtension : ModbusData
    {
        public ModbusDataExtension(SettingPublishDeviceRequest request)
        {
            Address = request.Address;
            FunctionCode = request.FunctionCode;
            SubFunctionCode = request.SubFunctionCode;
            StartAdress = request.StartAddress;
            Count = request.Count;
            FileNameFilter = request.FileNameFilter;
        }

        /// <summary>
        /// For a file request: the names of the files to read, e.g. "*.100".
        /// </summary>
        public string FileNameFilter { get; set; }
    }
}
