using System;
using System.Linq;
using QuabeTro.Models;
using QuabeTro.Services;
using QuabeTro.ViewModels;
using Xunit;

namespace QuabeTro.Tests.App
{
    [Collection("App")]
    public class UserDatabaseTests
    {
        [Fact]
        public void LocalUserStoresAndReadsItsDevices()
        {
            using var app = StartedApp.Start();
            var db = StartedApp.Users;

            var userId = GlobalSettings.Instance.CurrentUser.Id;
            var device = new ZASimulatorDevice { ID = Guid.NewGuid(), Title = "Fan", ProductCode = "0100", ConnectionType = ConnectionTechnology.Simulator };
            db.AddDevice(userId, device);
            device.Title = "Fan 1";
            db.upsert(userId, device);
            GlobalSettings.Instance.MyDevicesListSorting = MyDevicesViewModel.MyDevicesListSorting.TitleDescending;

            var stored = Assert.IsType<ZASimulatorDevice>(db.GetDevices(0).Single());
            Assert.Equal("Fan 1", stored.Title);
            Assert.Equal(ConnectionTechnology.Simulator, db.GetDevice(0, device.ID).ConnectionType);
            Assert.Equal(MyDevicesViewModel.MyDevicesListSorting.TitleDescending, db.GetMyDevicesListSorting(0));

            db.RemoveDevice(0, device);
            Assert.Empty(db.GetDevices(0));
        }
    }
}
