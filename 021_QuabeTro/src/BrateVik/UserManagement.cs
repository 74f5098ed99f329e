/*
 * Wraps the user-management REST service and the identity service for the app. Sign-in and
 * sign-out go to the identity service resolved from the Splat locator. Each HTTP method builds its
 * own HttpClient on GlobalSettings.UserManagementURL and reads the bearer token from secure
 * storage on every call. getUserAsync builds on getUserDetailAsync. changeMyProfile serializes a
 * profile through GenerateStreamFromString and posts it with changeMyProfileApi. The constructor
 * resolves its services and initializes the cloud client, so both must be registered before an
 * instance is created.
 */
using Newtonsoft.Json;
using System;
using System.IO;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Text;
using System.Threading.Tasks;
using DranoDor.IoT.API;
using QuabeTro.Services;
using QuabeTro.Services.Database;
using Splat;
using QuabeTro.Models;
using Xamarin.Essentials;
using DranoDor.IoT.Models.User;
using Xamarin.Forms;

namespace QuabeTro.BrateVik
{
    //Contact point for the user management module
    public class UserManagement : IEnableLogger
    {
        private ZaCloudClient _zaCloudClient;
        private IIdentityService _identityService;

        /// <summary>
        /// Resolved during field initialization, which runs before the constructor body. The
        /// explicit cast throws if the registered LiteDBService&lt;User&gt; is some other subtype.
        /// </summary>
        private UserLiteDBService _userDBService = (UserLiteDBService)Locator.Current.GetService<LiteDBService<User>>();

        public UserManagement()
        {
            _zaCloudClient = Locator.Current.GetService<ZaCloudClient>();
            _identityService = Locator.Current.GetService<IIdentityService>();
            // The auth response and URL are passed as they stand when this object is constructed,
            // so GlobalSettings must already hold them.
            _zaCloudClient.initClient(GlobalSettings.Instance.AuthResponseMsg, GlobalSettings.Instance.UserManagementURL);

        }

        public async Task<bool> SignInAsync()
        {
            return await _identityService.SignInAsync();
        }

        public async Task<string> getAccessToken()
        {
            return await SecureStorage.GetAsync("AccessToken");
        }

        /// <summary>
        /// The writer uses StreamWriter's default UTF-8 encoding. Flush pushes the buffered text
        /// into the stream, and resetting Position to 0 lets a reader start at the first byte;
        /// without it StreamContent would send an empty body. The writer is not disposed, because
        /// disposing it would also close the returned stream. A null string yields an empty stream.
        /// </summary>
        public static Stream GenerateStreamFromString(string s)
        {
            MemoryStream stream = new MemoryStream();
            StreamWriter writer = new StreamWriter(stream);
            writer.Write(s);
            writer.Flush();
            stream.Position = 0;
            return stream;
        }

        /// <summary>
        /// Returns the raw JSON body of GET /users/myself on a 2xx status and null on any other
        /// status.
        /// </summary>
        public async Task<string> getUserDetailAsync()
        {
            var client = new HttpClient();
            client.BaseAddress = new Uri(GlobalSettings.Instance.UserManagementURL);
            client.DefaultRequestHeaders.Accept.Clear();
            client.DefaultRequestHeaders.Accept.Add(new MediaTypeWithQualityHeaderValue("application/json"));

            string accessToken = await getAccessToken();
            client.DefaultRequestHeaders.Authorization =
                    new AuthenticationHeaderValue("Bearer", accessToken);

            // The leading slash makes this path resolve from the host root, so any path in the
            // base URL is dropped; with a base path of /api the request still goes to
            // /users/myself.
            string url = "/users/myself";
            var response = await client.GetAsync(url);

            if (response.IsSuccessStatusCode)
            {
                return await response.Content.ReadAsStringAsync();
            }
            return null;
        }

        /// <summary>
        /// Null means the request did not succeed. Ignore makes JSON nulls leave the property's
        /// default instead of assigning null.
        /// </summary>
        public async Task<UserDetails> getUserAsync()
        {
            string response = await getUserDetailAsync();
            if (response == null)
            {
                return null;
            }

            JsonSerializerSettings settings = new JsonSerializerSettings
            {
                NullValueHandling = NullValueHandling.Ignore
            };
            UserDetails userDetails = JsonConvert.DeserializeObject<UserDetails>(response, settings);
            return userDetails;
        }

        public async Task<HttpResponseMessage> registerPnsHandleAsync()
        {
            // An absolute URL built by concatenation keeps any path in UserManagementURL, and
            // BaseAddress is not used for it.
            var url = $"{GlobalSettings.Instance.UserManagementURL}/users/notificationIdentifier";
            var client = new HttpClient();
            client.BaseAddress = new Uri(GlobalSettings.Instance.UserManagementURL);
            client.DefaultRequestHeaders.Accept.Clear();
            client.DefaultRequestHeaders.Accept.Add(new MediaTypeWithQualityHeaderValue("application/json"));

            string accessToken = await getAccessToken();
            client.DefaultRequestHeaders.Authorization =
                    new AuthenticationHeaderValue("Bearer", accessToken);

            // Getting Registration Handle from the Notification Hub
            string pnsHandle = (string)Application.Current.Properties["PnsRegistrationId"];

            // Getting Platform from Device
            string platform = Device.RuntimePlatform;
            // Serializes as {"notificationIdentifier": ..., "platform": ...} through the
            // JsonProperty names. RuntimePlatform gives values such as "Android" or "iOS". The
            // Properties indexer throws if "PnsRegistrationId" was never stored.
            var temp = new PnsHandle(pnsHandle, platform);
            var content = new StringContent(JsonConvert.SerializeObject(temp), Encoding.UTF8, "application/json"); ;

            // The response is returned unchecked, so the caller decides what a failure status
            // means.
            return await client.PostAsync(url, content);
        }

        /// <summary>
        /// Returns the body even on failure, so callers can show or log the server's error text
        /// alongside the success flag.
        /// </summary>
        public async Task<(bool, string)> changeMyProfileApi(HttpContent content)
        {
            var client = new HttpClient();
            client.BaseAddress = new Uri(GlobalSettings.Instance.UserManagementURL);
            client.DefaultRequestHeaders.Accept.Clear();
            client.DefaultRequestHeaders.Accept.Add(new MediaTypeWithQualityHeaderValue("application/json"));

            string accessToken = await getAccessToken();
            client.DefaultRequestHeaders.Authorization =
                    new AuthenticationHeaderValue("Bearer", accessToken);

            string serviceMethod = @"/users/changeMyProfile";

            var response = await client.PostAsync(serviceMethod, content);
            string responseString = await response.Content.ReadAsStringAsync();

            return (response.IsSuccessStatusCode, responseString);
        }

        public async Task<bool> changeMyProfile(ChangeUserProfile changedUserProfile)
        {
            JsonSerializerSettings settings = new JsonSerializerSettings
            {
                NullValueHandling = NullValueHandling.Ignore
            };
            // Ignore omits null properties from the JSON, so only the fields set on the profile
            // are sent to the server.
            var content = new StreamContent(GenerateStreamFromString(JsonConvert.SerializeObject(changedUserProfile, Newtonsoft.Json.Formatting.None, settings)));
            content.Headers.ContentType = new MediaTypeHeaderValue("application/json");
            (bool isSuccessfull, string response) = await changeMyProfileApi(content);
            // The response text is discarded here; only the status outcome reaches the caller.
            return isSuccessfull;
        }

        public async Task<bool> signOutAsync()
        {
            return await _identityService.signOutAsync();
        }
    }

    /// <summary>
    /// Request body for notification registration. The parameterless constructor lets serializers
    /// create it.
    /// </summary>
    [Serializable]
    public class PnsHandle
    {
        [JsonProperty("notificationIdentifier")]
        public string notificationIdentifier { get; set; }

        [JsonProperty("platform")]
        public string platform { get; set; }

        public PnsHandle()
        {

        }
        public PnsHandle(string notificationId, string devicePlatform)
        {
            notificationIdentifier = notificationId;
            platform = devicePlatform;
        }
    }
}
