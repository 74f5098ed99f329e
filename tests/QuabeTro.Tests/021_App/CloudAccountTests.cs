using System;
using System.Linq;
using System.Threading.Tasks;
using Acr.UserDialogs;
using Microsoft.Identity.Client;
using QuabeTro.Services;
using Xamarin.Essentials;
using System.Reactive.Linq;
using QuabeTro.LanguageResources;
using QuabeTro.Models;
using QuabeTro.Pages;
using Xamarin.Forms;
using QuabeTro.Services.Database;
using Splat;
using Xunit;

namespace QuabeTro.Tests.App
{
    [Collection("App")]
    public class CloudAccountTests
    {
        [Fact]
        public async Task SignInAdoptsProfileAndMovesLocalDevices()
        {
            await using var cloud = await CloudAccount.StartAsync();
            var users = (UserLiteDBService)Locator.Current.GetService<LiteDBService<User>>();
            var device = new ZASimulatorDevice { ID = Guid.NewGuid(), Title = "Fan", ProductCode = "0100" };
            users.AddDevice(0, device);

            cloud.SignIn("mallory@example.org");
            Assert.True(cloud.Shown("Alert: : Login failed"));
            Assert.Equal(0, GlobalSettings.Instance.CurrentUser.Id);

            cloud.SignIn(CloudAccount.Name, true, true);
            Assert.Equal(7, GlobalSettings.Instance.CurrentUser.Id);
            Assert.Equal("de-DE", GlobalSettings.Instance.CurrentLanguage);
            Assert.Equal("US", GlobalSettings.Instance.MeasurementSystem);
            Assert.Equal(device.ID, Assert.Single(users.GetDevices(7)).ID);
            Assert.Empty(users.GetDevices(0));
            cloud.App.PumpUntil(() => cloud.App.MenuTitles.Count == 5);
        }
    
        [Fact]
        public async Task StartKeepsAValidSessionAndDropsAnExpiredOne()
        {
            await using var cloud = await CloudAccount.StartAsync();
            cloud.SignIn(CloudAccount.Name, false, false);

            cloud.Restart();
            cloud.App.PumpUntil(() => cloud.App.MenuTitles.Count == 5);
            Assert.Equal(7, GlobalSettings.Instance.CurrentUser.Id);

            SignInStandIn.Users[CloudAccount.Name].ExpiresOn = DateTimeOffset.UtcNow.AddMinutes(-1);
            cloud.Restart();
            Assert.False(await Locator.Current.GetService<IIdentityService>().isValidToken());
            Assert.Equal(3, cloud.App.MenuTitles.Count);
            Assert.Equal(0, GlobalSettings.Instance.CurrentUser.Id);
        }

        [Fact]
        public async Task LogOutEndsTheSession()
        {
            await using var cloud = await CloudAccount.StartAsync();
            cloud.SignIn(CloudAccount.Name, false, false);
            cloud.App.PumpUntil(() => cloud.App.MenuTitles.Count == 5);

            cloud.App.Answer(true);
            cloud.App.TapMenu("Log out");
            cloud.App.PumpUntil(() => cloud.App.MenuTitles.Count == 3);
            Assert.Equal(0, GlobalSettings.Instance.CurrentUser.Id);
            Assert.Null(await SecureStorage.GetAsync("AccessToken"));

            cloud.Restart();
            Assert.False(await Locator.Current.GetService<IIdentityService>().isValidToken());
        }
    
        [Fact]
        public async Task PersonalDataIsSavedButNotWithARequiredFieldEmpty()
        {
            await using var cloud = await CloudAccount.StartAsync();
            cloud.SignIn(CloudAccount.Name, false, false);
            var page = cloud.OpenProfile<PersonalDataPage>(AppResources.PersonalData);
            cloud.App.PumpUntil(() => page.FindByName<Entry>("UserFirstName").Text == "Anna");

            page.FindByName<Entry>("UserFirstName").Text = "Anne";
            page.ViewModel.SaveChanges.Execute().Subscribe();
            cloud.App.PumpUntil(() => cloud.Shown(AppResources.SavedChanges));
            Assert.Equal("Anne", (string)cloud.Details["givenName"]);

            page.FindByName<Entry>("UserLastName").Text = "";
            page.ViewModel.SaveChanges.Execute().Subscribe();
            cloud.App.PumpUntil(() => cloud.Shown(AppResources.FillOutMandatory));
            Assert.Equal("Berg", (string)cloud.Details["surname"]);
        }

        [Fact]
        public async Task OrganisationOfTheSignedInUserShows()
        {
            await using var cloud = await CloudAccount.StartAsync();
            cloud.SignIn(CloudAccount.Name, false, false);
            var page = cloud.OpenProfile<OrganisationPage>(AppResources.Organisation);

            cloud.App.PumpUntil(() => page.FindByName<Entry>("UserOrganisationName").Text == "Fans Ltd");
            Assert.Equal("Gold", page.FindByName<Entry>("UserOrganisationServiceLevel").Text);
        }
    }
}
