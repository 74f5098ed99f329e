using System;
using System.Globalization;
using System.Linq;
using System.Net;
using System.Threading.Tasks;
using Acr.UserDialogs;
using CloudBackend;
using DranoDor.IoT.API;
using DranoDor.IoT.API.ResponseMessages;
using DranoDor.IoT.Models.ProductVariants.Devices;
using DranoDor.IoT.Models.Shared;
using Microsoft.Identity.Client;
using Newtonsoft.Json.Linq;
using QuabeTro.LanguageResources;
using QuabeTro.Messages;
using QuabeTro.Pages;
using QuabeTro.Services;
using QuabeTro.Tests.IoTAPI;
using Xamarin.Forms;
using Xunit;
using Device = DranoDor.IoT.Models.ProductVariants.Devices.Device;

namespace QuabeTro.Tests.App
{
    /// <summary>
    /// The backend stand-in with one cloud user, who may sign in at the sign-in stand-in, and the app started against
    /// it through the host's setting QUABETRO_BACKEND_URL.
    /// </summary>
    internal sealed class CloudAccount : IAsyncDisposable
    {
        public const string Name = "anna@example.org";
        public const string Token = "anna-token";

        public CloudBackendServer Backend { get; } = new CloudBackendServer();

        public StartedApp App { get; private set; }

        /// <summary>The user's details at the backend.</summary>
        public JObject Details => Backend.Tokens[Token];

        public static async Task<CloudAccount> StartAsync()
        {
            var cloud = new CloudAccount();
            cloud.Backend.Tokens[Token] = JObject.FromObject(new
            {
                id = 7, email = "Anna@example.org", givenName = "Anna", surname = "Berg", salutation = "Ms",
                organization = new { name = "Fans Ltd", organizationType = "Customer", country = "DE", serviceLevel = "Gold" },
                profile = new { preferredLanguage = "de", measurementSystem = "imperial", country = "DE" },
            });
            SignInStandIn.Users[Name] = new SignInUser { Password = "secret", AccessToken = Token };
            lock (SignInStandIn.Accounts)
                SignInStandIn.Accounts.Clear();
            await cloud.Backend.StartAsync();
            Environment.SetEnvironmentVariable("QUABETRO_BACKEND_URL", cloud.Backend.Url);
            UserDialogs.Answers.Clear();
            cloud.App = StartedApp.Start();
            cloud.App.PumpUntil(() => cloud.App.MenuTitles != null);
            return cloud;
        }

        /// <summary>Taps the profile button on Home and signs in as that user with these answers to the questions.</summary>
        public void SignIn(string user, params object[] answers)
        {
            UserDialogs.Shown.Clear();
            SignInStandIn.NextInteractiveUser = user;
            App.Answer(answers);
            App.PumpUntil(() => App.Shown is HomePage home && home.ToolbarItems[0].Command != null);
            App.Shown.ToolbarItems[0].Command.Execute(null);
            App.PumpUntil(() => UserDialogs.Shown.Any(shown => shown.StartsWith("Toast") || shown.StartsWith("Alert")));
        }

        /// <summary>Registers a gateway or a device at the backend, as the user's web portal does.</summary>
        public async Task RegisterAsync(Device device, bool gateway = false)
        {
            var client = new ZaCloudClient();
            client.initClient(new AuthResponseMessage { access_token = Token }, Backend.Url);
            var devices = client.deviceController.Value;
            var created = gateway ? await devices.createCommEndpointAsync(Cloud.Json(new GatewayCreateCommand(device)))
                : await devices.createDeviceAsync(Cloud.Json(new DeviceCreateCommand(device)));
            Assert.Equal(HttpStatusCode.Created, created.StatusCode);
        }

        /// <summary>Opens "Profile data" from the side menu and taps the row of that title; gives the page that opens.</summary>
        public T OpenProfile<T>(string row) where T : Page
        {
            App.TapMenu(AppResources.ProfileData);
            App.PumpUntil(() => App.Shown is ProfilePage page && page.ViewModel.ProfileData?.Count == 4);
            var profile = (ProfilePage)App.Shown;
            profile.FindByName<ListView>("ListViewProfile").NotifyRowTapped(profile.ViewModel.ProfileData.ToList().FindIndex(item => item.Title == row), null);
            App.PumpUntil(() => App.Shown is T);
            return (T)App.Shown;
        }

        /// <summary>Stops the app and starts it again in the same data folder (by a tap on that notification).</summary>
        public void Restart(string notificationId = null)
        {
            App = App.Restart(notificationId);
            App.PumpUntil(() => App.MenuTitles != null);
        }

        public bool Shown(string dialog) => UserDialogs.Shown.Any(shown => shown.Contains(dialog));

        public async ValueTask DisposeAsync()
        {
            App.Dispose();
            // The next test's app starts as in a new process: nobody signed in, no gateway chosen, in English.
            GlobalSettings.Instance.CurrentUser = null;
            GlobalSettings.Instance.AuthResponseMsg = null;
            GlobalSettings.Instance.GatewayId = null;
            DependencyService.Get<ILocalize>().SetLocale(new CultureInfo("en-US"));
            MessagingCenter.Send<object, CultureChangedMessage>(this, "CultureChangedMessage", new CultureChangedMessage("en-US"));
            SignInStandIn.Users.Remove(Name);
            Environment.SetEnvironmentVariable("QUABETRO_BACKEND_URL", null);
            await Backend.DisposeAsync();
        }
    }
}
