using System.Collections.Generic;
using System.Linq;
using DranoDor.ModbusBase;
using DranoDor.ModbusBase.Menu;
using FanFirmware;
using Xunit;

namespace QuabeTro.Tests.ModbusBaseMenu
{
    public class DeviceMenuTests
    {
        [Fact]
        public void ReadsAMenuObjectOverTwoPagesAndTheDeviceIdentification()
        {
            var settings = new FanSettings();
            // The title is 230 characters, so the menu object has to be read over two pages.
            string title = "Main menu " + new string('.', 220);
            // Keys are the object's fields: 0 id, 1 type, 2 version, 7 list id, 9 top-level menu,
            // 10 title; the asserts below map them back.
            settings.MenuObjects[0x10] = new SortedDictionary<byte, byte[]>
            {
                { 0, new byte[] { 0, 0x10 } }, { 1, new byte[] { (byte)ObjectTypes.MOTyp_ObjMenu } }, { 2, new byte[] { 0, 3 } },
                { 7, new byte[] { 0, 0x20 } }, { 9, new byte[] { 0, 0x30 } }, { 10, title.Select(c => (byte)c).ToArray() }
            };
            settings.Identification[0] = "DranoDor";
            settings.Identification[1] = "0100";
            settings.Identification[2] = "1.02";
            // Object 3 lies outside the basic identification, which returns objects 0 to 2 only.
            settings.Identification[3] = "not basic";
            var master = new FanDevice(settings).InProcessMaster();

            clsObjectMenu menu = master.getObjectMenu(1, 0x10, 0);

            Assert.Equal(Errors.OK, master.Error);
            Assert.Equal(title, menu.MenuTitle);
            Assert.Equal((0x10, ObjectTypes.MOTyp_ObjMenu, 3, 0x20, 0x30), (menu.MEI107_ObjectID, menu.ObjectType, menu.ObjectVersion, menu.ObjectListID, menu.IdTopLevelMenu));
            Assert.Equal(new Dictionary<byte, string> { { 0, "DranoDor" }, { 1, "0100" }, { 2, "1.02" } },
                master.readDeviceIdentification(1, ReadDeviceIdCode.basicDevice, 0));
        }

        [Fact]
        public void AnUnknownMenuObjectIsRefused()
        {
            var master = new FanDevice(new FanSettings()).InProcessMaster();

            // An id with no menu object gives null and illegal data address.
            Assert.Null(master.getObjectMenu(1, 0x99, 0));
            Assert.Equal(ElbeVex.ModbusConnection.Errors.EXCEPTION_ILLEGAL_DATA_ADDRESS, (ElbeVex.ModbusConnection.Errors)master.Error);
        }
    }
}
