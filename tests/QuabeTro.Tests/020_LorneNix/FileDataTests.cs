using System;
using System.Globalization;
using System.Linq;
using System.Text;
using DranoDor.LorneNix.Standard.FileData;
using DranoDor.LorneNix.Standard.FileData.Menu;
using DranoDor.LorneNix.Standard.SharedData;
using Xunit;

namespace QuabeTro.Tests.LorneNix
{
    public class FileDataTests
    {
        static clsFileProductionData Production()
        {
            // The shared fixture; the tests below compare their read values against these fields.
            return new clsFileProductionData("PD", 0x0100, 1, 1)
            {
                PartNumber = "P-1", SerialNumber = "S-2", DataEntryNumber = "D-3", Description = "Fan",
                ProductionTime = new DateTime(2024, 3, 5, 14, 7, 9)
            };
        }

        [Fact]
        public void ProductionDataRoundTrips()
        {
            byte[] file = Production().getDataWithHeader();
            clsFileProductionData read = new clsFileProductionData();
            read.setDataFromBytes(file);

            // The whole file, header included, is 140 bytes.
            Assert.Equal(140, file.Length);
            Assert.Equal(("PD", 0x0100, "P-1", "S-2", "D-3", "Fan"), (read.Header.VersionIdentification, read.Header.ProductCodeDevice, read.PartNumber, read.SerialNumber, read.DataEntryNumber, read.Description));
            Assert.Equal(new DateTime(2024, 3, 5, 14, 7, 9), read.ProductionTime);
        }

        [Fact]
        public void ProductionTimeWrittenUnderAnotherCalendarReadsBack()
        {
            CultureInfo culture = CultureInfo.CurrentCulture;
            CultureInfo.CurrentCulture = new CultureInfo("th-TH");   // Thai Buddhist calendar: 2024 is 2567
            // The culture is process-wide state, so it is put back in finally even if an assertion
            // fails.
            try
            {
                clsFileProductionData read = new clsFileProductionData();
                read.setDataFromBytes(Production().getDataWithHeader());

                // Both the write and the read ran under the Thai calendar, yet the time must come
                // back as Gregorian 2024.
                Assert.Equal(new DateTime(2024, 3, 5, 14, 7, 9), read.ProductionTime);
            }
            finally
            {
                CultureInfo.CurrentCulture = culture;
            }
        }

        [Fact]
        public void CorruptHeaderOrDataThrows()
        {
            byte[] file = Production().getDataWithHeader();
            // Byte 30 is changed first; byte 3 is then changed on top of it, so the second check
            // sees both bytes altered.
            file[30]++;
            // Assert.Throws matches System.Exception exactly, not a subtype of it.
            Assert.Throws<Exception>(() => new clsFileProductionData().setDataFromBytes(file));
            file[3]++;
            Assert.Throws<Exception>(() => new clsFileProductionData().setDataFromBytes(file));
        }

        [Fact]
        public void ServiceLifeParameterRoundTrips()
        {
            // An Offset of 0x18 is the 24-byte data offset.
            clsFileServiceLifeParameter p = new clsFileServiceLifeParameter(new clsFileDataHeader { Offset = 0x18, DataVersion = 1 })
            {
                // These are ten ambient and four bearing coefficients with fractional parts, so a
                // float that is cut short would show.
                CoefficientsAmbientTemperature = Enumerable.Range(0, 10).Select(i => i + 0.5f).ToList(),
                CoefficientsBearingTemperature = Enumerable.Range(0, 4).Select(i => -i - 0.25f).ToList(),
                GreaseServiceLifeCurve = Enumerable.Range(0, 138).Select(i => new clsGreaseServiceLifePoint { FactorBearingType = 12000, GreaseOperatingPositionV = (uint)i, GreaseOperatingPositionH = 70000u + (uint)i }).ToList(),
                ReferenceTemperatureGrease = 85.5f, MiddleBearingDiameter = 42.5f, SpecifiedBearingLife = 40000,
                LimitLifeTimeCapacitor = 0x01020304, LimitLifeTimeBearing = 99, ToleranceThresholdValue = 1.25f
            };
            p.OrderEvaluation.Add(new clsFileServiceLifeParameterOrderEvaluation { Order = 2.5f, Axis = clsFileServiceLifeParameterOrderEvaluation.AXIS_TYPES.Z, LimitVibrationVelocity = 4.5f });
            // These are filled in by getDataWithHeaderAndCRC; their values aren't checked here.
            string crcHeader = "", crcData = "";

            clsFileServiceLifeParameter read = new clsFileServiceLifeParameter();
            read.setDataFromBytes(p.getDataWithHeaderAndCRC(ref crcHeader, ref crcData));

            // Concatenating the two lists checks both counts and the order in one assertion.
            Assert.Equal(p.CoefficientsAmbientTemperature.Concat(p.CoefficientsBearingTemperature), read.CoefficientsAmbientTemperature.Concat(read.CoefficientsBearingTemperature));
            Assert.Equal((12000u, 137u, 70137u), (read.GreaseServiceLifeCurve[137].FactorBearingType, read.GreaseServiceLifeCurve[137].GreaseOperatingPositionV, read.GreaseServiceLifeCurve[137].GreaseOperatingPositionH));
            // 40000 fits the ushort SpecifiedBearingLife. The four distinct bytes of 0x01020304
            // would show a byte-order swap.
            Assert.Equal((85.5f, 42.5f, (ushort)40000, 0x01020304u, 99u, 1.25f), (read.ReferenceTemperatureGrease, read.MiddleBearingDiameter, read.SpecifiedBearingLife, read.LimitLifeTimeCapacitor, read.LimitLifeTimeBearing, read.ToleranceThresholdValue));
            Assert.Equal((2.5f, clsFileServiceLifeParameterOrderEvaluation.AXIS_TYPES.Z, 4.5f), (read.OrderEvaluation[0].Order, read.OrderEvaluation[0].Axis, read.OrderEvaluation[0].LimitVibrationVelocity));
        }

        [Fact]
        public void VolumeFlowCharacteristicRoundTrips()
        {
            clsFileVolumeFlowCharacteristic v = new clsFileVolumeFlowCharacteristic(new clsFileDataHeader { Offset = 0x18 });
            for (int i = 1; i <= 2; i++)
                v.Data.Add(new clsFileVolumeFlowCharacteristicItem { Current = i * 1.5f, Speed = new ushort[] { 1, 2, 3, 4, (ushort)(1000 * i) }, Airflow = new ushort[] { 5, 6, 7, 8, (ushort)(300 * i) } });
            string crcHeader = "", crcData = "";

            clsFileVolumeFlowCharacteristic read = new clsFileVolumeFlowCharacteristic();
            read.setDataFromBytes(v.getDataWithHeaderAndCRC(ref crcHeader, ref crcData));

            Assert.Equal(2, read.Data.Count);
            Assert.Equal((3.0f, (ushort)2000, (ushort)600), (read.Data[1].Current, read.Data[1].Speed[4], read.Data[1].Airflow[4]));
        }

        [Fact]
        public void MenuEnumAndHelpFilesAreWritten()
        {
            clsFileMenuData menu = new clsFileMenuData("MENU", 0x0100);
            menu.Items.Add(new clsFileMenuDataItem { ID = 0x0102, RegisterAddress = 0x10, Multiplicator = 0.1 });
            clsFileMenuEnum enums = new clsFileMenuEnum("ENUM", 0x0100);
            enums.Items.Add(new clsFileMenuEnumItem { ID_Menu = 1, ID_Text = 2, Value = 3, PositionIndex = 4 });
            clsFileMenuHelpText help = new clsFileMenuHelpText();
            help.setValue(1, "Hilfe ä");

            byte[] menuBytes = menu.getBytes(true);

            Assert.Equal(new byte[] { 1, 0, 0x02, 0x01 }, menuBytes.Skip(62).Take(4));   // count 1, then ID little-endian
            // One menu item: the 64 bytes up to its start plus 36 for the item.
            Assert.Equal(64 + 36, menuBytes.Length);
            // Count 1, then ID_Menu 1, ID_Text 2, Value 3 and PositionIndex 4 as little-endian
            // ushorts; nothing follows them.
            Assert.Equal(new byte[] { 1, 0, 1, 0, 2, 0, 3, 0, 4, 0 }, enums.getBytes(true).Skip(62));
            // The help text is written as JSON keyed by ID. With Latin-1, "ä" is one byte.
            Assert.Equal("{\"1\":\"Hilfe ä\"}", Encoding.Latin1.GetString(help.getBytes()));
        }

        [Fact]
        public void LanguageFileIsReadBack()
        {
            clsFileMenuLanguage lng = new clsFileMenuLanguage("LNG", "DE", "ISO-8859-1", 0x0100);
            lng.Items.Add(new clsFileMenuLanguageItem { ID = 7, Value = "Drehzahl äöü" });
            byte[] file = lng.getBytes(true);
            // The same file with the usual 24-byte data offset instead of 32.
            byte[] compact = file.Take(24).Concat(file.Skip(32)).ToArray();
            // Byte 21 holds the data offset, 24 here.
            compact[21] = 24;
            // The header is sealed again after the edit, over its now 24 bytes.
            Block.Seal(compact, 0, 24);

            foreach (byte[] bytes in new[] { file, compact })
            {
                clsFileDataHeader header = new clsFileDataHeader();
                clsFileMenuLanguage read = new clsFileMenuLanguage(header, "DE");
                // The header is parsed into the same object that read was built with, before the
                // language data is read.
                read.setBytes(bytes, header.setDataFromBytes(bytes));

                // Both offsets must give the same language code, code page and item.
                Assert.Equal(("DE", "ISO-8859-1"), (read.LanguageCode, read.CodePage));
                clsFileMenuLanguageItem item = Assert.Single(read.Items);
                Assert.Equal((7, "Drehzahl äöü"), (item.ID, item.Value));
            }
        }
    }
}
