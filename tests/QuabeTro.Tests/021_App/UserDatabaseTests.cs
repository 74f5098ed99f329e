using System;
using System.IO;
using System.Linq;
using QuabeTro.Models;
using QuabeTro.Services;
using QuabeTro.Services.Database;
using QuabeTro.ViewModels;
using Splat;
using Xamarin.Forms;
using Xamarin.Forms.Platform.Headless;
using Xunit;

namespace QuabeTro.Tests.App
{
    [Collection("App")]
    public class UserDatabaseTests
    {
        [Fact]
        public void LocalUserStoresAndReadsItsDevices()
        {
            var folder = Directory.CreateTempSubdirectory().FullName;
            HeadlessPlatform.Init(folder);
            DependencyService.RegisterSingleton<IDirectory>(new TestDirectory(folder));
            var db = new UserLiteDBService();
            Locator.CurrentMutable.RegisterConstant(db, typeof(LiteDBService<User>));
            db.CreateItem(new User { Id = 0 });

            var userId = GlobalSettings.Instance.CurrentUser.Id;
            var device = new TestDevice { ID = Guid.NewGuid(), Title = "Fan", ProductCode = "0100", ConnectionType = ConnectionTechnology.Simulator };
            db.AddDevice(userId, device);
            device.Title = "Fan 1";
            db.upsert(userId, device);
            GlobalSettings.Instance.MyDevicesListSorting = MyDevicesViewModel.MyDevicesListSorting.TitleDescending;

            var stored = Assert.IsType<TestDevice>(db.GetDevices(0).Single());
            Assert.Equal("Fan 1", stored.Title);
            Assert.Equal(ConnectionTechnology.Simulator, db.GetDevice(0, device.ID).ConnectionType);
            Assert.Equal(MyDevicesViewModel.MyDevicesListSorting.TitleDescending, db.GetMyDevicesListSorting(0));

            db.RemoveDevice(0, device);
            Assert.Empty(db.GetDevices(0));
            db.Dispose();
        }

        public class TestDevice : BelteMex
        {
            public override bool Connected => false;

            public override IDeviceService getDeviceService() => null;
        }

        private class TestDirectory : IDirectory
        {
            private readonly string folder;

            public TestDirectory(string folder) => this.folder = folder;

            public string GetDatabasePath() => Path.Combine(folder, "app.db");
            public string GetDatabasePath(string name) => Path.Combine(folder, name);
            public string GetLogsDir() => Path.Combine(folder, "log.txt");
            public void DeleteFile(string path) => File.Delete(path);
            public string GetParamsDir() => folder;
            public string getProtocolDir() => folder;
            public string getStatisticDir() => folder;
            public string CreatePathToFile(string dir, string fileName) => Path.Combine(dir, fileName);
            public string GetActualPathFromFile(string path) => path;
        }
    }
}
