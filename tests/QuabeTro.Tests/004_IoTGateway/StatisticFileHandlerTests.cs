using System.Collections.Generic;
using DranoDor.IoT.Gateway.Models;
using DranoDor.IoT.Gateway.StatistikHandler;
using DranoDor.IoT.Models.Settings;
using DranoDor.IoT.Models.Shared;
using DranoDor.ModbusBase.Universal;
using QuabeTro.Tests.LorneNix;
using Xunit;

namespace QuabeTro.Tests.IoTGateway
{
    public class StatisticFileHandlerTests
    {
        /// <summary>
        /// Header, then records of the groups internal temperature (1; band id 5: 42 h), uptime (8;
        /// StartCount, id 100: 9) and error count (9; IgbtFault, id 133: 3).
        /// </summary>
        private static byte[] OperationData()
        {
            byte[] file = new byte[256];
            file[1] = 3;
            Block.Seal(file, 0, 64);
            (file[64], file[64 + 9]) = (1, 42);
            (file[128], file[128 + 5 + 4 * 4]) = (8, 9);
            (file[192], file[192 + 5 + 5 * 2]) = (9, 3);
            for (int record = 64; record < 256; record += 64)
            {
                Block.Seal(file, record, 64);
            }
            return file;
        }

        private static SettingPublishStatisticItem Item(string name, params string[] categories)
        {
            var item = new SettingPublishStatisticItem { Name = name, Sensor = new SettingPublishSensor { Name = name, FunctionCode = 5 } };
            item.Categories = categories.Length == 0 ? null : new List<SettingPublishStatisticCategory>();
            foreach (string category in categories)
            {
                item.Categories.Add(new SettingPublishStatisticCategory { Name = category });
            }
            return item;
        }

        [Fact]
        public void OperationDataFileBecomesMeasurements()
        {
            var statistic = new SettingPublishStatistic { Name = "statistic", Mode = "file" };
            statistic.Statistics.AddRange(new[] { Item("TemperatureInside", "TempIn60", "TempIn60_70"), Item("StartCount"), Item("IgbtFault") });
            var fan = new HandlerDevice { Address = 1, Statistic = new() { new HandlerStatistic { name = "statistic", statisticItem = statistic } } };

            var handler = new StatisticFileHandler(fan, new ModbusData { Address = 1, FunctionCode = 5, SubFunctionCode = 100, Data = OperationData() });
            var device = new Device("fan1");
            foreach (var item in statistic.Statistics)
            {
                handler.fillMeasurement(device, null, item);
            }

            var temperature = Assert.Single(device.Measurement.SensorGroups);
            Assert.Equal(("TemperatureInside", "TempIn60_70", 42.0), (temperature.Name, Assert.Single(temperature.Sensors).Name, temperature.Sensors[0].Value));
            Assert.Equal(new Dictionary<string, double> { ["StartCount"] = 9, ["IgbtFault"] = 3 }, GatewayRig.Values(device.Measurement.Sensors));
        }

        [Fact]
        public void AFileWithoutAnUptimeGroupStillGivesTheErrorCounts()
        {
            var statistic = new SettingPublishStatistic { Name = "statistic", Mode = "file" };
            statistic.Statistics.Add(Item("IgbtFault"));
            var fan = new HandlerDevice { Address = 1, Statistic = new() { new HandlerStatistic { name = "statistic", statisticItem = statistic } } };
            byte[] file = OperationData();
            file[128] = 0; // the uptime record becomes an unavailable one

            var handler = new StatisticFileHandler(fan, new ModbusData { Address = 1, FunctionCode = 5, SubFunctionCode = 100, Data = file });

            Assert.Equal(3, handler.Values["IgbtFault"].Value);
        }
    }
}
