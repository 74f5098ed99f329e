using System.IO;
using System.Linq;
using QuabeTro.Models;
using QuabeTro.Pages;
using QuabeTro.ViewModels;
using ReactiveUI;
using Rg.Plugins.Popup.Services;
using Xamarin.Forms;
using Xunit;

namespace QuabeTro.Tests.App
{
    /// <summary>
    /// xUnit runs the tests of one collection one after another; these tests share the static app
    /// state, the users and the popup stack.
    /// </summary>
    [Collection("App")]
    public class AppStartTests
    {
        [Fact]
        public void AppStartsWithItsSideMenuLogFileAndLocalUser()
        {
            using var app = StartedApp.Start();
            // The side menu is built asynchronously, so the test waits for it before asserting.
            app.PumpUntil(() => app.MenuTitles != null);

            Assert.Equal(new[] { "Home", "My devices", "Settings" }, app.MenuTitles);
            Assert.IsType<HomePage>(app.Shown);
            var log = DependencyService.Get<IDirectory>().GetLogsDir();
            Assert.StartsWith(app.DataFolder, log);
            // FileShare.ReadWrite is needed because the app's logger still holds the file open for
            // writing.
            using (var reader = new StreamReader(new FileStream(log, FileMode.Open, FileAccess.Read, FileShare.ReadWrite)))
                Assert.Contains("| WARN |", reader.ReadToEnd());
            var users = StartedApp.Users;
            Assert.Equal(0, users.GetUser(0).Id);
        }

        [Fact]
        public void DataProtectionNoticeShowsUntilItIsAccepted()
        {
            var app = StartedApp.Start();
            var notice = Assert.IsType<DataProtectionPopupPage>(Assert.Single(PopupNavigation.Instance.PopupStack));
            var ok = notice.FindByName<Button>("DataProtectionButton");
            // The OK button stays hidden until the checkbox is ticked.
            Assert.False(ok.IsVisible);

            notice.FindByName<Plugin.InputKit.Shared.Controls.CheckBox>("CheckBox_DataProtection").IsChecked = true;
            Assert.True(ok.IsVisible);
            ok.SendClicked();
            app.PumpUntil(() => PopupNavigation.Instance.PopupStack.Count == 0);

            // The acceptance must outlive a restart: no notice pops up again.
            using var restarted = app.Restart();
            restarted.PumpUntil(() => restarted.MenuTitles != null);
            Assert.Empty(PopupNavigation.Instance.PopupStack);
        }

        [Fact]
        public void SideMenuOpensHomeMyDevicesAndSettingsThroughTheRouter()
        {
            using var app = StartedApp.Start();
            app.PumpUntil(() => app.MenuTitles != null);

            app.TapMenu("My devices");
            app.PumpUntil(() => app.Shown is MyDevicesPage);
            Assert.IsType<MyDevicesViewModel>(app.Router.GetCurrentViewModel());

            app.TapMenu("Settings");
            app.PumpUntil(() => app.Shown is AppSettingsPage);

            app.TapMenu("Home");
            app.PumpUntil(() => app.Shown is HomePage);
            // Going Home leaves a navigation stack with only the home view model.
            Assert.IsType<HomeViewModel>(Assert.Single(app.Router.NavigationStack));
        }

        [Fact]
        public void InPortraitSplitModeTheSideMenuStillOpensMyDevices()
        {
            using var app = StartedApp.Start();
            app.PumpUntil(() => app.MenuTitles != null);
            // A tablet in portrait split mode: the platform shows the menu beside the page and locks IsPresented.
            app.MainPage.IsPresented = true;
            app.MainPage.CanChangeIsPresented = false;

            app.TapMenu("My devices");
            app.PumpUntil(() => app.Shown is MyDevicesPage);
            // The locked IsPresented must stay true after the menu navigates.
            Assert.True(app.MainPage.IsPresented);
        }
    }
}
