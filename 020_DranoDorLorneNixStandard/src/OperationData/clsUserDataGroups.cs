/*
 * Describes the blocks of device operation data, one per group value. For the group chosen at
 * construction it gives the first object id of the block and the number of objects in it, plus the
 * object length, unit strings and a sensor name for the group as a whole. The start id and count
 * mark out a run of ids that are also the keys of two per-instance tables, one holding band bounds
 * and one holding per-object names. For example, INTERNAL_TEMPERATURE gives start 4 and count 9,
 * so ids 4 through 12. fillRange reads both tables for one id and scales the bounds with a
 * reference value that the header stores for the group. The only state is the stored group value,
 * which every member reads at call time.
 */
using System;
using System.Collections.Generic;

namespace DranoDor.LorneNix.Standard.OperationData
{
    /// <summary>
    /// Wraps one USER_DATA_GROUPS value. The value can still be changed through Value after
    /// construction, and every lookup follows the current value, so changing it changes all later
    /// results, including how fillRange scales bounds.
    /// </summary>
    public class clsUserDataGroups
    {
        /// <summary>
        /// Backed by byte, so any value from 0 to 255 can be cast in. 29, 30 and every value above
        /// 31 have no name, and they fall to the default branch of each switch below.
        /// </summary>
        public enum USER_DATA_GROUPS : byte
        {
            /// <summary>
            /// UNAVAILABLE has no block: getStartObjectId gives 3840, getObjectRangeUnit gives an
            /// empty string, getIoTSensorName gives null, getObjectCount gives 10 and
            /// getObjectLength gives 4.
            /// </summary>
            UNAVAILABLE = 0,
            INTERNAL_TEMPERATURE = 1,
            IGBT_TEMPERATURE = 2,
            SIFI_TEMPERATURE = 3,
            MOTOR_TEMPERATURE = 4,
            THROTTLE_TEMPERATURE = 5,
            POWER_CONSUMPTION = 6,
            MOTOR_POWER = 7,
            UPTIME = 8,
            ERROR_COUNT = 9,
            MAINS_VOLTAGE = 10,
            INTERMEDIATE_CIRCUIT_VOLTAGE = 11,
            VIBRATION_DATA_X = 12,
            VIBRATION_DATA_Y = 13,
            VIBRATION_DATA_Z = 14,
            SPEED = 15,
            /// <summary>
            /// The ten IGBT speed-range groups run in enum order, but their blocks are not evenly
            /// spaced. The first eight start 9 ids apart, from 347 to 410, and the last two jump to
            /// 515 and 524.
            /// </summary>
            IGBT_TEMPERATURE_RANGE_0_10 = 16,
            IGBT_TEMPERATURE_RANGE_10_20 = 17,
            IGBT_TEMPERATURE_RANGE_20_30 = 18,
            IGBT_TEMPERATURE_RANGE_30_40 = 19,
            IGBT_TEMPERATURE_RANGE_40_50 = 20,
            IGBT_TEMPERATURE_RANGE_50_60 = 21,
            IGBT_TEMPERATURE_RANGE_60_70 = 22,
            IGBT_TEMPERATURE_RANGE_70_80 = 23,
            IGBT_TEMPERATURE_RANGE_80_90 = 24,
            IGBT_TEMPERATURE_RANGE_90_100 = 25,
            MOTOR_CURRENT = 26,
            // The app's message groups, in the first values that had no name.
            StatusMessages = 27,
            /// <summary>
            /// StatusMessages and ErrorMessages have no case in any switch here, so they get every
            /// default: start 3840, count 10, length 4, empty range unit, null sensor name and unit
            /// "sec".
            /// </summary>
            ErrorMessages = 28,
            /// <summary>
            /// INVALID is 31, which leaves 29 and 30 unnamed. It has an explicit null case in
            /// getIoTSensorName and otherwise gets the same defaults as UNAVAILABLE.
            /// </summary>
            INVALID = 31
        }

        /// <summary>
        /// The only state besides the two tables. The Value setter is its only writer, and the
        /// constructor goes through that setter.
        /// </summary>
        private clsUserDataGroups.USER_DATA_GROUPS _value;
        
        /// <summary>
        /// Assigns through the Value setter rather than the field, so anything done in the setter
        /// also happens at construction.
        /// </summary>
        public clsUserDataGroups(clsUserDataGroups.USER_DATA_GROUPS val)
        {
            this.Value = val;
        }

        /// <summary>
        /// Current group. Members read it on each call and cache nothing, so a new value takes
        /// effect on the next call.
        /// </summary>
        public clsUserDataGroups.USER_DATA_GROUPS Value
        {
            get { return this._value; }
            // Stores the value with no check, so an unnamed byte value is kept as given and later
            // treated as the default case everywhere.
            set
            {
                this._value = value;
            }
        }

        /// <summary>
        /// First object id of the group's block. Blocks leave gaps between them, such as 49 to 64
        /// after THROTTLE_TEMPERATURE. Some gaps hold an id one below the start that has a name but
        /// no band, such as 64 just before POWER_CONSUMPTION's 65.
        /// </summary>
        public int getStartObjectId
        {
            get
            {
                switch (this.Value)
                {
                    // The five temperature groups start 9 apart, which equals their count of 9, so
                    // their blocks touch: 4 to 12, 13 to 21 and so on up to 40 to 48.
                    case clsUserDataGroups.USER_DATA_GROUPS.INTERNAL_TEMPERATURE:
                        return 4;
                    case clsUserDataGroups.USER_DATA_GROUPS.IGBT_TEMPERATURE:
                        return 13;
                    case clsUserDataGroups.USER_DATA_GROUPS.SIFI_TEMPERATURE:
                        return 22;
                    case clsUserDataGroups.USER_DATA_GROUPS.MOTOR_TEMPERATURE:
                        return 31;
                    case clsUserDataGroups.USER_DATA_GROUPS.THROTTLE_TEMPERATURE:
                        return 40;
                    // POWER_CONSUMPTION starts at 65, not 64. Id 64 has a name in
                    // ObjectSensorNames but no band, so fillRange on 64 sets only the unit and the
                    // name.
                    case clsUserDataGroups.USER_DATA_GROUPS.POWER_CONSUMPTION:
                        return 65;
                    case clsUserDataGroups.USER_DATA_GROUPS.MOTOR_POWER:
                        return 76;
                    case clsUserDataGroups.USER_DATA_GROUPS.UPTIME:
                        return 96;
                    case clsUserDataGroups.USER_DATA_GROUPS.ERROR_COUNT:
                        // ERROR_COUNT starts at 128 and, with getObjectCount's 20, spans 128 to
                        // 147. Its ids have names but no bands, so fillRange gives them no bounds.
                        return 128;
                    case clsUserDataGroups.USER_DATA_GROUPS.MAINS_VOLTAGE:
                        return 177;
                    case clsUserDataGroups.USER_DATA_GROUPS.INTERMEDIATE_CIRCUIT_VOLTAGE:
                        return 188;
                    // The three vibration axes start 14 apart, at 224, 238 and 252, which equals
                    // their count of 14, so the axis blocks touch.
                    case clsUserDataGroups.USER_DATA_GROUPS.VIBRATION_DATA_X:
                        return 224;
                    case clsUserDataGroups.USER_DATA_GROUPS.VIBRATION_DATA_Y:
                        return 238;
                    case clsUserDataGroups.USER_DATA_GROUPS.VIBRATION_DATA_Z:
                        return 252;
                    // SPEED starts at 337, and 336 holds a name-only entry. Its block of ten ends
                    // at 346, just before the first IGBT speed-range block at 347.
                    case clsUserDataGroups.USER_DATA_GROUPS.SPEED:
                        return 337;
                    case clsUserDataGroups.USER_DATA_GROUPS.IGBT_TEMPERATURE_RANGE_0_10:
                        return 347;
                    case clsUserDataGroups.USER_DATA_GROUPS.IGBT_TEMPERATURE_RANGE_10_20:
                        return 356;
                    case clsUserDataGroups.USER_DATA_GROUPS.IGBT_TEMPERATURE_RANGE_20_30:
                        return 365;
                    case clsUserDataGroups.USER_DATA_GROUPS.IGBT_TEMPERATURE_RANGE_30_40:
                        return 374;
                    case clsUserDataGroups.USER_DATA_GROUPS.IGBT_TEMPERATURE_RANGE_40_50:
                        return 383;
                    case clsUserDataGroups.USER_DATA_GROUPS.IGBT_TEMPERATURE_RANGE_50_60:
                        return 392;
                    case clsUserDataGroups.USER_DATA_GROUPS.IGBT_TEMPERATURE_RANGE_60_70:
                        return 401;
                    case clsUserDataGroups.USER_DATA_GROUPS.IGBT_TEMPERATURE_RANGE_70_80:
                        return 410;
                    case clsUserDataGroups.USER_DATA_GROUPS.IGBT_TEMPERATURE_RANGE_80_90:
                        // From here the sequence breaks: after 410 to 418 the next block starts at
                        // 515, and the last one at 524, 9 further on.
                        return 515;
                    case clsUserDataGroups.USER_DATA_GROUPS.IGBT_TEMPERATURE_RANGE_90_100:
                        return 524;
                    case clsUserDataGroups.USER_DATA_GROUPS.MOTOR_CURRENT:
                        // MOTOR_CURRENT spans 769 to 778, with the name-only id 768 right before
                        // it.
                        return 769;
                    // Every group without a block falls here: UNAVAILABLE, StatusMessages,
                    // ErrorMessages, INVALID and unnamed byte values. No entry in either table
                    // uses 3840, so fillRange given 3840 changes nothing but RangeUnit.
                    default:
                        return 3840;
                }
            }
        }

        /// <summary>
        /// Unit of the band bounds that fillRange writes; fillRange copies it to RangeUnit on every
        /// call. The ten IGBT speed-range groups share °C with the plain temperature groups, and
        /// their bands have the same bounds as IGBT_TEMPERATURE's.
        /// </summary>
        public string getObjectRangeUnit
        {
            get
            {
                switch (_value)
                {
                    case clsUserDataGroups.USER_DATA_GROUPS.INTERNAL_TEMPERATURE:
                    case clsUserDataGroups.USER_DATA_GROUPS.IGBT_TEMPERATURE:
                    case clsUserDataGroups.USER_DATA_GROUPS.SIFI_TEMPERATURE:
                    case clsUserDataGroups.USER_DATA_GROUPS.MOTOR_TEMPERATURE:
                    case clsUserDataGroups.USER_DATA_GROUPS.THROTTLE_TEMPERATURE:
                        return "°C";
                    case clsUserDataGroups.USER_DATA_GROUPS.POWER_CONSUMPTION:
                    case clsUserDataGroups.USER_DATA_GROUPS.MOTOR_POWER:
                        return "W";
                    case clsUserDataGroups.USER_DATA_GROUPS.MAINS_VOLTAGE:
                    case clsUserDataGroups.USER_DATA_GROUPS.INTERMEDIATE_CIRCUIT_VOLTAGE:
                        return "V";
                    case clsUserDataGroups.USER_DATA_GROUPS.VIBRATION_DATA_X:
                    case clsUserDataGroups.USER_DATA_GROUPS.VIBRATION_DATA_Y:
                    case clsUserDataGroups.USER_DATA_GROUPS.VIBRATION_DATA_Z:
                        // All three vibration axes share one unit and identical band tables.
                        return "mm/sec";
                    case clsUserDataGroups.USER_DATA_GROUPS.SPEED:
                        return "U/min";
                    case clsUserDataGroups.USER_DATA_GROUPS.IGBT_TEMPERATURE_RANGE_0_10:
                    case clsUserDataGroups.USER_DATA_GROUPS.IGBT_TEMPERATURE_RANGE_10_20:
                    case clsUserDataGroups.USER_DATA_GROUPS.IGBT_TEMPERATURE_RANGE_20_30:
                    case clsUserDataGroups.USER_DATA_GROUPS.IGBT_TEMPERATURE_RANGE_30_40:
                    case clsUserDataGroups.USER_DATA_GROUPS.IGBT_TEMPERATURE_RANGE_40_50:
                    case clsUserDataGroups.USER_DATA_GROUPS.IGBT_TEMPERATURE_RANGE_50_60:
                    case clsUserDataGroups.USER_DATA_GROUPS.IGBT_TEMPERATURE_RANGE_60_70:
                    case clsUserDataGroups.USER_DATA_GROUPS.IGBT_TEMPERATURE_RANGE_70_80:
                    case clsUserDataGroups.USER_DATA_GROUPS.IGBT_TEMPERATURE_RANGE_80_90:
                    case clsUserDataGroups.USER_DATA_GROUPS.IGBT_TEMPERATURE_RANGE_90_100:
                        return "°C";
                    case clsUserDataGroups.USER_DATA_GROUPS.MOTOR_CURRENT:
                        return "A";
                    // UPTIME and ERROR_COUNT, whose units getObjectUnit gives per object, get an
                    // empty string here, as do the groups without a block.
                    default:
                        return "";
                }
            }
        }
        
        /// <summary>
        /// Name for the group as a whole, unlike ObjectSensorNames, which names each object id. It
        /// returns null rather than an empty string when the group has no name, so callers must
        /// check for null before using the result.
        /// </summary>
        public string getIoTSensorName()
        {
            switch (_value)
            {
                case clsUserDataGroups.USER_DATA_GROUPS.UNAVAILABLE:
                    return null;
                case clsUserDataGroups.USER_DATA_GROUPS.INTERNAL_TEMPERATURE:
                    return "TemperatureInside";
                case clsUserDataGroups.USER_DATA_GROUPS.IGBT_TEMPERATURE:
                    return "TemperatureIGBT";
                case clsUserDataGroups.USER_DATA_GROUPS.SIFI_TEMPERATURE:
                    return "TemperatureSineFilter";
                case clsUserDataGroups.USER_DATA_GROUPS.MOTOR_TEMPERATURE:
                    return "TemperatureMotor";
                case clsUserDataGroups.USER_DATA_GROUPS.THROTTLE_TEMPERATURE:
                    return "TemperatureChoke";
                case clsUserDataGroups.USER_DATA_GROUPS.POWER_CONSUMPTION:
                    return "PowerInput";
                case clsUserDataGroups.USER_DATA_GROUPS.MOTOR_POWER:
                    return "PowerMotor";
                case clsUserDataGroups.USER_DATA_GROUPS.UPTIME:
                    // UPTIME has no group-wide name, although each of its ids from 96 to 104 has
                    // one in ObjectSensorNames.
                    return null;
                case clsUserDataGroups.USER_DATA_GROUPS.ERROR_COUNT:
                    return "ErrorCounter";
                case clsUserDataGroups.USER_DATA_GROUPS.MAINS_VOLTAGE:
                    return "MainsVoltage";
                case clsUserDataGroups.USER_DATA_GROUPS.INTERMEDIATE_CIRCUIT_VOLTAGE:
                    return "DcLinkVoltage";
                case clsUserDataGroups.USER_DATA_GROUPS.VIBRATION_DATA_X:
                    return "VibrationDataX";
                case clsUserDataGroups.USER_DATA_GROUPS.VIBRATION_DATA_Y:
                    return "VibrationDataY";
                case clsUserDataGroups.USER_DATA_GROUPS.VIBRATION_DATA_Z:
                    return "VibrationDataZ";
                case clsUserDataGroups.USER_DATA_GROUPS.SPEED:
                    return "Speed";
                case clsUserDataGroups.USER_DATA_GROUPS.IGBT_TEMPERATURE_RANGE_0_10:
                    return "TempIgbtSpeedRange0_10";
                case clsUserDataGroups.USER_DATA_GROUPS.IGBT_TEMPERATURE_RANGE_10_20:
                    return "TempIgbtSpeedRange10_20";
                case clsUserDataGroups.USER_DATA_GROUPS.IGBT_TEMPERATURE_RANGE_20_30:
                    return "TempIgbtSpeedRange20_30";
                case clsUserDataGroups.USER_DATA_GROUPS.IGBT_TEMPERATURE_RANGE_30_40:
                    return "TempIgbtSpeedRange30_40";
                case clsUserDataGroups.USER_DATA_GROUPS.IGBT_TEMPERATURE_RANGE_40_50:
                    return "TempIgbtSpeedRange40_50";
                case clsUserDataGroups.USER_DATA_GROUPS.IGBT_TEMPERATURE_RANGE_50_60:
                    return "TempIgbtSpeedRange50_60";
                case clsUserDataGroups.USER_DATA_GROUPS.IGBT_TEMPERATURE_RANGE_60_70:
                    return "TempIgbtSpeedRange60_70";
                case clsUserDataGroups.USER_DATA_GROUPS.IGBT_TEMPERATURE_RANGE_70_80:
                    return "TempIgbtSpeedRange70_80";
                case clsUserDataGroups.USER_DATA_GROUPS.IGBT_TEMPERATURE_RANGE_80_90:
                    return "TempIgbtSpeedRange80_90";
                case clsUserDataGroups.USER_DATA_GROUPS.IGBT_TEMPERATURE_RANGE_90_100:
                    return "TempIgbtSpeedRange90_100";
                case clsUserDataGroups.USER_DATA_GROUPS.MOTOR_CURRENT:
                    return "MotorCurrent";
                // INVALID and the default case return null, just like UNAVAILABLE, so the explicit
                // INVALID case does not change the result.
                case clsUserDataGroups.USER_DATA_GROUPS.INVALID:
                    return null;
                default:
                    return null;
            }
        }

        /// <summary>
        /// Unit of a single object rather than of the band bounds. Only UPTIME looks at objectid.
        /// ERROR_COUNT is always "count", and every other group gets "sec", including the
        /// temperature and power groups, which do have a range unit.
        /// </summary>
        public string getObjectUnit(int objectid)
        {
            switch (this.Value)
            {
                case USER_DATA_GROUPS.UPTIME:
                    // Within UPTIME, ids 100 and 103 are counts and 101 is in hours. Ids 96 to 99,
                    // 102, 104 and any id outside the block give seconds; for example, 101 gives
                    // "h" and 150 gives "sec".
                    switch (objectid)
                    {
                        case 96:
                            return "sec";
                        case 97:
                            return "sec";
                        case 98:
                            return "sec";
                        case 99:
                            return "sec";
                        case 100:
                            return "count";
                        case 101:
                            return "h";
                        case 102:
                            return "sec";
                        case 103:
                            return "count";
                        case 104:
                            return "sec";
                        default:
                            return "sec";
                    }
                case USER_DATA_GROUPS.ERROR_COUNT:
                    return "count";
                // Every group other than UPTIME and ERROR_COUNT lands here, whatever objectid is.
                default:
                    return "sec";
            }
        }
        
        /// <summary>
        /// Number of consecutive ids in the group's block, counted from getStartObjectId. For each
        /// named group, start plus count lands on or below the next block's start, so blocks never
        /// overlap. For example, VIBRATION_DATA_X starts at 224 with 14 objects, ends at 237, and
        /// VIBRATION_DATA_Y begins at 238.
        /// </summary>
        public int getObjectCount
        {
            get
            {
                switch (this.Value)
                {
                    case clsUserDataGroups.USER_DATA_GROUPS.THROTTLE_TEMPERATURE:
                    case clsUserDataGroups.USER_DATA_GROUPS.MOTOR_TEMPERATURE:
                    case clsUserDataGroups.USER_DATA_GROUPS.SIFI_TEMPERATURE:
                    case clsUserDataGroups.USER_DATA_GROUPS.IGBT_TEMPERATURE:
                    case clsUserDataGroups.USER_DATA_GROUPS.INTERNAL_TEMPERATURE:
                        // The five plain temperature groups have nine bands each: an open lowest
                        // band, seven closed bands and an open highest band. NaN marks the open
                        // ends in ObjectRanges.
                        return 9;
                    case clsUserDataGroups.USER_DATA_GROUPS.MOTOR_POWER:
                    case clsUserDataGroups.USER_DATA_GROUPS.POWER_CONSUMPTION:
                        // The power groups have ten percent bands, 0 to 100 in steps of 10; 65 +
                        // 10 ends at 74, one below the name-only id 75.
                        return 10;
                    case clsUserDataGroups.USER_DATA_GROUPS.UPTIME:
                        return 9;
                    case clsUserDataGroups.USER_DATA_GROUPS.ERROR_COUNT:
                        // ERROR_COUNT has 20 objects, ids 128 through 147.
                        return 20;
                    case clsUserDataGroups.USER_DATA_GROUPS.INTERMEDIATE_CIRCUIT_VOLTAGE:
                    case clsUserDataGroups.USER_DATA_GROUPS.MAINS_VOLTAGE:
                        return 10;
                    case clsUserDataGroups.USER_DATA_GROUPS.VIBRATION_DATA_Z:
                    case clsUserDataGroups.USER_DATA_GROUPS.VIBRATION_DATA_Y:
                    case clsUserDataGroups.USER_DATA_GROUPS.VIBRATION_DATA_X:
                        // 14 bands per axis: one open band below 2, eight one-unit bands from 2 to
                        // 10, four two-unit bands from 10 to 18 and one open band above 18.
                        return 14;
                    case clsUserDataGroups.USER_DATA_GROUPS.SPEED:
                        return 10;
                    case clsUserDataGroups.USER_DATA_GROUPS.IGBT_TEMPERATURE_RANGE_0_10:
                    case clsUserDataGroups.USER_DATA_GROUPS.IGBT_TEMPERATURE_RANGE_10_20:
                    case clsUserDataGroups.USER_DATA_GROUPS.IGBT_TEMPERATURE_RANGE_20_30:
                    case clsUserDataGroups.USER_DATA_GROUPS.IGBT_TEMPERATURE_RANGE_30_40:
                    case clsUserDataGroups.USER_DATA_GROUPS.IGBT_TEMPERATURE_RANGE_40_50:
                    case clsUserDataGroups.USER_DATA_GROUPS.IGBT_TEMPERATURE_RANGE_50_60:
                    case clsUserDataGroups.USER_DATA_GROUPS.IGBT_TEMPERATURE_RANGE_60_70:
                    case clsUserDataGroups.USER_DATA_GROUPS.IGBT_TEMPERATURE_RANGE_70_80:
                    case clsUserDataGroups.USER_DATA_GROUPS.IGBT_TEMPERATURE_RANGE_80_90:
                    case clsUserDataGroups.USER_DATA_GROUPS.IGBT_TEMPERATURE_RANGE_90_100:
                        // Each speed-range group has the same nine temperature bands as
                        // IGBT_TEMPERATURE, 60 up to 110 with open ends.
                        return 9;
                    case clsUserDataGroups.USER_DATA_GROUPS.MOTOR_CURRENT:
                    // MOTOR_CURRENT has ten percent bands. The default also gives 10, so the
                    // blockless groups report 10 objects starting at 3840, none of which has a
                    // table entry.
                    default:
                        return 10;
                }
            }
        }

        /// <summary>
        /// 2 for ERROR_COUNT and 4 for every other value, blockless groups included.
        /// </summary>
        public int getObjectLength
        {
            get
            {
                USER_DATA_GROUPS value = this.Value;
                if (value != USER_DATA_GROUPS.ERROR_COUNT)
                {
                    return 4;
                }
                return 2;
            }
        }

        /// <summary>
        /// Fills in the unit, sensor name and band bounds of one entry in place and returns the
        /// same ei it was given. The band comes from objectid, but the scaling rule comes from this
        /// instance's group, so an id from another group's block is scaled by this group's rule. ei
        /// is written at once, so it must not be null. header is read only when objectid has a
        /// band.
        /// </summary>
        public clsOperationDataEntryItem fillRange(clsOperationDataEntryItem ei, int objectid, clsOperationDataHeader header)
        {
            // Set before any lookup, so even an id with no name and no band comes back with
            // RangeUnit set.
            ei.RangeUnit = getObjectRangeUnit;
            // An id without a name leaves IoTSensorName as it was, not reset to null. The
            // name-only ids 64, 75, 176, 187, 336 and 768 get a name here and then stop at the
            // next check.
            if (ObjectSensorNames.ContainsKey(objectid))
            {
                ei.IoTSensorName = ObjectSensorNames[objectid];
            }
            // With no band there is nothing more to do. UPTIME and ERROR_COUNT ids, the name-only
            // ids and unknown ids return here with BaseRangeOf, BaseRangeUp, RangeOf and RangeUp
            // untouched.
            if (!ObjectRanges.ContainsKey(objectid))
            {
                return ei;
            }
            // range[0] is the lower bound and range[1] the upper one; NaN marks an open end.
            double[] range = ObjectRanges[objectid];
            // Stays 0.0 when the header holds no reference value for this group. Every scaled
            // bound then becomes 0, except NaN ends, which stay NaN because 0 times NaN is NaN.
            // The unscaled groups ignore it.
            double refValue = 0.0;
            if (header.UserDataReferenceValueForType.ContainsKey(this.Value))
            {
                refValue = header.UserDataReferenceValueForType[this.Value];
            }
            // The raw table bounds are always kept here, whichever branch below runs; only RangeOf
            // and RangeUp differ between groups.
            ei.BaseRangeOf = range[0];
            ei.BaseRangeUp = range[1];
            // Percent groups are scaled by the reference value. Mains voltage is also divided by
            // about the square root of two and rounded. All other groups copy the raw bounds.
            switch (this.Value)
            {
                case USER_DATA_GROUPS.POWER_CONSUMPTION:
                case USER_DATA_GROUPS.MOTOR_POWER:
                case USER_DATA_GROUPS.INTERMEDIATE_CIRCUIT_VOLTAGE:
                case USER_DATA_GROUPS.SPEED:
                case USER_DATA_GROUPS.MOTOR_CURRENT:
                    // Bounds are percentages of refValue, with no rounding. For example,
                    // POWER_CONSUMPTION id 67 has band {20, 30}; with refValue 5000, RangeOf is
                    // 5000 × 20 × 0.01 = 1000 and RangeUp is 1500.
                    ei.RangeOf = refValue * range[0] * 0.01;
                    ei.RangeUp = refValue * range[1] * 0.01;
                    break;
                case USER_DATA_GROUPS.MAINS_VOLTAGE:
                    // For example, refValue 565.685 divided by 1.414213562 is about 399.9998. For
                    // id 185, band {80, 90}, that gives 319.9998 and 359.9998, which round to 320
                    // and 360 at two decimals. A NaN bound stays NaN through Math.Round.
                    ei.RangeOf = Math.Round(refValue / 1.414213562 * range[0] * 0.01, 2);
                    ei.RangeUp = Math.Round(refValue / 1.414213562 * range[1] * 0.01, 2);
                    break;
                // The temperature, vibration and IGBT speed-range groups land here and copy the
                // bounds unchanged, so RangeOf equals BaseRangeOf and RangeUp equals BaseRangeUp,
                // NaN ends included.
                default:
                    ei.RangeOf = range[0];
                    ei.RangeUp = range[1];
                    break;
            }
            return ei;
        }

        /// <summary>
        /// Band bounds per object id as {lower, upper}, with NaN for an open end. Temperature and
        /// vibration bounds are used as they stand. Power, voltage, speed and current bounds are
        /// percentages that fillRange scales by the header's reference value. It is a field
        /// initializer, so each clsUserDataGroups instance builds its own dictionary, and fillRange
        /// returns early for any id missing here.
        /// </summary>
        Dictionary<int, double[]> ObjectRanges = new Dictionary<int, double[]> {
            {4,  new double[] { double.NaN, 60.0 } },
            {5,  new double[] {  60.0,  70.0 } },
            {6,  new double[] {  70.0,  80.0 } },
            {7,  new double[] {  80.0,  90.0 } },
            {8,  new double[] {  90.0,  95.0 } },
            {9,  new double[] {  95.0, 100.0 } },
            {10, new double[] { 100.0, 105.0 } },
            {11, new double[] { 105.0, 110.0 } },
            {12, new double[] { 110.0, double.NaN } },
            {13, new double[] {  double.NaN, 60.0 } },
            {14, new double[] { 60.0,  70.0 } },
            {15, new double[] { 70.0,  80.0 } },
            {16, new double[] { 80.0,  90.0 } },
            {17, new double[] { 90.0,  95.0 } },
            {18, new double[] { 95.0, 100.0 } },
            {19, new double[] {100.0, 105.0 } },
            {20, new double[] {105.0, 110.0 } },
            {21, new double[] {110.0, double.NaN } },
            {22, new double[] {double.NaN, 80.0 } },
            {23, new double[] { 80.0,  90.0 } },
            {24, new double[] { 90.0, 100.0 } },
            {25, new double[] {100.0, 110.0 } },
            {26, new double[] {110.0, 120.0 } },
            {27, new double[] {120.0, 130.0 } },
            {28, new double[] {130.0, 140.0 } },
            {29, new double[] {140.0, 150.0 } },
            {30, new double[] {150.0, double.NaN } },
            {31, new double[] {double.NaN,  80.0} },
            {32, new double[] {80.0,  90.0 } },
            {33, new double[] {90.0, 100.0 } },
            {34, new double[] {100.0, 110.0 } },
            {35, new double[] {110.0, 120.0 } },
            {36, new double[] {120.0, 130.0 } },
            {37, new double[] {130.0, 140.0 } },
            {38, new double[] {140.0, 150.0 } },
            {39, new double[] {150.0, double.NaN } },
            {40, new double[] {double.NaN, 80.0 } },
            {41, new double[] {80.0,  90.0 } },
            {42, new double[] {90.0, 100.0 } },
            {43, new double[] {100.0, 110.0 } },
            {44, new double[] {110.0, 120.0 } },
            {45, new double[] {120.0, 130.0 } },
            {46, new double[] {130.0, 140.0 } },
            {47, new double[] {140.0, 150.0 } },
            {48, new double[] {150.0, double.NaN } },
            {65, new double[] {0.0, 10.0 } },
            {66, new double[] {10.0, 20.0 } },
            {67, new double[] {20.0, 30.0 } },
            {68, new double[] {30.0, 40.0 } },
            {69, new double[] {40.0, 50.0 } },
            {70, new double[] {50.0, 60.0 } },
            {71, new double[] {60.0, 70.0 } },
            {72, new double[] {70.0, 80.0 } },
            {73, new double[] {80.0, 90.0 } },
            {74, new double[] {90.0, 100.0 } },
            {76, new double[] {0.0, 10.0 } },
            {77, new double[] {10.0, 20.0 } },
            {78, new double[] {20.0, 30.0 } },
            {79, new double[] {30.0, 40.0 } },
            {80, new double[] {40.0, 50.0 } },
            {81, new double[] {50.0, 60.0 } },
            {82, new double[] {60.0, 70.0 } },
            {83, new double[] {70.0, 80.0 } },
            {84, new double[] {80.0, 90.0 } },
            {85, new double[] {90.0, 100.0 } },
            {177, new double[] {0.0, 10.0 } },
            {178, new double[] {10.0, 20.0 } },
            {179, new double[] {20.0, 30.0 } },
            {180, new double[] {30.0, 40.0 } },
            {181, new double[] {40.0, 50.0 } },
            {182, new double[] {50.0, 60.0 } },
            {183, new double[] {60.0, 70.0 } },
            {184, new double[] {70.0, 80.0 } },
            {185, new double[] {80.0, 90.0 } },
            {186, new double[] {90.0, 100.0 } },
            {188, new double[] {0.0, 10.0 } },
            {189, new double[] {10.0, 20.0 } },
            {190, new double[] {20.0, 30.0 } },
            {191, new double[] {30.0, 40.0 } },
            {192, new double[] {40.0, 50.0 } },
            {193, new double[] {50.0, 60.0 } },
            {194, new double[] {60.0, 70.0 } },
            {195, new double[] {70.0, 80.0 } },
            {196, new double[] {80.0, 90.0 } },
            {197, new double[] {90.0, 100.0 } },
            {224, new double[] {double.NaN, 2.0} },
            {225, new double[] {2.0, 3.0 } },
            {226, new double[] {3.0, 4.0 } },
            {227, new double[] {4.0, 5.0 } },
            {228, new double[] {5.0, 6.0 } },
            {229, new double[] {6.0, 7.0 } },
            {230, new double[] {7.0, 8.0 } },
            {231, new double[] {8.0, 9.0 } },
            {232, new double[] {9.0, 10.0 } },
            {233, new double[] {10.0, 12.0 } },
            {234, new double[] {12.0, 14.0 } },
            {235, new double[] {14.0, 16.0 } },
            {236, new double[] {16.0, 18.0 } },
            {237, new double[] {18.0, double.NaN } },
            {238, new double[] {double.NaN, 2.0} },
            {239, new double[] {2.0, 3.0 } },
            {240, new double[] {3.0, 4.0 } },
            {241, new double[] {4.0, 5.0 } },
            {242, new double[] {5.0, 6.0 } },
            {243, new double[] {6.0, 7.0 } },
            {244, new double[] {7.0, 8.0 } },
            {245, new double[] {8.0, 9.0 } },
            {246, new double[] {9.0, 10.0 } },
            {247, new double[] {10.0, 12.0 } },
            {248, new double[] {12.0, 14.0 } },
            {249, new double[] {14.0, 16.0 } },
            {250, new double[] {16.0, 18.0 } },
            {251, new double[] {18.0, double.NaN } },
            {252, new double[] {double.NaN, 2.0} },
            {253, new double[] {2.0, 3.0 } },
            {254, new double[] {3.0, 4.0 } },
            {255, new double[] {4.0, 5.0 } },
            {256, new double[] {5.0, 6.0 } },
            {257, new double[] {6.0, 7.0 } },
            {258, new double[] {7.0, 8.0 } },
            {259, new double[] {8.0, 9.0 } },
            {260, new double[] {9.0, 10.0 } },
            {261, new double[] {10.0, 12.0 } },
            {262, new double[] {12.0, 14.0 } },
            {263, new double[] {14.0, 16.0 } },
            {264, new double[] {16.0, 18.0 } },
            {265, new double[] {18.0, double.NaN } },
            {337, new double[] {0.0, 10.0 } },
            {338, new double[] {10.0, 20.0 } },
            {339, new double[] {20.0, 30.0 } },
            {340, new double[] {30.0, 40.0 } },
            {341, new double[] {40.0, 50.0 } },
            {342, new double[] {50.0, 60.0 } },
            {343, new double[] {60.0, 70.0 } },
            {344, new double[] {70.0, 80.0 } },
            {345, new double[] {80.0, 90.0 } },
            {346, new double[] {90.0, 100.0 } },
            {347, new double[] {double.NaN, 60.0} },
            {348, new double[] {60.0, 70.0 } },
            {349, new double[] {70.0, 80.0 } },
            {350, new double[] {80.0, 90.0 } },
            {351, new double[] {90.0, 95.0 } },
            {352, new double[] {95.0, 100.0 } },
            {353, new double[] {100.0, 105.0 } },
            {354, new double[] {105.0, 110.0 } },
            {355, new double[] {110.0, double.NaN } },
            {356, new double[] {double.NaN, 60.0} },
            {357, new double[] {60.0, 70.0 } },
            {358, new double[] {70.0, 80.0 } },
            {359, new double[] {80.0, 90.0 } },
            {360, new double[] {90.0, 95.0 } },
            {361, new double[] {95.0, 100.0 } },
            {362, new double[] {100.0, 105.0 } },
            {363, new double[] {105.0, 110.0 } },
            {364, new double[] {110.0, double.NaN } },
            {365, new double[] {double.NaN, 60.0} },
            {366, new double[] {60.0, 70.0 } },
            {367, new double[] {70.0, 80.0 } },
            {368, new double[] {80.0, 90.0 } },
            {369, new double[] {90.0, 95.0 } },
            {370, new double[] {95.0, 100.0 } },
            {371, new double[] {100.0, 105.0 } },
            {372, new double[] {105.0, 110.0 } },
            {373, new double[] {110.0, double.NaN } },
            {374, new double[] {double.NaN, 60.0} },
            {375, new double[] {60.0, 70.0 } },
            {376, new double[] {70.0, 80.0 } },
            {377, new double[] {80.0, 90.0 } },
            {378, new double[] {90.0, 95.0 } },
            {379, new double[] {95.0, 100.0 } },
            {380, new double[] {100.0, 105.0 } },
            {381, new double[] {105.0, 110.0 } },
            {382, new double[] {110.0, double.NaN } },
            {383, new double[] {double.NaN, 60.0} },
            {384, new double[] {60.0, 70.0 } },
            {385, new double[] {70.0, 80.0 } },
            {386, new double[] {80.0, 90.0 } },
            {387, new double[] {90.0, 95.0 } },
            {388, new double[] {95.0, 100.0 } },
            {389, new double[] {100.0, 105.0 } },
            {390, new double[] {105.0, 110.0 } },
            {391, new double[] {110.0, double.NaN } },
            {392, new double[] {double.NaN, 60.0} },
            {393, new double[] {60.0, 70.0 } },
            {394, new double[] {70.0, 80.0 } },
            {395, new double[] {80.0, 90.0 } },
            {396, new double[] {90.0, 95.0 } },
            {397, new double[] {95.0, 100.0 } },
            {398, new double[] {100.0, 105.0 } },
            {399, new double[] {105.0, 110.0 } },
            {400, new double[] {110.0, double.NaN } },
            {401, new double[] {double.NaN, 60.0} },
            {402, new double[] {60.0, 70.0 } },
            {403, new double[] {70.0, 80.0 } },
            {404, new double[] {80.0, 90.0 } },
            {405, new double[] {90.0, 95.0 } },
            {406, new double[] {95.0, 100.0 } },
            {407, new double[] {100.0, 105.0 } },
            {408, new double[] {105.0, 110.0 } },
            {409, new double[] {110.0, double.NaN } },
            {410, new double[] {double.NaN, 60.0} },
            {411, new double[] {60.0, 70.0 } },
            {412, new double[] {70.0, 80.0 } },
            {413, new double[] {80.0, 90.0 } },
            {414, new double[] {90.0, 95.0 } },
            {415, new double[] {95.0, 100.0 } },
            {416, new double[] {100.0, 105.0 } },
            {417, new double[] {105.0, 110.0 } },
            {418, new double[] {110.0, double.NaN } },
            {515, new double[] {double.NaN, 60.0} },
            {516, new double[] {60.0, 70.0 } },
            {517, new double[] {70.0, 80.0 } },
            {518, new double[] {80.0, 90.0 } },
            {519, new double[] {90.0, 95.0 } },
            {520, new double[] {95.0, 100.0 } },
            {521, new double[] {100.0, 105.0 } },
            {522, new double[] {105.0, 110.0 } },
            {523, new double[] {110.0, double.NaN } },
            {524, new double[] {double.NaN, 60.0} },
            {525, new double[] {60.0, 70.0 } },
            {526, new double[] {70.0, 80.0 } },
            {527, new double[] {80.0, 90.0 } },
            {528, new double[] {90.0, 95.0 } },
            {529, new double[] {95.0, 100.0 } },
            {530, new double[] {100.0, 105.0 } },
            {531, new double[] {105.0, 110.0 } },
            {532, new double[] {110.0, double.NaN } },
            {769, new double[] {0.0, 10.0 } },
            {770, new double[] {10.0, 20.0 } },
            {771, new double[] {20.0, 30.0 } },
            {772, new double[] {30.0, 40.0 } },
            {773, new double[] {40.0, 50.0 } },
            {774, new double[] {50.0, 60.0 } },
            {775, new double[] {60.0, 70.0 } },
            {776, new double[] {70.0, 80.0 } },
            {777, new double[] {80.0, 90.0 } },
            {778, new double[] {90.0, 100.0 } }
        };

        /// <summary>
        /// Per-object names that fillRange writes into IoTSensorName. It covers more ids than
        /// ObjectRanges: the name-only ids one below a block start, the UPTIME ids 96 to 104 and
        /// the ERROR_COUNT ids from 128 upward, none of which has a band. Like ObjectRanges, it is
        /// created anew for each instance.
        /// </summary>
        Dictionary<int, string> ObjectSensorNames = new Dictionary<int, string> {
            {4, "TempIn60" },
            {5, "TempIn60_70" },
            {6, "TempIn70_80" },
            {7, "TempIn80_90" },
            {8, "TempIn90_95" },
            {9, "TempIn95_100" },
            {10, "TempIn100_105" },
            {11, "TempIn105_110" },
            {12, "TempIn110" },
            {13, "TempIgbt60" },
            {14, "TempIgbt60_70" },
            {15, "TempIgbt70_80" },
            {16, "TempIgbt80_90" },
            {17, "TempIgbt90_95" },
            {18, "TempIgbt95_100" },
            {19, "TempIgbt100_105" },
            {20, "TempIgbt105_110" },
            {21, "TempIgbt110" },
            {22, "TempSineFilter80" },
            {23, "TempSineFilter80_90" },
            {24, "TempSineFilter90_100" },
            {25, "TempSineFilter100_110" },
            {26, "TempSineFilter110_120" },
            {27, "TempSineFilter120_130" },
            {28, "TempSineFilter130_140" },
            {29, "TempSineFilter140_150" },
            {30, "TempSineFilter150" },
            {31, "TempMotor80" },
            {32, "TempMotor80_90" },
            {33, "TempMotor90_100" },
            {34, "TempMotor100_110" },
            {35, "TempMotor110_120" },
            {36, "TempMotor120_130" },
            {37, "TempMotor130_140" },
            {38, "TempMotor140_150" },
            {39, "TempMotor150" },
            {40, "TempChoke80" },
            {41, "TempChoke80_90" },
            {42, "TempChoke90_100" },
            {43, "TempChoke100_110" },
            {44, "TempChoke110_120" },
            {45, "TempChoke120_130" },
            {46, "TempChoke130_140" },
            {47, "TempChoke140_150" },
            {48, "TempChoke150" },
            {64, "PowerInputRef" },
            {65, "PowerInput0_10" },
            {66, "PowerInput10_20" },
            {67, "PowerInput20_30" },
            {68, "PowerInput30_40" },
            {69, "PowerInput40_50" },
            {70, "PowerInput50_60" },
            {71, "PowerInput60_70" },
            {72, "PowerInput70_80" },
            {73, "PowerInput80_90" },
            {74, "PowerInput90_100" },
            {75, "PowerMotorRef" },
            {76, "PowerMotor0_10" },
            {77, "PowerMotor10_20" },
            {78, "PowerMotor20_30" },
            {79, "PowerMotor30_40" },
            {80, "PowerMotor40_50" },
            {81, "PowerMotor50_60" },
            {82, "PowerMotor60_70" },
            {83, "PowerMotor70_80" },
            {84, "PowerMotor80_90" },
            {85, "PowerMotor90_100" },
            {96, "TimeDerating" },
            {97, "TimeFireMode" },
            {98, "TimeUnderVoltage" },
            {99, "TimeOverVoltage" },
            {100, "StartCount" },
            {101, "LifeTimeCapacitor" },
            {102, "LifeTimeBearing" },
            {103, "PowerUp" },
            {104, "OperatingHours" },
            {128, "SrFailSafe" },
            {129, "AppSystemFault" },
            {130, "VibrationFault" },
            {131, "McSystemFault" },
            {132, "TbFault" },
            {133, "IgbtFault" },
            {134, "E2GFault" },
            {135, "TemperatureFault" },
            {136, "MotorBlockedFault" },
            {137, "PhaseFault" },
            {138, "HallSensorFault" },
            {139, "PeakCurrentFault" },
            {140, "OverVoltageDcLinkFault" },
            {141, "UnderVoltageDcLinkFault" },
            {142, "OverVoltageSupplyFault" },
            {143, "UnderVoltageSupplyFault" },
            {144, "LimitFault" },
            {145, "RotationalDirectionFault" },
            {146, "MotorStartFault" },
            {147, "CommunicationFault" },
            {148, "SineFilterFault" },
            {149, "UlShutdownFault" },
            {150, "LifeTimeFault" },
            {176, "MainsVoltageRef" },
            {177, "MainsVoltage0_10" },
            {178, "MainsVoltage10_20" },
            {179, "MainsVoltage20_30" },
            {180, "MainsVoltage30_40" },
            {181, "MainsVoltage40_50" },
            {182, "MainsVoltage50_60" },
            {183, "MainsVoltage60_70" },
            {184, "MainsVoltage70_80" },
            {185, "MainsVoltage80_90" },
            {186, "MainsVoltage90_100" },
            {187, "DcLinkRef" },
            {188, "DcLink0_10" },
            {189, "DcLink10_20" },
            {190, "DcLink20_30" },
            {191, "DcLink30_40" },
            {192, "DcLink40_50" },
            {193, "DcLink50_60" },
            {194, "DcLink60_70" },
            {195, "DcLink70_80" },
            {196, "DcLink80_90" },
            {197, "DcLink90_100" },
            {224, "VibrationX2" },
            {225, "VibrationX2_3" },
            {226, "VibrationX3_4" },
            {227, "VibrationX4_5" },
            {228, "VibrationX5_6" },
            {229, "VibrationX6_7" },
            {230, "VibrationX7_8" },
            {231, "VibrationX8_9" },
            {232, "VibrationX9_10" },
            {233, "VibrationX10_12" },
            {234, "VibrationX12_14" },
            {235, "VibrationX14_16" },
            {236, "VibrationX16_18" },
            {237, "VibrationX18" },
            {238, "VibrationY2" },
            {239, "VibrationY2_3" },
            {240, "VibrationY3_4" },
            {241, "VibrationY4_5" },
            {242, "VibrationY5_6" },
            {243, "VibrationY6_7" },
            {244, "VibrationY7_8" },
            {245, "VibrationY8_9" },
            {246, "VibrationY9_10" },
            {247, "VibrationY10_12" },
            {248, "VibrationY12_14" },
            {249, "VibrationY14_16" },
            {250, "VibrationY16_18" },
            {251, "VibrationY18" },
            {252, "VibrationZ2" },
            {253, "VibrationZ2_3" },
            {254, "VibrationZ3_4" },
            {255, "VibrationZ4_5" },
            {256, "VibrationZ5_6" },
            {257, "VibrationZ6_7" },
            {258, "VibrationZ7_8" },
            {259, "VibrationZ8_9" },
            {260, "VibrationZ9_10" },
            {261, "VibrationZ10_12" },
            {262, "VibrationZ12_14" },
            {263, "VibrationZ14_16" },
            {264, "VibrationZ16_18" },
            {265, "VibrationZ18" },
            {336, "SpeedRef" },
            {337, "Speed0_10" },
            {338, "Speed10_20" },
            {339, "Speed20_30" },
            {340, "Speed30_40" },
            {341, "Speed40_50" },
            {342, "Speed50_60" },
            {343, "Speed60_70" },
            {344, "Speed70_80" },
            {345, "Speed80_90" },
            {346, "Speed90_100" },
            {347, "SpeedRange0TempIgbt60" },
            {348, "SpeedRange0TempIgbt60_70" },
            {349, "SpeedRange0TempIgbt70_80" },
            {350, "SpeedRange0TempIgbt80_90" },
            {351, "SpeedRange0TempIgbt90_95" },
            {352, "SpeedRange0TempIgbt95_100" },
            {353, "SpeedRange0TempIgbt100_105" },
            {354, "SpeedRange0TempIgbt105_110" },
            {355, "SpeedRange0TempIgbt110" },
            {356, "SpeedRange10TempIgbt60" },
            {357, "SpeedRange10TempIgbt60_70" },
            {358, "SpeedRange10TempIgbt70_80" },
            {359, "SpeedRange10TempIgbt80_90" },
            {360, "SpeedRange10TempIgbt90_95" },
            {361, "SpeedRange10TempIgbt95_100" },
            {362, "SpeedRange10TempIgbt100_105" },
            {363, "SpeedRange10TempIgbt105_110" },
            {364, "SpeedRange10TempIgbt110" },
            {365, "SpeedRange20TempIgbt60" },
            {366, "SpeedRange20TempIgbt60_70" },
            {367, "SpeedRange20TempIgbt70_80" },
            {368, "SpeedRange20TempIgbt80_90" },
            {369, "SpeedRange20TempIgbt90_95" },
            {370, "SpeedRange20TempIgbt95_100" },
            {371, "SpeedRange20TempIgbt100_105" },
            {372, "SpeedRange20TempIgbt105_110" },
            {373, "SpeedRange20TempIgbt110" },
            {374, "SpeedRange30TempIgbt60" },
            {375, "SpeedRange30TempIgbt60_70" },
            {376, "SpeedRange30TempIgbt70_80" },
            {377, "SpeedRange30TempIgbt80_90" },
            {378, "SpeedRange30TempIgbt90_95" },
            {379, "SpeedRange30TempIgbt95_100" },
            {380, "SpeedRange30TempIgbt100_105" },
            {381, "SpeedRange30TempIgbt105_110" },
            {382, "SpeedRange30TempIgbt110" },
            {383, "SpeedRange40TempIgbt60" },
            {384, "SpeedRange40TempIgbt60_70" },
            {385, "SpeedRange40TempIgbt70_80" },
            {386, "SpeedRange40TempIgbt80_90" },
            {387, "SpeedRange40TempIgbt90_95" },
            {388, "SpeedRange40TempIgbt95_100" },
            {389, "SpeedRange40TempIgbt100_105" },
            {390, "SpeedRange40TempIgbt105_110" },
            {391, "SpeedRange40TempIgbt110" },
            {392, "SpeedRange50TempIgbt60" },
            {393, "SpeedRange50TempIgbt60_70" },
            {394, "SpeedRange50TempIgbt70_80" },
            {395, "SpeedRange50TempIgbt80_90" },
            {396, "SpeedRange50TempIgbt90_95" },
            {397, "SpeedRange50TempIgbt95_100" },
            {398, "SpeedRange50TempIgbt100_105" },
            {399, "SpeedRange50TempIgbt105_110" },
            {400, "SpeedRange50TempIgbt110" },
            {401, "SpeedRange60TempIgbt60" },
            {402, "SpeedRange60TempIgbt60_70" },
            {403, "SpeedRange60TempIgbt70_80" },
            {404, "SpeedRange60TempIgbt80_90" },
            {405, "SpeedRange60TempIgbt90_95" },
            {406, "SpeedRange60TempIgbt95_100" },
            {407, "SpeedRange60TempIgbt100_105" },
            {408, "SpeedRange60TempIgbt105_110" },
            {409, "SpeedRange60TempIgbt110" },
            {410, "SpeedRange70TempIgbt60" },
            {411, "SpeedRange70TempIgbt60_70" },
            {412, "SpeedRange70TempIgbt70_80" },
            {413, "SpeedRange70TempIgbt80_90" },
            {414, "SpeedRange70TempIgbt90_95" },
            {415, "SpeedRange70TempIgbt95_100" },
            {416, "SpeedRange70TempIgbt100_105" },
            {417, "SpeedRange70TempIgbt105_110" },
            {418, "SpeedRange70TempIgbt110" },
            {515, "SpeedRange80TempIgbt60" },
            {516, "SpeedRange80TempIgbt60_70" },
            {517, "SpeedRange80TempIgbt70_80" },
            {518, "SpeedRange80TempIgbt80_90" },
            {519, "SpeedRange80TempIgbt90_95" },
            {520, "SpeedRange80TempIgbt95_100" },
            {521, "SpeedRange80TempIgbt100_105" },
            {522, "SpeedRange80TempIgbt105_110" },
            {523, "SpeedRange80TempIgbt110" },
            {524, "SpeedRange90TempIgbt60" },
            {525, "SpeedRange90TempIgbt60_70" },
            {526, "SpeedRange90TempIgbt70_80" },
            {527, "SpeedRange90TempIgbt80_90" },
            {528, "SpeedRange90TempIgbt90_95" },
            {529, "SpeedRange90TempIgbt95_100" },
            {530, "SpeedRange90TempIgbt100_105" },
            {531, "SpeedRange90TempIgbt105_110" },
            {532, "SpeedRange90TempIgbt110" },
            {768, "MotorCurrentRef" },
            {769, "MotorCurrent0_10" },
            {770, "MotorCurrent10_20" },
            {771, "MotorCurrent20_30" },
            {772, "MotorCurrent30_40" },
            {773, "MotorCurrent40_50" },
            {774, "MotorCurrent50_60" },
            {775, "MotorCurrent60_70" },
            {776, "MotorCurrent70_80" },
            {777, "MotorCurrent80_90" },
            {778, "MotorCurrent90_100" }
        };
    }
}
