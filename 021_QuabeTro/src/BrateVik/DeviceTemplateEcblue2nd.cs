/*
 * Builds the configuration a gateway uses for one device type: how to poll it, which values to
 * publish as telemetry and which statistics to accumulate. DeviceSetting supplies one read request
 * covering registers 0 to 61, plus two publish entries named "telemetry" and "statistic".
 * PublishSetting and StatisticSetting return items carrying those same names, so the three results
 * line up by name. PublishSetting maps registers of the polled block to scaled sensor values.
 * StatisticSetting defines time histograms, per-bit counters and bit timers over the same
 * registers, building the fault counters through getBitCount.
 */
using System;
using System.Collections.Generic;
using DranoDor.IoT.Gateway.Models;
using DranoDor.IoT.Models.Settings;

namespace QuabeTro.BrateVik
{
    /// <summary>
    /// Every override builds and returns new objects on each call, so a caller can change a
    /// returned setting without affecting later calls.
    /// </summary>
    public class DeviceTemplateEcblue2nd : DeviceTemplate
    {
        public DeviceTemplateEcblue2nd()
        {
            Name = "ECblue 2nd Edition";
            // TimerAndBitCount matches the kinds of statistics StatisticSetting defines: timer
            // histograms plus bitCounter items.
            this.STATISTIC_MODE = STATISTIC_MODE.TimerAndBitCount;
        }

        /// <summary>
        /// The setter is private and only the constructor assigns it, so the mode stays the same
        /// for the life of the instance.
        /// </summary>
        public STATISTIC_MODE STATISTIC_MODE { get; private set; }
        public string ProductVariant { get; set; }

        /// <summary>
        /// Address is written both to the device setting and to its read request, so the request
        /// targets the same device address. DeviceId is passed through unchanged.
        /// </summary>
        public override SettingPublishDevice DeviceSetting(byte Address, string DeviceId)
        {
            var inOut = new SettingPublishDevice();
            inOut.Address = Address;
            inOut.DeviceId = DeviceId;
            // IotHub is read from the global singleton on every call, so the variant reflects the
            // setting at call time. "dev" leaves ProductVariant at whatever SettingPublishDevice
            // starts it with. Any other value gets the same variant as "prod", including null,
            // since a null string matches no case label and falls to default.
            switch (GlobalSettings.Instance.IotHub)
            {
                case "test":
                    inOut.ProductVariant = "ZA-2ndAxial";
                    break;
                case "prod":
                    inOut.ProductVariant = "116144";
                    break;
                case "dev":
                    break;
                default:
                    inOut.ProductVariant = "116144";
                    break;
            }
            // One block read with function code 4, starting at register 0 and covering 62
            // registers, so registers 0 to 61. Every telemetry sensor in PublishSetting lies
            // inside that span: the highest is VibrationVelocityZH01 at 61, and the two-register
            // OperatingTime uses 38 and 39. A Count below 62 would leave the vibration registers
            // outside the request.
            inOut.Requests.Add(new SettingPublishDeviceRequest { Address = Address, StartAddress = 0x0000, Count = 62, FunctionCode = 4, SubFunctionCode = 0x0000 });
            var inOutPub1 = new SettingPublishDevicePublish { DoPublish = true, Name = "telemetry", PublishInterval = 1000 };
            var inOutPub2 = new SettingPublishDevicePublish { DoPublish = true, Name = "statistic", PublishInterval = 1000 };
            // The statistic entry goes into Statistics and the telemetry entry into Publish. These
            // are separate lists, so the order of the two Add calls does not matter.
            inOut.Statistics.Add(inOutPub2);
            inOut.Publish.Add(inOutPub1);
            return inOut;
        }

        public override SettingPublishItem PublishSetting()
        {
            // Divisor and Decimals scale the raw register value. MotorCurrent: raw 1234 / 100 =
            // 12.34 A. InputE1: raw 16384 / 327.67 ≈ 50.0015, shown as 50 %. MainsVoltage: raw 566
            // / 1.414 ≈ 400.3, shown as 400 V. Sensors with Length 2 and bits 0 to 31 span two
            // consecutive registers, so Warning covers registers 10–11 and Error covers 12–13.
            return new SettingPublishItem()
            {
                Type = "telemetry",
                Name = "telemetry",
                Sensor =
                {
                    new SettingPublishSensor{Name="Speed", RegisterAddress=14, Length=1, StartBit=0, StopBit=15, Unit="rpm", Decimals=0, Divisor=1, FunctionCode=4 },
                    new SettingPublishSensor{Name="MotorCurrent", RegisterAddress=15, Length=1, StartBit=0, StopBit=15, Unit="A", Decimals=2, Divisor=100, FunctionCode=4 },
                    new SettingPublishSensor{Name="DcLinkVoltage", RegisterAddress=20, Length=1, StartBit=0, StopBit=15, Unit="V", Decimals=0, Divisor=1, FunctionCode=4 },
                    new SettingPublishSensor{Name="MainsVoltage", RegisterAddress=21, Length=1, StartBit=0, StopBit=15, Unit="V", Decimals=0, Divisor=1.414, FunctionCode=4 },
                    new SettingPublishSensor{Name="TemperatureIGBT", RegisterAddress=22, Length=1, StartBit=0, StopBit=15, Unit="°C", Decimals=1, Divisor=10, FunctionCode=4 },
                    new SettingPublishSensor{Name="TemperatureInside", RegisterAddress=23, Length=1, StartBit=0, StopBit=15, Unit="°C", Decimals=1, Divisor=10, FunctionCode=4 },
                    new SettingPublishSensor{Name="PowerInput", RegisterAddress=33, Length=1, StartBit=0, StopBit=15, Unit="W", Decimals=0, Divisor=1, FunctionCode=4 },
                    new SettingPublishSensor{Name="Warning", RegisterAddress=10, Length=2, StartBit=0, StopBit=31, Unit="", Decimals=0, Divisor=1, FunctionCode=4 },
                    new SettingPublishSensor{Name="Error", RegisterAddress=12, Length=2, StartBit=0, StopBit=31, Unit="", Decimals=0, Divisor=1, FunctionCode=4 },
                    new SettingPublishSensor{Name="Modulation", RegisterAddress=27, Length=1, StartBit=0, StopBit=15, Unit="", Decimals=0, Divisor=1, FunctionCode=4 },
                    new SettingPublishSensor{Name="OperatingTime", RegisterAddress=38, Length=2, StartBit=0, StopBit=31, Unit="s", Decimals=0, Divisor=1, FunctionCode=4 },
                    new SettingPublishSensor{Name="RemainingLifeTime", RegisterAddress=50, Length=1, StartBit=0, StopBit=15, Unit="", Decimals=0, Divisor=1, FunctionCode=4 },
                    new SettingPublishSensor{Name="VibrationVelocityXH01", RegisterAddress=59, Length=1, StartBit=0, StopBit=15, Unit="mm/s", Decimals=2, Divisor=100, FunctionCode=4 },
                    new SettingPublishSensor{Name="VibrationVelocityYH01", RegisterAddress=60, Length=1, StartBit=0, StopBit=15, Unit="mm/s", Decimals=2, Divisor=100, FunctionCode=4 },
                    new SettingPublishSensor{Name="VibrationVelocityZH01", RegisterAddress=61, Length=1, StartBit=0, StopBit=15, Unit="mm/s", Decimals=2, Divisor=100, FunctionCode=4 },
                    new SettingPublishSensor{Name="AccessLevel", RegisterAddress=49, Length=1, StartBit=0, StopBit=15, Unit="", Decimals=0, Divisor=1, FunctionCode=4 },
                    new SettingPublishSensor{Name="InputE1", RegisterAddress=26, Length=1, StartBit=0, StopBit=15, Unit="%", Decimals=0, Divisor=327.67, FunctionCode=4 },
                    new SettingPublishSensor{Name="MotorInstallationPosition", RegisterAddress=55, Length=1, StartBit=0, StopBit=15, Unit="", Decimals=0, Divisor=1, FunctionCode=4 }
                }
            };
        }

        /// <summary>
        /// Mode is "file". The result holds nine items in Statistics: five banded histograms,
        /// Speed, two bit timers and a start counter. It also holds one group of fault counters in
        /// StatisticGroups.
        /// </summary>
        public override SettingPublishStatistic StatisticSetting()
        {
            var result = new SettingPublishStatistic()
            {
                Type = "statistic",
                Name = "statistic",
                Mode = "file"
            };

            // Statistic sensors carry FunctionCode 0x05, whereas the telemetry sensors and the
            // poll request use 4. timerAbsolute bands the scaled reading itself in °C across nine
            // bands. The first band has only Max = 60 and the last only Min = 110, so both ends
            // are open and there is no gap between them. Neighbouring bands share edges, so which
            // band takes a value exactly on 60 is left to the code that evaluates categories.
            // Example: raw 725 / 10 = 72.5 °C falls in TempIn70_80.
            result.Statistics.Add(new SettingPublishStatisticItem
            {
                Function = "timerAbsolute",
                Name = "TemperatureInside",
                Sensor = new SettingPublishSensor { Name = "TemperatureInside", Decimals = 1, Divisor = 10.0, StartBit = 0, StopBit = 15, FunctionCode = 0x05, RegisterAddress = 23, Unit = "°C" },
                Categories = new List<SettingPublishStatisticCategory>
                 {
                     new SettingPublishStatisticCategory{ Name = "TempIn60", Max = 60 },
                     new SettingPublishStatisticCategory{ Name = "TempIn60_70", Min = 60, Max = 70 },
                     new SettingPublishStatisticCategory{Name = "TempIn70_80", Min = 70, Max = 80 },
                     new SettingPublishStatisticCategory{ Name = "TempIn80_90", Min = 80, Max = 90 },
                     new SettingPublishStatisticCategory{ Name = "TempIn90_95", Min = 90, Max = 95 },
                     new SettingPublishStatisticCategory{ Name = "TempIn95_100", Min = 95, Max = 100 },
                     new SettingPublishStatisticCategory{ Name = "TempIn100_105", Min = 100, Max = 105 },
                     new SettingPublishStatisticCategory{ Name = "TempIn105_110", Min = 105, Max = 110 },
                     new SettingPublishStatisticCategory{ Name = "TempIn110", Min = 110 }
                 }

            });
            // Same bands as TemperatureInside, applied to register 22. The category names are
            // prefixed TempIgbt so the two histograms keep distinct names.
            result.Statistics.Add(new SettingPublishStatisticItem
            {
                Function = "timerAbsolute",
                Name = "TemperatureIGBT",
                Sensor = new SettingPublishSensor { Name = "TemperatureIGBT", Decimals = 1, Divisor = 10.0, StartBit = 0, StopBit = 15, FunctionCode = 0x05, RegisterAddress = 22, Unit = "°C" },
                Categories = new List<SettingPublishStatisticCategory>
                 {
                     new SettingPublishStatisticCategory{ Name = "TempIgbt60",  Max = 60 },
                     new SettingPublishStatisticCategory{ Name = "TempIgbt60_70",           Min = 60, Max = 70 },
                    new SettingPublishStatisticCategory{Name = "TempIgbt70_80",           Min = 70, Max = 80 },
                    new SettingPublishStatisticCategory{Name = "TempIgbt80_90",           Min = 80, Max = 90 },
                    new SettingPublishStatisticCategory{Name = "TempIgbt90_95",           Min = 90, Max = 95 },
                    new SettingPublishStatisticCategory{Name = "TempIgbt95_100",          Min = 95, Max = 100 },
                    new SettingPublishStatisticCategory{Name = "TempIgbt100_105",       Min = 100, Max = 105 },
                    new SettingPublishStatisticCategory{Name = "TempIgbt105_110",       Min = 105, Max = 110 },
                    new SettingPublishStatisticCategory{Name = "TempIgbt110",           Min = 110 }
                 }

            });
            // timerPercentage with a ReferenceValue has ten closed bands from 0 to 100 and, unlike
            // the temperature items, no open-ended band. If readings are taken as a share of the
            // 3000 W reference, 1650 W is 55 % and lands in PowerInput50_60. A reading above the
            // reference would exceed the last band's Max of 100.
            result.Statistics.Add(new SettingPublishStatisticItem
            {
                Function = "timerPercentage",
                Name = "PowerInput",
                ReferenceValue = new SettingPublishStatisticReferenceValue { Name = "PowerInputRef", Unit = "W", Value = 3000 },
                Sensor = new SettingPublishSensor { Name = "PowerInput", Decimals = 0, Divisor = 1.0, StartBit = 0, StopBit = 15, FunctionCode = 0x05, RegisterAddress = 33, Unit = "W" },
                Categories = new List<SettingPublishStatisticCategory>
                 {
                     new SettingPublishStatisticCategory{ Name = "PowerInput0_10",    Min = 0,     Max= 10 },
                     new SettingPublishStatisticCategory{ Name = "PowerInput10_20", Min = 10,     Max= 20 },
                     new SettingPublishStatisticCategory{ Name = "PowerInput20_30", Min = 20,     Max= 30 },
                     new SettingPublishStatisticCategory{ Name = "PowerInput30_40", Min = 30,     Max= 40 },
                     new SettingPublishStatisticCategory{ Name = "PowerInput40_50", Min = 40,     Max= 50 },
                     new SettingPublishStatisticCategory{ Name = "PowerInput50_60", Min = 50,     Max= 60 },
                     new SettingPublishStatisticCategory{ Name = "PowerInput60_70", Min = 60,     Max= 70 },
                     new SettingPublishStatisticCategory{ Name = "PowerInput70_80", Min = 70,     Max= 80 },
                     new SettingPublishStatisticCategory{ Name = "PowerInput80_90", Min = 80,     Max= 90 },
                     new SettingPublishStatisticCategory{ Name = "PowerInput90_100", Min = 90,     Max= 100 }
                 }

            });
            // Uses the same divisor 1.414 as the MainsVoltage telemetry sensor, against a 550 V
            // reference. Raw 566 gives about 400.3 V, which is roughly 72.8 % of 550 and falls in
            // band MainsVoltage70_80.
            result.Statistics.Add(new SettingPublishStatisticItem
            {
                Function = "timerPercentage",
                Name = "MainsVoltage",
                Sensor = new SettingPublishSensor { Name = "MainsVoltage", Decimals = 0, Divisor = 1.414, StartBit = 0, StopBit = 15, FunctionCode = 0x05, RegisterAddress = 21, Unit = "V" },
                ReferenceValue = new SettingPublishStatisticReferenceValue { Name = "MainsVoltageRef", Unit = "V", Value = 550 },
                Categories = new List<SettingPublishStatisticCategory>
                 {
                     new SettingPublishStatisticCategory{ Name = "MainsVoltage0_10",    Min = 0,     Max= 10 },
                     new SettingPublishStatisticCategory{ Name = "MainsVoltage10_20", Min = 10,     Max= 20 },
                     new SettingPublishStatisticCategory{ Name = "MainsVoltage20_30", Min = 20,     Max= 30 },
                     new SettingPublishStatisticCategory{ Name = "MainsVoltage30_40", Min = 30,     Max= 40 },
                     new SettingPublishStatisticCategory{ Name = "MainsVoltage40_50", Min = 40,     Max= 50 },
                     new SettingPublishStatisticCategory{ Name = "MainsVoltage50_60", Min = 50,     Max= 60 },
                     new SettingPublishStatisticCategory{ Name = "MainsVoltage60_70", Min = 60,     Max= 70 },
                     new SettingPublishStatisticCategory{ Name = "MainsVoltage70_80", Min = 70,     Max= 80 },
                     new SettingPublishStatisticCategory{ Name = "MainsVoltage80_90", Min = 80,     Max= 90 },
                     new SettingPublishStatisticCategory{ Name = "MainsVoltage90_100", Min = 90,     Max= 100 }
                 }

            });
            // The DC link reading is unscaled (divisor 1.0) and measured against a 1000 V
            // reference. For example, 620 V is 62 %, band DcLink60_70.
            result.Statistics.Add(new SettingPublishStatisticItem
            {
                Function = "timerPercentage",
                Name = "DcLinkVoltage",
                Sensor = new SettingPublishSensor { Name = "DcLinkVoltage", Decimals = 0, Divisor = 1.0, StartBit = 0, StopBit = 15, FunctionCode = 0x05, RegisterAddress = 20, Unit = "V" },
                ReferenceValue = new SettingPublishStatisticReferenceValue { Name = "DcLinkRef", Unit = "V", Value = 1000 },
                Categories = new List<SettingPublishStatisticCategory>
                 {
                     new SettingPublishStatisticCategory{ Name = "DcLink0_10",    Min = 0,     Max= 10 },
                     new SettingPublishStatisticCategory{ Name = "DcLink10_20",    Min = 10,     Max= 20 },
                     new SettingPublishStatisticCategory{ Name = "DcLink20_30",    Min = 20,     Max= 30 },
                     new SettingPublishStatisticCategory{ Name = "DcLink30_40",    Min = 30,     Max= 40 },
                     new SettingPublishStatisticCategory{ Name = "DcLink40_50",    Min = 40,     Max= 50 },
                     new SettingPublishStatisticCategory{ Name = "DcLink50_60",    Min = 50,     Max= 60 },
                     new SettingPublishStatisticCategory{ Name = "DcLink60_70",    Min = 60,     Max= 70 },
                     new SettingPublishStatisticCategory{ Name = "DcLink70_80",    Min = 70,     Max= 80 },
                     new SettingPublishStatisticCategory{ Name = "DcLink80_90",    Min = 80,     Max= 90 },
                     new SettingPublishStatisticCategory{ Name = "DcLink90_100",    Min = 90,     Max= 100 }
                 }

            });

            // The per-bit fault counters are collected in this named group, which goes into
            // StatisticGroups rather than into the flat Statistics list.
            var statisticGroup = new SettingPublishStatisticGroup()
            {
                Name = "ErrorCounter",
                Statistics = new List<SettingPublishStatisticItem>()
            };

            // Register 0x0C is 12, the first word of the two-register Error telemetry value. Each
            // of its 16 bits, 0 through 15, gets its own counter.
            statisticGroup.Statistics.Add(getBitCount("IgbtFault", 0x0C, 0));
            statisticGroup.Statistics.Add(getBitCount("E2GFault", 0x0C, 1));
            statisticGroup.Statistics.Add(getBitCount("OverVoltageDcLinkFault", 0x0C, 2));
            statisticGroup.Statistics.Add(getBitCount("UnderVoltageDcLinkFault", 0x0C, 3));
            statisticGroup.Statistics.Add(getBitCount("OverVoltageSupplyFault", 0x0C, 4));
            statisticGroup.Statistics.Add(getBitCount("UnderVoltageSupplyFault", 0x0C, 5));
            statisticGroup.Statistics.Add(getBitCount("PhaseFault", 0x0C, 6));
            statisticGroup.Statistics.Add(getBitCount("TbFault", 0x0C, 7));
            statisticGroup.Statistics.Add(getBitCount("HallSensorFault", 0x0C, 8));
            statisticGroup.Statistics.Add(getBitCount("MotorBlockedFault", 0x0C, 9));
            statisticGroup.Statistics.Add(getBitCount("PeakCurrentFault", 0x0C, 10));
            statisticGroup.Statistics.Add(getBitCount("SineFilterFault", 0x0C, 11));
            statisticGroup.Statistics.Add(getBitCount("UlShutdownFault", 0x0C, 12));
            statisticGroup.Statistics.Add(getBitCount("TemperatureFault", 0x0C, 13));
            statisticGroup.Statistics.Add(getBitCount("MotorStartFault", 0x0C, 14));
            statisticGroup.Statistics.Add(getBitCount("CommunicationFault", 0x0C, 15));
            // Register 0x0D is 13, the second Error word. Only bits 8, 9 and 11 to 15 are counted,
            // so bits 0 to 7 and bit 10 of that word have no counter.
            statisticGroup.Statistics.Add(getBitCount("LimitFault", 0x0D, 8));
            statisticGroup.Statistics.Add(getBitCount("RotationalDirectionFault", 0x0D, 9));
            statisticGroup.Statistics.Add(getBitCount("LifeTimeFault", 0x0D, 11));
            statisticGroup.Statistics.Add(getBitCount("VibrationFault", 0x0D, 12));
            statisticGroup.Statistics.Add(getBitCount("AppSystemFault", 0x0D, 13));
            statisticGroup.Statistics.Add(getBitCount("McSystemFault", 0x0D, 14));
            statisticGroup.Statistics.Add(getBitCount("SrFailSafe", 0x0D, 15));
            // The group holds 23 counters: 16 from register 12 and 7 from register 13.
            result.StatisticGroups.Add(statisticGroup);


            // Speed is measured against a 3000 rpm reference with ten 10 % bands. For example,
            // 2250 rpm is 75 %, band Speed70_80. It is added after the group but goes into
            // Statistics, so it follows DcLinkVoltage in that list.
            result.Statistics.Add(new SettingPublishStatisticItem
            {
                Function = "timerPercentage",
                Name = "Speed",
                Sensor = new SettingPublishSensor { Name = "Speed", Decimals = 0, Divisor = 1.0, StartBit = 0, StopBit = 15, FunctionCode = 0x05, RegisterAddress = 14, Unit = "rpm" },
                ReferenceValue = new SettingPublishStatisticReferenceValue { Name = "SpeedRef", Value = 3000, Unit = "rpm" },
                Categories = new List<SettingPublishStatisticCategory>
                {
                    new SettingPublishStatisticCategory { Name = "Speed0_10", Min = 0, Max = 10 },
                    new SettingPublishStatisticCategory { Name = "Speed10_20", Min = 10, Max = 20 },
                    new SettingPublishStatisticCategory { Name = "Speed20_30", Min = 20, Max = 30 },
                    new SettingPublishStatisticCategory { Name = "Speed30_40", Min = 30, Max = 40 },
                    new SettingPublishStatisticCategory { Name = "Speed40_50", Min = 40, Max = 50 },
                    new SettingPublishStatisticCategory { Name = "Speed50_60", Min = 50, Max = 60 },
                    new SettingPublishStatisticCategory { Name = "Speed60_70", Min = 60, Max = 70 },
                    new SettingPublishStatisticCategory { Name = "Speed70_80", Min = 70, Max = 80 },
                    new SettingPublishStatisticCategory { Name = "Speed80_90", Min = 80, Max = 90 },
                    new SettingPublishStatisticCategory { Name = "Speed90_100", Min = 90, Max = 100 },
                }
            });

            // Register 0x0A is 10, the first word of the Warning telemetry value. bitTimer watches
            // a single bit, since StartBit equals StopBit; this item watches bit 1.
            result.Statistics.Add(new SettingPublishStatisticItem
            {
                Function = "bitTimer",
                Name = "TimeDerating",
                Sensor = new SettingPublishSensor { Name = "TimeDerating", Decimals = 0, Divisor = 1.0, FunctionCode = 0x05, RegisterAddress = 0x0A, StartBit = 1, StopBit = 1, Unit = "" },
            });

            // Same register 10 as TimeDerating, watching bit 5.
            result.Statistics.Add(new SettingPublishStatisticItem
            {
                Function = "bitTimer",
                Name = "TimeFireMode",
                Sensor = new SettingPublishSensor { Name = "TimeFireMode", Decimals = 0, Divisor = 1.0, FunctionCode = 0x05, RegisterAddress = 0x0A, StartBit = 5, StopBit = 5, Unit = "" },
            });
            // Uses the same bitCounter function that getBitCount produces, on bit 0 of register
            // 10. It is built inline because it belongs in Statistics rather than in the
            // ErrorCounter group.
            result.Statistics.Add(new SettingPublishStatisticItem
            {
                Function = "bitCounter",
                Name = "StartCount",
                Sensor = new SettingPublishSensor { Name = "StartCount", Decimals = 0, Divisor = 1.0, FunctionCode = 0x05, RegisterAddress = 0x0A, StartBit = 0, StopBit = 0, Unit = "" },
            });



            return result;


        }

        /// <summary>
        /// Builds a bitCounter item for one bit by setting StartBit and StopBit both to bit. Every
        /// call here passes a bit from 0 to 15, the range the one-register telemetry sensors cover.
        /// Name is used for both the item and its sensor, so counter and sensor names always match.
        /// </summary>
        private SettingPublishStatisticItem getBitCount(string Name, ushort add, int bit)
        {
            return new SettingPublishStatisticItem
            {
                Function = "bitCounter",
                Name = Name,
                Sensor = new SettingPublishSensor { Name = Name, Decimals = 0, Divisor = 1.0, FunctionCode = 0x05, RegisterAddress = add, StartBit = bit, StopBit = bit, Unit = "" },
            };
        }
    }
}
