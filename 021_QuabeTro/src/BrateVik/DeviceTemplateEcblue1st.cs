/*
 * Describes one device type to the gateway as plain configuration objects, built fresh on every
 * call. The constructor sets the display name and picks CSV-file statistics. DeviceSetting gives
 * the device's address and id, one read request over registers 0 to 61, and two publish entries
 * named telemetry and statistic. PublishSetting lists the sensors decoded from those registers for
 * telemetry, and StatisticSetting pairs some of the same registers with value ranges, timers and
 * bit counters, so several sensor definitions appear twice and must stay in step. The only outside
 * state read is the global IotHub string used by DeviceSetting.
 */
using System;
using System.Collections.Generic;
using DranoDor.IoT.Gateway.Models;
using DranoDor.IoT.Models.Settings;

namespace QuabeTro.BrateVik
{
    /// <summary>
    /// Definition of the eC.biue 1st edition
    /// </summary>
    public class DeviceTemplateEcblue1st : DeviceTemplate
    {
        /// <summary>
        /// The base constructor runs first, so the two assignments below replace whatever it set
        /// for these members.
        /// </summary>
        public DeviceTemplateEcblue1st() : base()
        {
            Name = "ECblue 1st Edition";
            // Inside this class the simple name on the left binds to the property declared below,
            // which hides the base member, so this assignment sets that hiding property through
            // its private setter. The right side is fully qualified so that it names the enum type
            // rather than the property of the same name.
            STATISTIC_MODE = DranoDor.IoT.Gateway.Models.STATISTIC_MODE.FILE_CSV;
        }

        /// <summary>
        /// The "new" modifier hides the base STATISTIC_MODE member, so code holding this object as
        /// a DeviceTemplate reads the base value, which is its default, FILE_CSV, as well.
        /// </summary>
        public new STATISTIC_MODE STATISTIC_MODE { get; private set; }

        /// <summary>
        /// Builds the per-device entry. It copies Address and DeviceId onto a new
        /// SettingPublishDevice, chooses ProductVariant from the global IotHub string, then adds
        /// one read request and the telemetry and statistic publish entries. Neither argument is
        /// checked; both go straight to the setters.
        /// </summary>
        public override SettingPublishDevice DeviceSetting(byte Address, string DeviceId)
        {
            SettingPublishDevice settings = new SettingPublishDevice();
            settings.Address = Address;
            settings.DeviceId = DeviceId;
            // The match is exact and case-sensitive. Any hub string other than the three listed,
            // including null, takes the default branch and gets the same variant as prod.
            switch (GlobalSettings.Instance.IotHub)
            {
                case "test":
                    settings.ProductVariant = "OBREVAN-1stAxial";
                    break;
                case "prod":
                    settings.ProductVariant = "116144";
                    break;
                // The dev branch assigns nothing, so ProductVariant keeps whatever value a new
                // SettingPublishDevice starts with.
                case "dev":
                    break;
                default:
                    settings.ProductVariant = "116144";
                    break;
            }
            // Requests, Statistics and Publish are all filled through Add, so each list must
            // already exist on the new object. This single request starts at register 0 with Count
            // 62, covering registers 0 through 61 (0 + 62 - 1). The highest register any sensor in
            // PublishSetting or StatisticSetting uses is 61, for VibrationVelocityZH01, so a
            // sensor placed above 61 would fall outside this request. The request repeats the
            // device Address, so it targets the same device as the entry itself.
            settings.Requests.Add(new SettingPublishDeviceRequest()
            {
                Address = Address,
                StartAddress = 0,
                Count = 62,
                FunctionCode = 4,
                SubFunctionCode = 0
            });
            // Telemetry uses an interval of 1000 and the statistic entry below uses 3000, three
            // times as long. Both Name values equal the Name strings set in PublishSetting and
            // StatisticSetting.
            SettingPublishDevicePublish publish = new SettingPublishDevicePublish()
            {
                DoPublish = true,
                Name = "telemetry",
                PublishInterval = 1000
            };

            SettingPublishDevicePublish publishStatistic = new SettingPublishDevicePublish()
            {
                DoPublish = true,
                Name = "statistic",
                PublishInterval = 3000
            };

            // The statistic entry goes into Statistics and the telemetry entry into Publish; they
            // are kept in separate lists.
            settings.Statistics.Add(publishStatistic);
            settings.Publish.Add(publish);

            // Each call returns a newly built object, so changes a caller makes to it do not carry
            // into later calls.
            return settings;
        }

        /// <summary>
        /// Describes how the telemetry item is decoded, as a list of named sensors. Each sensor
        /// gives a start register, how many registers it spans (Length), the bit range inside them,
        /// a unit, a divisor and the number of decimals to keep. Every sensor uses FunctionCode 4,
        /// the same code as the read request in DeviceSetting, and all of them lie inside that
        /// request's registers 0 to 61.
        /// </summary>
        public override SettingPublishItem PublishSetting() 
        {
            // Sensor has no new expression, so this is a collection initializer. Each entry is
            // passed to Add on the list the SettingPublishItem already holds, and that list must
            // not be null when this runs.
            SettingPublishItem setting= new SettingPublishItem()
            {
                Type = "telemetry",
                Name = "telemetry",
                Sensor =
                {
                    new SettingPublishSensor()
                    {
                        // Length and bit range move together: one register uses bits 0 to 15, and
                        // two registers (Warning at 10 to 11, Error at 12 to 13, OperatingTime at
                        // 38 to 39) use bits 0 to 31. Where Divisor is a power of ten, Decimals
                        // matches it, for example 100 with 2 for MotorCurrent and 10 with 1 for
                        // the temperatures. InputE1's 327.67 is 32767 divided by 100, so a raw
                        // 32767 divided by it gives exactly 100. The list is not ordered by
                        // register address.
                        Name="Speed",
                        RegisterAddress=14,
                        Length=1,
                        StartBit=0,
                        StopBit=15,
                        Unit="rpm",
                        Decimals=0,
                        Divisor=1,
                        FunctionCode=4

                    },
                    new SettingPublishSensor ()
                    {
                        Name="MotorCurrent",
                        RegisterAddress=15,
                        Length=1,
                        StartBit=0,
                        StopBit=15,
                        Unit="A",
                        Decimals=2,
                        Divisor=100,
                        FunctionCode=4
                    },
                    new SettingPublishSensor()
                    {
                        Name="DcLinkVoltage",
                        RegisterAddress=20,
                        Length=1,
                        StartBit=0,
                        StopBit=15,
                        Unit="V",
                        Decimals=0,
                        Divisor=1,
                        FunctionCode=4
                    },
                    new SettingPublishSensor()
                    {
                        Name="MainsVoltage",
                        RegisterAddress=21,
                        Length=1,
                        StartBit=0,
                        StopBit=15,
                        Unit="V",
                        Decimals=0,
                        Divisor=1.414,
                        FunctionCode=4
                    },
                    new SettingPublishSensor()
                    {
                        Name="TemperatureIGBT",
                        RegisterAddress=22,
                        Length=1,
                        StartBit=0,
                        StopBit=15,
                        Unit="°C",
                        Decimals=1,
                        Divisor=10,
                        FunctionCode=4
                    },
                    new SettingPublishSensor()
                    {
                        Name="TemperatureInside",
                        RegisterAddress=23,
                        Length=1,
                        StartBit=0,
                        StopBit=15,
                        Unit="°C",
                        Decimals=1,
                        Divisor=10,
                        FunctionCode=4
                    },
                    new SettingPublishSensor()
                    {
                        Name="PowerInput",
                        RegisterAddress=33,
                        Length=1,
                        StartBit=0,
                        StopBit=15,
                        Unit="W",
                        Decimals=0,
                        Divisor=1,
                        FunctionCode=4
                    },
                    new SettingPublishSensor()
                    {
                        Name="Warning",
                        RegisterAddress=10,
                        Length=2,
                        StartBit=0,
                        StopBit=31,
                        Unit="",
                        Decimals=0,
                        Divisor=1,
                        FunctionCode=4
                    },
                    new SettingPublishSensor()
                    {
                        Name="Error",
                        RegisterAddress=12,
                        Length=2,
                        StartBit=0,
                        StopBit=31,
                        Unit="",
                        Decimals=0,
                        Divisor=1,
                        FunctionCode=4
                    },
                    new SettingPublishSensor()
                    {
                        Name="Modulation",
                        RegisterAddress=27,
                        Length=1,
                        StartBit=0,
                        StopBit=15,
                        Unit="",
                        Decimals=0,
                        Divisor=1,
                        FunctionCode=4
                    },
                    new SettingPublishSensor()
                    {
                        Name="OperatingTime",
                        RegisterAddress=38,
                        Length=2,
                        StartBit=0,
                        StopBit=31,
                        Unit="s",
                        Decimals=0,
                        Divisor=1,
                        FunctionCode=4
                    },
                    new SettingPublishSensor()
                    {
                        Name="RemainingLifeTime",
                        RegisterAddress=50,
                        Length=1,
                        StartBit=0,
                        StopBit=15,
                        Unit="",
                        Decimals=0,
                        Divisor=1,
                        FunctionCode=4
                    },
                    new SettingPublishSensor()
                    {
                        Name="VibrationVelocityXH01",
                        RegisterAddress=59,
                        Length=1,
                        StartBit=0,
                        StopBit=15,
                        Unit="mm/s",
                        Decimals=2,
                        Divisor=100,
                        FunctionCode=4
                    },
                    new SettingPublishSensor()
                    {
                        Name="VibrationVelocityYH01",
                        RegisterAddress=60,
                        Length=1,
                        StartBit=0,
                        StopBit=15,
                        Unit="mm/s",
                        Decimals=2,
                        Divisor=100,
                        FunctionCode=4
                    },
                    new SettingPublishSensor()
                    {
                        Name="VibrationVelocityZH01",
                        RegisterAddress=61,
                        Length=1,
                        StartBit=0,
                        StopBit=15,
                        Unit="mm/s",
                        Decimals=2,
                        Divisor=100,
                        FunctionCode=4
                    },
                    new SettingPublishSensor()
                    {
                        Name="AccessLevel",
                        RegisterAddress=49,
                        Length=1,
                        StartBit=0,
                        StopBit=15,
                        Unit="",
                        Decimals=0,
                        Divisor=1,
                        FunctionCode=4
                    },
                    new SettingPublishSensor()
                    {
                        Name="InputE1",
                        RegisterAddress=26,
                        Length=1,
                        StartBit=0,
                        StopBit=15,
                        Unit="%",
                        Decimals=0,
                        Divisor=327.67,
                        FunctionCode=4
                    },       
                    new SettingPublishSensor()
                    {
                        Name="MotorInstallationPosition",
                        RegisterAddress=55,
                        Length=1,
                        StartBit=0,
                        StopBit=15,
                        Unit="",
                        Decimals=0,
                        Divisor=1,
                        FunctionCode=4
                    },                    
                    
                }
            };
            // The sensor definitions for TemperatureInside, TemperatureIGBT, PowerInput,
            // MainsVoltage, DcLinkVoltage and Speed are written out again in StatisticSetting with
            // the same register, divisor and decimals, so a change here has to be made there as
            // well to keep both in step.
            return setting;
        }
        
        /// <summary>
        /// Builds the statistic item. It holds nine entries in the flat Statistics list, added in
        /// this order, and one ErrorCounter group in StatisticGroups. Four Function strings appear:
        /// timerAbsolute pairs a sensor with fixed value ranges, timerPercentage pairs one with
        /// ranges from 0 to 100 and a ReferenceValue, and bitTimer and bitCounter each watch a
        /// single bit.
        /// </summary>
        public override SettingPublishStatistic StatisticSetting() 
        {
            // Mode is the string "file", while the constructor picks FILE_CSV. The two are set
            // separately, so changing one does not change the other.
            SettingPublishStatistic statistic = new SettingPublishStatistic()
            {
                Type = "statistic",
                Name = "statistic",
                Mode = "file",
            };

            // Statistics and StatisticGroups are filled through Add, so both lists must exist once
            // the object is constructed. This sensor repeats the TemperatureInside definition from
            // PublishSetting: register 23, divisor 10, one decimal.
            statistic.Statistics.Add(new SettingPublishStatisticItem()
            {
                Function = "timerAbsolute",
                Name = "TemperatureInside",
                Sensor = new SettingPublishSensor()
                {
                    Name = "TemperatureInside",
                    Decimals = 1,
                    Divisor = 10,
                    StartBit = 0,
                    StopBit = 15,
                    FunctionCode = 4,
                    RegisterAddress = 23,
                    Unit = "°C"
                },
                Categories = new List<SettingPublishStatisticCategory>()
                {
                    new SettingPublishStatisticCategory()
                    {
                        // The nine categories share their boundaries, so they leave no gap. Min
                        // null leaves the first range open below and Max null leaves the last one
                        // open above. For example, 75.0 °C falls in TempIn70_80 and 120 °C in
                        // TempIn110. Which side takes an exact boundary such as 60 is not decided
                        // here.
                        Name ="TempIn60",
                        Min = null,
                        Max = 60
                    },
                    new SettingPublishStatisticCategory()
                    {
                        Name = "TempIn60_70",
                        Min = 60,
                        Max = 70
                    },
                    new SettingPublishStatisticCategory()
                    {
                        Name = "TempIn70_80",
                        Min = 70,
                        Max = 80
                    },
                    new SettingPublishStatisticCategory()
                    {
                        Name = "TempIn80_90",
                        Min = 80,
                        Max = 90
                    },
                    new SettingPublishStatisticCategory()
                    {
                        Name = "TempIn90_95",
                        Min = 90,
                        Max = 95
                    },
                    new SettingPublishStatisticCategory()
                    {
                        Name = "TempIn95_100",
                        Min = 95,
                        Max = 100
                    },
                    new SettingPublishStatisticCategory()
                    {
                        Name = "TempIn100_105",
                        Min = 100,
                        Max = 105
                    },
                    new SettingPublishStatisticCategory()
                    {
                        Name = "TempIn105_110",
                        Min = 105,
                        Max = 110
                    },
                     new SettingPublishStatisticCategory()
                    {
                        Name = "TempIn110",
                        Min = 110,
                        Max = null
                    },
                }

            });

            // Applies the same nine temperature ranges to TemperatureIGBT at register 22. Only the
            // category name prefix differs, which keeps names distinct across the two lists.
            statistic.Statistics.Add(new SettingPublishStatisticItem()
            {
                Function = "timerAbsolute",
                Name = "TemperatureIGBT",
                Sensor = new SettingPublishSensor()
                {
                    Name = "TemperatureIGBT",
                    Decimals = 1,
                    Divisor = 10,
                    StartBit = 0,
                    StopBit = 15,
                    FunctionCode = 4,
                    RegisterAddress = 22,
                    Unit = "°C"
                },
                Categories = new List<SettingPublishStatisticCategory>()
                {
                    new SettingPublishStatisticCategory()
                    {
                        // The boundaries 60 to 110 repeat the TemperatureInside list exactly, so
                        // edit both lists together to keep the two sets of ranges equal.
                        Name ="TempIgbt60",
                        Min = null,
                        Max = 60
                    },
                    new SettingPublishStatisticCategory()
                    {
                        Name = "TempIgbt60_70",
                        Min = 60,
                        Max = 70
                    },
                    new SettingPublishStatisticCategory()
                    {
                        Name = "TempIgbt70_80",
                        Min = 70,
                        Max = 80
                    },
                    new SettingPublishStatisticCategory()
                    {
                        Name = "TempIgbt80_90",
                        Min = 80,
                        Max = 90
                    },
                    new SettingPublishStatisticCategory()
                    {
                        Name = "TempIgbt90_95",
                        Min = 90,
                        Max = 95
                    },
                    new SettingPublishStatisticCategory()
                    {
                        Name = "TempIgbt95_100",
                        Min = 95,
                        Max = 100
                    },
                    new SettingPublishStatisticCategory()
                    {
                        Name = "TempIgbt100_105",
                        Min = 100,
                        Max = 105
                    },
                    new SettingPublishStatisticCategory()
                    {
                        Name = "TempIgbt105_110",
                        Min = 105,
                        Max = 110
                    },
                     new SettingPublishStatisticCategory()
                    {
                        Name = "TempIgbt110",
                        Min = 110,
                        Max = null
                    },
                }

            });
            // The categories run from 0 to 100 in steps of 10 alongside a ReferenceValue of 3000
            // W, which fits readings taken as a share of that reference. Under that reading, 1650
            // W is 55 percent of 3000 and lands in PowerInput50_60.
            statistic.Statistics.Add(new SettingPublishStatisticItem()
            {
                Function = "timerPercentage",
                Name = "PowerInput",
                ReferenceValue = new SettingPublishStatisticReferenceValue()
                {
                    Name = "PowerInputRef",
                    Unit = "W",
                    Value = 3000
                },
                Sensor = new SettingPublishSensor()
                {
                    Name = "PowerInput",
                    Decimals = 0,
                    Divisor = 1,
                    StartBit = 0,
                    StopBit = 15,
                    FunctionCode = 4,
                    RegisterAddress = 33,
                    Unit = "W"
                },
                Categories = new List<SettingPublishStatisticCategory>()
                {
                    new SettingPublishStatisticCategory()
                    {
                        // Unlike the temperature lists, these ten ranges are closed at both ends.
                        // No category lies below 0 or above 100, so a reading above the reference
                        // has no range of its own here.
                        Name = "PowerInput0_10",
                        Min = 0,
                        Max = 10
                    },
                    new SettingPublishStatisticCategory()
                    {
                        Name = "PowerInput10_20",
                        Min = 10,
                        Max = 20
                    },
                    new SettingPublishStatisticCategory()
                    {
                        Name = "PowerInput20_30",
                        Min = 20,
                        Max = 30
                    },
                    new SettingPublishStatisticCategory()
                    {
                        Name = "PowerInput30_40",
                        Min = 30,
                        Max = 40
                    },
                    new SettingPublishStatisticCategory()
                    {
                        Name = "PowerInput40_50",
                        Min = 40,
                        Max = 50
                    },
                    new SettingPublishStatisticCategory()
                    {
                        Name = "PowerInput50_60",
                        Min = 50,
                        Max = 60
                    },
                    new SettingPublishStatisticCategory()
                    {
                        Name = "PowerInput60_70",
                        Min = 60,
                        Max = 70
                    },
                    new SettingPublishStatisticCategory()
                    {
                        Name = "PowerInput70_80",
                        Min = 70,
                        Max = 80
                    },
                    new SettingPublishStatisticCategory()
                    {
                        Name = "PowerInput80_90",
                        Min = 80,
                        Max = 90
                    },
                    new SettingPublishStatisticCategory()
                    {
                        Name = "PowerInput90_100",
                        Min = 90,
                        Max = 100
                    }
                }
            });


            // MainsVoltage follows the PowerInput pattern with a reference of 550 V, and its
            // sensor repeats the 1.414 divisor from PublishSetting. Taken as a share, 412.5 V
            // against 550 V gives 75, which falls in MainsVoltage70_80.
            statistic.Statistics.Add(new SettingPublishStatisticItem()
            {
                Function = "timerPercentage",
                Name = "MainsVoltage",
                Sensor = new SettingPublishSensor()
                {
                    Name = "MainsVoltage",
                    Decimals = 0,
                    Divisor = 1.414,
                    StartBit = 0,
                    StopBit = 15,
                    FunctionCode = 4,
                    RegisterAddress = 21,
                    Unit = "V"
                },
                ReferenceValue = new SettingPublishStatisticReferenceValue()
                {
                    Name = "MainsVoltageRef",
                    Unit = "V",
                    Value = 550
                },
                Categories = new List<SettingPublishStatisticCategory>()
                {
                    new SettingPublishStatisticCategory()
                    {
                        Name = "MainsVoltage0_10",
                        Min = 0,
                        Max = 10
                    },
                    new SettingPublishStatisticCategory()
                    {
                        Name = "MainsVoltage10_20",
                        Min = 10,
                        Max = 20
                    },
                    new SettingPublishStatisticCategory()
                    {
                        Name = "MainsVoltage20_30",
                        Min = 20,
                        Max = 30
                    },
                    new SettingPublishStatisticCategory()
                    {
                        Name = "MainsVoltage30_40",
                        Min = 30,
                        Max = 40
                    },
                    new SettingPublishStatisticCategory()
                    {
                        Name = "MainsVoltage40_50",
                        Min = 40,
                        Max = 50
                    },
                    new SettingPublishStatisticCategory()
                    {
                        Name = "MainsVoltage50_60",
                        Min = 50,
                        Max = 60
                    },
                    new SettingPublishStatisticCategory()
                    {
                        Name = "MainsVoltage60_70",
                        Min = 60,
                        Max = 70
                    },
                    new SettingPublishStatisticCategory()
                    {
                        Name = "MainsVoltage70_80",
                        Min = 70,
                        Max = 80
                    },
                    new SettingPublishStatisticCategory()
                    {
                        Name = "MainsVoltage80_90",
                        Min = 80,
                        Max = 90
                    },
                    new SettingPublishStatisticCategory()
                    {
                        Name = "MainsVoltage90_100",
                        Min = 90,
                        Max = 100
                    }
                }
            });

            // DcLinkVoltage at register 20 follows the same pattern with a reference of 1000 V, so
            // each range 10 wide spans 100 V. For example, 640 V lands in DcLink60_70.
            statistic.Statistics.Add(new SettingPublishStatisticItem()
            {
                Function = "timerPercentage",
                Name = "DcLinkVoltage",
                Sensor = new SettingPublishSensor()
                {
                    Name = "DcLinkVoltage",
                    Decimals = 0,
                    Divisor = 1,
                    StartBit = 0,
                    StopBit = 15,
                    FunctionCode = 4,
                    RegisterAddress = 20,
                    Unit = "V"
                },
                ReferenceValue = new SettingPublishStatisticReferenceValue()
                {
                    Name = "DcLinkRef",
                    Unit = "V",
                    Value = 1000
                },
                Categories = new List<SettingPublishStatisticCategory>()
                {
                    new SettingPublishStatisticCategory()
                    {
                        // The category names use the shorter DcLink prefix while the item is named
                        // DcLinkVoltage, whereas the other percentage lists reuse the item name as
                        // their prefix.
                        Name = "DcLink0_10",
                        Min = 0,
                        Max = 10
                    },
                    new SettingPublishStatisticCategory()
                    {
                        Name = "DcLink10_20",
                        Min = 10,
                        Max = 20
                    },
                    new SettingPublishStatisticCategory()
                    {
                        Name = "DcLink20_30",
                        Min = 20,
                        Max = 30
                    },
                    new SettingPublishStatisticCategory()
                    {
                        Name = "DcLink30_40",
                        Min = 30,
                        Max = 40
                    },
                    new SettingPublishStatisticCategory()
                    {
                        Name = "DcLink40_50",
                        Min = 40,
                        Max = 50
                    },
                    new SettingPublishStatisticCategory()
                    {
                        Name = "DcLink50_60",
                        Min = 50,
                        Max = 60
                    },
                    new SettingPublishStatisticCategory()
                    {
                        Name = "DcLink60_70",
                        Min = 60,
                        Max = 70
                    },
                    new SettingPublishStatisticCategory()
                    {
                        Name = "DcLink70_80",
                        Min = 70,
                        Max = 80
                    },
                    new SettingPublishStatisticCategory()
                    {
                        Name = "DcLink80_90",
                        Min = 80,
                        Max = 90
                    },
                    new SettingPublishStatisticCategory()
                    {
                        Name = "DcLink90_100",
                        Min = 90,
                        Max = 100
                    }
                }
            });

            // The error counters go into their own group instead of the flat Statistics list. The
            // group's list is created here because items are added to it through Add right after.
            // Each item watches one bit of registers 12 and 13, the two registers PublishSetting
            // reads together as Error.
            SettingPublishStatisticGroup counterALL = new SettingPublishStatisticGroup()
            {
                Name = "ErrorCounter",
                Statistics = new List<SettingPublishStatisticItem>()
            };
            // Register 12 contributes all sixteen bits, 0 to 15, with one counter each, in bit
            // order.
            counterALL.Statistics.Add(getBitCount("IgbtFault", 12, 0));
            counterALL.Statistics.Add(getBitCount("E2GFault", 12, 1));
            counterALL.Statistics.Add(getBitCount("OverVoltageDcLinkFault", 12, 2));
            counterALL.Statistics.Add(getBitCount("UnderVoltageDcLinkFault", 12, 3));
            counterALL.Statistics.Add(getBitCount("OverVoltageSupplyFault", 12, 4));
            counterALL.Statistics.Add(getBitCount("UnderVoltageSupplyFault", 12, 5));
            counterALL.Statistics.Add(getBitCount("PhaseFault", 12, 6));
            counterALL.Statistics.Add(getBitCount("TbFault", 12, 7));
            counterALL.Statistics.Add(getBitCount("HallSensorFault", 12, 8));
            counterALL.Statistics.Add(getBitCount("MotorBlockedFault", 12, 9));
            counterALL.Statistics.Add(getBitCount("PeakCurrentFault", 12, 10));
            counterALL.Statistics.Add(getBitCount("SineFilterFault", 12, 11));
            counterALL.Statistics.Add(getBitCount("UlShutdownFault", 12, 12));
            counterALL.Statistics.Add(getBitCount("TemperatureFault", 12, 13));
            counterALL.Statistics.Add(getBitCount("MotorStartFault", 12, 14));
            counterALL.Statistics.Add(getBitCount("CommunicationFault", 12, 15));

            // Register 13 contributes only bits 8, 9 and 11 to 15; bits 0 to 7 and bit 10 get no
            // counter. The group ends up with 23 counters, 16 plus 7, each built by getBitCount
            // with a single-bit range.
            counterALL.Statistics.Add(getBitCount("LimitFault", 13, 8));
            counterALL.Statistics.Add(getBitCount("RotationalDirectionFault", 13, 9));
            counterALL.Statistics.Add(getBitCount("LifeTimeFault", 13, 11));
            counterALL.Statistics.Add(getBitCount("VibrationFault", 13, 12));
            counterALL.Statistics.Add(getBitCount("AppSystemFault", 13, 13));
            counterALL.Statistics.Add(getBitCount("McSystemFault", 13, 14));
            counterALL.Statistics.Add(getBitCount("SrFailSafe", 13, 15));

            // The group is stored in StatisticGroups, so it does not shift the order of the
            // entries in the flat Statistics list, where Speed comes next after DcLinkVoltage.
            statistic.StatisticGroups.Add(counterALL);


            // Speed at register 14 uses the percentage pattern with a 3000 rpm reference. Taken as
            // a share, 2250 rpm is 75 and lands in Speed70_80, while 2100 rpm is exactly 70 and
            // sits on the shared border of Speed60_70 and Speed70_80.
            statistic.Statistics.Add(new SettingPublishStatisticItem()
            {
                Function = "timerPercentage",
                Name = "Speed",
                Sensor = new SettingPublishSensor()
                {
                    Name = "Speed",
                    Decimals = 0,
                    Divisor = 1,
                    StartBit = 0,
                    StopBit = 15,
                    FunctionCode = 4,
                    RegisterAddress = 14,
                    Unit = "rpm"
                },

                ReferenceValue = new SettingPublishStatisticReferenceValue()
                {
                    Name = "SpeedRef",
                    Value = 3000,
                    Unit = "rpm"
                },
                Categories = new List<SettingPublishStatisticCategory>()
                {
                    new SettingPublishStatisticCategory()
                    {
                        // As with the other percentage lists, no category covers values beyond
                        // 100, that is, speeds above the 3000 rpm reference.
                        Name = "Speed0_10",
                        Min = 0,
                        Max = 10
                    },
                    new SettingPublishStatisticCategory()
                    {
                        Name = "Speed10_20",
                        Min = 10,
                        Max = 20
                    },
                    new SettingPublishStatisticCategory()
                    {
                        Name = "Speed20_30",
                        Min = 20,
                        Max = 30
                    },
                    new SettingPublishStatisticCategory()
                    {
                        Name = "Speed30_40",
                        Min = 30,
                        Max = 40
                    },
                    new SettingPublishStatisticCategory()
                    {
                        Name = "Speed40_50",
                        Min = 40,
                        Max = 50
                    },
                    new SettingPublishStatisticCategory()
                    {
                        Name = "Speed50_60",
                        Min = 50,
                        Max = 60
                    },
                    new SettingPublishStatisticCategory()
                    {
                        Name = "Speed60_70",
                        Min = 60,
                        Max = 70
                    },
                    new SettingPublishStatisticCategory()
                    {
                        Name = "Speed70_80",
                        Min = 70,
                        Max = 80
                    },
                    new SettingPublishStatisticCategory()
                    {
                        Name = "Speed80_90",
                        Min = 80,
                        Max = 90
                    },
                    new SettingPublishStatisticCategory()
                    {
                        Name = "Speed90_100",
                        Min = 90,
                        Max = 100
                    }
                }
            });




            // This entry reads one bit, since StartBit and StopBit are both 1 on register 10, the
            // first register of the Warning value in PublishSetting. It has no Categories or
            // ReferenceValue, unlike the timer entries above.
            statistic.Statistics.Add(new SettingPublishStatisticItem()
            {
                Function = "bitTimer",
                Name = "TimeDerating",
                Sensor = new SettingPublishSensor()
                {
                    Name = "TimeDerating",
                    Decimals = 0,
                    Divisor = 1,
                    FunctionCode = 4,
                    RegisterAddress = 10,
                    StartBit = 1,
                    StopBit = 1,
                    Unit = ""
                },
               
            });

            // Has the same shape as TimeDerating, for bit 5 of register 10.
            statistic.Statistics.Add(new SettingPublishStatisticItem()
            {
                Function = "bitTimer",
                Name = "TimeFireMode",
                Sensor = new SettingPublishSensor()
                {
                    Name = "TimeFireMode",
                    Decimals = 0,
                    Divisor = 1,
                    FunctionCode = 4,
                    RegisterAddress = 10,
                    StartBit = 5,
                    StopBit = 5,
                    Unit = ""
                }
            });


            // Reads bit 0 of register 10 with the same shape getBitCount produces. It is written
            // out here and added to the flat Statistics list rather than the ErrorCounter group.
            statistic.Statistics.Add(new SettingPublishStatisticItem()
            {
                Function = "bitCounter",
                Name = "StartCount",
                Sensor = new SettingPublishSensor()
                {
                    Name = "StartCount",
                    Decimals = 0,
                    Divisor = 1,
                    FunctionCode = 4,
                    RegisterAddress = 10,
                    StartBit = 0,
                    StopBit = 0,
                    Unit = ""
                }
            });


            // Nothing is cached; every call rebuilds the whole tree of nine flat entries and one
            // group.
            return statistic;
        }

        /// <summary>
        /// Builds one single-bit counter. The item and its sensor share Name, add becomes
        /// RegisterAddress, and bit becomes both StartBit and StopBit, so the range is exactly one
        /// bit wide. Neither number is range-checked. For example, getBitCount("X", 12, 3)
        /// describes bit 3 of register 12 with FunctionCode 4, divisor 1 and no decimals.
        /// </summary>
        private SettingPublishStatisticItem getBitCount(string Name, ushort add, int bit)
        {
            // Function is always bitCounter here, the same string as the hand-written StartCount
            // entry, so the group and the flat list use one counting kind.
            return new SettingPublishStatisticItem()
            {
                Function = "bitCounter",
                Name = Name,
                Sensor = new SettingPublishSensor()
                {
                    Name = Name,
                    Decimals = 0,
                    Divisor = 1,
                    FunctionCode = 4,
                    RegisterAddress = add,
                    StartBit = bit,
                    StopBit = bit,
                    Unit = ""
                }
            };
        }

    }
}
