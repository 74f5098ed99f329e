/*
 * Stores DeviceParameterItem records in a LiteDB collection, mostly by deferring to the
 * LiteDBService base, and adds Guid-keyed lookup and delete.
 */
using System;
using System.Collections.Generic;
using LiteDB;
using NLog;
using DranoDor.DeviceMenu.Models;

namespace QuabeTro.Services.Database
{
    public class DeviceParameterItemLiteDBService : LiteDBService<DeviceParameterItem>
    {
        public DeviceParameterItemLiteDBService() : base()
        {
            var mapper = LiteDB.BsonMapper.Global.Entity<DeviceParameterItem>();

            //Auto id
            mapper.Id(x => x.ID, autoId: true);
        }
        private static Logger logger = LogManager.GetCurrentClassLogger();

        public override int CreateItem(DeviceParameterItem item)
        {
            return base.CreateItem(item);
        }

        public DeviceParameterItem DeleteItemAsync(DeviceParameterItem item)
        {
            // Matches on ID only, and returns the passed item when at least one document was
            // removed, otherwise null.
            if (_collection.DeleteMany(i => i.ID == item.ID) != 0)
            {
                return item;
            }
            else
                return null;
        }
        public DeviceParameterItem FindById(Guid id) => _collection.FindById(id);
        public override DeviceParameterItem UpdateItem(DeviceParameterItem item)
        {
            return base.UpdateItem(item);
        }
        public override IEnumerable<DeviceParameterItem> ReadAllItems()
        {
            return base.ReadAllItems();
        }

    }
}
