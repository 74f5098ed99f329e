using System;
using System.Collections.Generic;
using DranoDor.LorneNix.Standard.OperationData;
using Xunit;

namespace QuabeTro.Tests.LorneNix
{
    public class OperationDataTests
    {
        /// <summary>64-byte header, then one record of group 1 (9 temperature bands, 4 bytes each) with hours 500.</summary>
        static byte[] File()
        {
            byte[] file = new byte[128];
            file[0] = 1; file[1] = 3; file[3] = 0x01; file[5] = 1; file[25] = 1;
            Block.Seal(file, 0, 64);
            file[64] = 1; file[65] = 0xF4; file[66] = 0x01;   // group 1, 500 h
            file[73] = 42;                                    // second band (id 5): 42
            Block.Seal(file, 64, 64);
            return file;
        }

        static clsOperationData Parse(byte[] file, out bool hasErrors, out List<string> errors)
        {
            hasErrors = false;
            errors = null;
            List<string> notes = new List<string>();
            clsOperationData data = new clsOperationData();
            data.getDataFromBytes(file, ref hasErrors, ref errors, ref notes);
            return data;
        }

        [Fact]
        public void RecordsAreReadUpToTheLastBlock()
        {
            clsOperationData data = Parse(File(), out bool hasErrors, out _);

            Assert.False(hasErrors);
            Assert.Equal(0x0100, data.Header.ProductCodeDevice);
            clsOperationDataEntry entry = Assert.Single(data.Entries);
            Assert.Equal(500u, entry.OperatingHours);
            Assert.Equal("TemperatureInside", entry.IoTSensorName);
            clsOperationDataEntryItem item = entry.UserData[1];
            Assert.Equal((5, 42.0, "TempIn60_70", 60.0, 70.0), (item.ObjectID, item.Value, item.IoTSensorName, item.RangeOf, item.RangeUp));
            Assert.Equal(("Temp In 60-70", "Internal temperature"), (item.Description, entry.Description));
        }

        [Fact]
        public void BadRecordCrcIsReportedAndBadHeaderCrcThrows()
        {
            byte[] file = File();
            file[70]++;
            clsOperationData data = Parse(file, out bool hasErrors, out List<string> errors);
            Assert.True(hasErrors);
            Assert.Single(errors);
            Assert.Empty(data.Entries);

            file[10]++;
            Assert.Throws<Exception>(() => Parse(file, out _, out _));
        }

        [Fact]
        public void PowerBandsAreScaledByTheHeaderReference()
        {
            clsUserDataGroups group = new clsUserDataGroups(clsUserDataGroups.USER_DATA_GROUPS.POWER_CONSUMPTION);
            clsOperationDataHeader header = new clsOperationDataHeader();
            header.UserDataReferenceValueForType[group.Value] = 2000;

            clsOperationDataEntryItem item = group.fillRange(new clsOperationDataEntryItem(), 66, header);

            Assert.Equal((65, 10, 4), (group.getStartObjectId, group.getObjectCount, group.getObjectLength));
            Assert.Equal(("PowerInput10_20", 200.0, 400.0, "W"), (item.IoTSensorName, item.RangeOf, item.RangeUp, item.RangeUnit));
        }

        [Fact]
        public void TheLastItemOfTheSpeedRange70GroupHasItsNameAndBand()
        {
            clsUserDataGroups group = new clsUserDataGroups(clsUserDataGroups.USER_DATA_GROUPS.IGBT_TEMPERATURE_RANGE_70_80);
            int last = group.getStartObjectId + group.getObjectCount - 1;

            clsOperationDataEntryItem item = group.fillRange(new clsOperationDataEntryItem { ObjectID = last }, last, new clsOperationDataHeader());

            Assert.Equal(("SpeedRange70TempIgbt110", 110.0, double.NaN), (item.IoTSensorName, item.RangeOf, item.RangeUp));
            Assert.Equal("Speed Range 70Temp Igbt 110", item.Description);
        }
    }
}
