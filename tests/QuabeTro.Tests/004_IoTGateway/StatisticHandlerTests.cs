using System.Collections.Generic;
using System.Linq;
using System.Threading;
using DranoDor.IoT.Gateway.Models;
using DranoDor.IoT.Gateway.StatistikHandler;
using DranoDor.IoT.Models.Settings;
using DranoDor.IoT.Models.Shared;
using DranoDor.ModbusBase.Universal;
using Xunit;

namespace QuabeTro.Tests.IoTGateway
{
    public class StatisticHandlerTests
    {
        private readonly HandlerDevice fan = new HandlerDevice { Address = 1 };

        private static ModbusData Register(ushort value)
        {
            return new ModbusData { Address = 1, FunctionCode = 4, StartAdress = 10, Values = new[] { value } };
        }

        private static SettingPublishStatisticCategory Category(string name, double? min, double? max)
        {
            return new SettingPublishStatisticCategory { Name = name, Min = min, Max = max };
        }

        private static SettingPublishStatisticItem Item(string name, int startBit = 0, int stopBit = 15, params SettingPublishStatisticCategory[] categories)
        {
            return new SettingPublishStatisticItem { Name = name, Sensor = GatewayRig.Sensor(name, 10, startBit: startBit, stopBit: stopBit), Categories = categories.ToList() };
        }

        [Fact]
        public void BitCounterCountsRisesAndBitTimerTheTimeABitIsSet()
        {
            // Bit 0 over 0,3,3,0,1,2 is 0,1,1,0,1,0, so it rises twice. Bit 1 is 0,1,1,0,0,1: set
            // across two 30 ms steps, about 0.06 s.
            var counter = new StatisticHandlerBitCounter(fan, Item("Starts", stopBit: 0), null);
            var timer = new StatisticHandlerBitTimer(fan, Item("Derating", 1, 1), null);
            foreach (ushort value in new ushort[] { 0, 3, 3, 0, 1, 2 })
            {
                counter.handle(Register(value));
                timer.handle(Register(value));
                // Lets the bit timer build up a measurable time between readings.
                Thread.Sleep(30);
            }

            Assert.Equal(2.0, counter.Values["Starts"].Value);
            // The timer value is in seconds.
            Assert.InRange(timer.Values["Derating"].Value, 0.05, 1);
            var device = new Device("fan1");
            counter.fillMeasurement(device, null);
            Assert.Equal(("Starts", 2.0), (device.Measurement.Sensors[0].Name, device.Measurement.Sensors[0].Value));
        }

        [Fact]
        public void BitCounterNamedApartFromItsSensorPublishesItsCount()
        {
            var item = Item("StartCount", stopBit: 0);
            item.Name = "Starts";
            var counter = new StatisticHandlerBitCounter(fan, item, null);
            counter.handle(Register(1));

            var device = new Device("fan1");
            counter.fillMeasurement(device, null);
            // The count is published under the sensor's name, not the item's.
            Assert.Equal(("StartCount", 1.0), (device.Measurement.Sensors[0].Name, device.Measurement.Sensors[0].Value));
        }

        [Fact]
        public void TimersAddTheTimeSpentInTheCategoryOfTheValue()
        {
            var absolute = new StatisticHandlerTimerAbsolute(fan, Item("Speed", categories: new[] { Category("Slow", null, 1000), Category("Fast", 1000, null) }), null);
            var percentage = Item("Power", categories: new[] { Category("Low", 0, 50), Category("High", 50, 100) });
            percentage.ReferenceValue = new SettingPublishStatisticReferenceValue { Name = "PowerRef", Value = 3000 };
            var relative = new StatisticHandlerTimerPercentage(fan, percentage, null);
            // The 50 ms since the handlers were made is added to the category of the next reading.
            Thread.Sleep(50);
            absolute.handle(Register(1500));
            relative.handle(Register(1500));

            // A reading of 1500 is at or above 1000, so the time goes to Fast. The item's own name
            // holds the last reading.
            Assert.Equal((0.0, 1500.0), (absolute.Values["Slow"].Value, absolute.Values["Speed"].Value));
            Assert.InRange(absolute.Values["Fast"].Value, 0.04, 1);
            // 1500 of the reference 3000 is 50%. At the boundary it counts as High, not Low.
            Assert.Equal((0.0, 50.0), (relative.Values["Low"].Value, relative.Values["Power"].Value));
            Assert.InRange(relative.Values["High"].Value, 0.04, 1);
            var device = new Device("fan1");
            absolute.fillMeasurement(device, null);
            // Sensors in the group keep the order of the categories.
            Assert.Equal(new[] { "Slow", "Fast" }, device.Measurement.SensorGroups.Single(g => g.Name == "Speed").Sensors.Select(s => s.Name));
        }

        [Fact]
        public void RefSpectrumPublishesTheSavedCategories()
        {
            var item = Item("Vibration", categories: new[] { Category("V2", null, 2), Category("V2_", 2, null) });
            var save = new HandlerStatisticSaveItem { Name = "statistic" };
            save.Items.Add(new HandlerStatisticSaveItemStatistic { Name = "Vibration", Sensors = { new HandlerSensorValue("V2_") { Value = 7 } } });
            var spectrum = new StatisticHandlerRefSpectrum(fan, item, save);
            spectrum.handle(Register(5));

            var device = new Device("fan1");
            spectrum.fillMeasurement(device, null);
            var values = GatewayRig.Values(device.Measurement.SensorGroups.Single().Sensors);
            // The reading of 5 falls in V2_, yet V2_ stays at the saved 7. V2, which has no saved
            // value, is 0.
            Assert.Equal(new Dictionary<string, double> { ["V2"] = 0, ["V2_"] = 7 }, values);
        }
    }
}
