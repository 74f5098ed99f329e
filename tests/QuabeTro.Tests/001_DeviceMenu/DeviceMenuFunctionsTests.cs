using System;
using System.Collections.Generic;
using System.Linq;
using DranoDor.DeviceMenu;
using DranoDor.DeviceMenu.Converter;
using DranoDor.DeviceMenu.Models;
using Newtonsoft.Json.Linq;
using Xunit;

namespace QuabeTro.Tests.DeviceMenu
{
    public class DeviceMenuFunctionsTests
    {
        static DeviceParameterItem Param(REGISTER_TYPE type, int address, int accessLevel)
        {
            return new DeviceParameterItem(Guid.NewGuid(), Guid.NewGuid(), Guid.NewGuid(), accessLevel, "1", "")
            {
                ModbusRegisterItem = new DeviceModbusRegisterItem(Guid.NewGuid(), type, address)
            };
        }

        /// <summary>Holding 10, 11, 40 (level 2) and 30 (level 3), input 5; holding 12 in a sub-menu; holding read 30 at most.</summary>
        static DeviceMenuFunctions Functions()
        {
            DeviceMenuItem menu = new DeviceMenuItem(Guid.NewGuid(), Guid.NewGuid(), Guid.NewGuid());
            menu.Parameters.AddRange(new[] { Param(REGISTER_TYPE.HOLDING, 40, 2), Param(REGISTER_TYPE.HOLDING, 10, 0), Param(REGISTER_TYPE.INPUT, 5, 0), Param(REGISTER_TYPE.HOLDING, 30, 3), Param(REGISTER_TYPE.HOLDING, 11, 1) });
            menu.Parameters[1].Enums.Add(new ParameterEnum { Value = 1, Name = Guid.NewGuid() });
            DeviceMenuItem sub = new DeviceMenuItem(Guid.NewGuid(), Guid.NewGuid(), Guid.NewGuid());
            sub.Parameters.Add(Param(REGISTER_TYPE.HOLDING, 12, 2));
            menu.SubMenus.Add(sub);
            DeviceMenuMainItem main = new DeviceMenuMainItem(Guid.NewGuid(), Guid.NewGuid(), "0100");
            main.Menus.Add(menu);
            main.MaximumRegisterCount[REGISTER_TYPE.HOLDING] = 30;
            return new DeviceMenuFunctions { DeviceMenu = main };
        }

        static IEnumerable<(byte, int, int)> Blocks(List<ModbusFunction> list)
        {
            return list.Select(f => (f.FunctionCode, f.StartAddress, f.RegisterCount));
        }

        [Fact]
        public void MenuLoadedFromJsonGivesReadBlocks()
        {
            DeviceMenuFunctions f = new DeviceMenuFunctions();
            // The blocks are checked on a menu that went through the stream, not on the one built
            // above.
            f.setMenuObjectStream(Functions().getMenuObjectStream());

            DeviceMenuMainItem menu = f.getDeviceMenu();

            // Holding 10, 11, 12 (sub-menu) and 30 fit one read of 21 registers, 10 to 30; taking
            // in 40 would need 31, over the maximum of 30, so 40 is its own block. Input 5 reads
            // with function code 4.
            Assert.Equal(new[] { ((byte)3, 10, 21), ((byte)3, 40, 1), ((byte)4, 5, 1) }, Blocks(menu.ModbusFunctions));
            // The user set leaves out register 30, the only one at level 3, so 10 to 12 is a block
            // of 3.
            Assert.Equal(new[] { ((byte)3, 10, 3), ((byte)3, 40, 1) }, Blocks(menu.UserDataSet));
        }

        [Fact]
        public void EmbeddedJsonUsesIntTextIds()
        {
            DeviceMenuFunctions f = Functions();
            Dictionary<Guid, int> ids = new Dictionary<Guid, int>();
            // Ids are numbered in the order getDeviceMenuTextIds gives them, so the first one gets
            // 0.
            foreach (Guid id in f.getDeviceMenuTextIds(false))
                ids[id] = ids.Count;
            DeviceMenuEmbeddedConverter converter = new DeviceMenuEmbeddedConverter(ids, true, true, true);
            DeviceMenuText text = new DeviceMenuText(Guid.NewGuid(), "DE", "0100");
            text.Texts[ids.Keys.First()] = "Lüfter";

            JObject menu = JObject.Parse(f.SerializeMenuObject(converter));
            JObject texts = JObject.Parse(f.SerializeTextObject(text, converter));

            Assert.Equal(0, (int)menu["DeviceName"]);
            JToken param = menu["Menus"][0]["Parameters"][1];
            // Menu name and the enum name of holding 10 carry their place in that order.
            Assert.Equal((1, 4), ((int)menu["Menus"][0]["Name"], (int)param["Enums"][0]["Name"]));
            // ?? gives null only when all four are missing, so one assert covers them.
            Assert.Null(menu["ID"] ?? param["ID"] ?? param["Description"] ?? param["ModbusRegisterItem"]["ID"]);
            Assert.Equal("Lüfter", (string)texts["Texts"]["0"]);
            Assert.Null(texts["MenuId"]);
        }
    }
}
