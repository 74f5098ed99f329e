/*
 * Stores device menu main items in LiteDB. It reuses the generic LiteDBService for create, update
 * and read, and adds deletion keyed by the item's ID.
 */
using System.Collections.Generic;
using NLog;
using DranoDor.DeviceMenu.Models;

namespace QuabeTro.Services.Database
{
    using System.Collections.Generic;
    using LiteDB;
    using DranoDor.DeviceMenu.Models;

    public class DeviceMenuLiteDBService : LiteDBService<DeviceMenuMainItem>
    {
        private static Logger logger = LogManager.GetCurrentClassLogger();

        public DeviceMenuLiteDBService()
        {
            // Maps ID as the document key, so the ID that DeleteItem passes to Delete matches
            // stored documents. The mapping is set on BsonMapper.Global, so it applies to all
            // LiteDB use in the process.
            BsonMapper.Global.Entity<DeviceMenuMainItem>().Id(x => x.ID);
        }

        public override int CreateItem(DeviceMenuMainItem item)
        {
            return base.CreateItem(item);
        }

        public bool DeleteItem(DeviceMenuMainItem item)
        {
            return _collection.Delete(item.ID);
        }

        public override DeviceMenuMainItem UpdateItem(DeviceMenuMainItem item)
        {
            return base.UpdateItem(item);
        }

        public override IEnumerable<DeviceMenuMainItem> ReadAllItems()
        {
            return base.ReadAllItems();
        }
    }
}
