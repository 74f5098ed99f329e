/*
 * Signs users in against Azure AD through MSAL and publishes the resulting access token to
 * GlobalSettings.AuthResponseMsg and to SecureStorage under "AccessToken". One
 * IPublicClientApplication is built lazily by whichever of isValidToken or the two SignInAsync
 * overloads runs first. It is then shared with the others and with signOutAsync, which needs it to
 * exist already. Each sign-in path first tries the cached account silently and falls back to an
 * interactive or username/password flow only on MsalUiRequiredException. isValidToken never
 * prompts, and signOutAsync clears the token cache, the stored token and the current user.
 */
using Microsoft.Identity.Client;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Security;
using System.Threading.Tasks;
using Xamarin.Essentials;
using Xamarin.Forms;
using DranoDor.ModBusBLE;
using DranoDor.IoT.API.RequestMessages;
using System.Diagnostics;
using Newtonsoft.Json.Linq;
using DranoDor.IoT.API.ResponseMessages;
using QuabeTro.Services.Database;
using Splat;
using DranoDor.IoT.Models;
using Newtonsoft.Json;
using QuabeTro.Models;

namespace QuabeTro.Services
{
    public class IdentityService : IIdentityService, IEnableLogger
    {
        /// <summary>
        /// Created on first use by the token methods and reused afterwards. It holds MSAL's account
        /// and token cache.
        /// </summary>
        IPublicClientApplication _pca;
        IConfidentialClientApplication _app;
        /// <summary>
        /// Android and iOS get the same custom-scheme URI; any other platform gets an empty string.
        /// </summary>
        string RedirectUri
        {
            get
            {
                if (DeviceInfo.Platform == DevicePlatform.Android)
                {
                    return "quabetro://auth";

                }
                else if (DeviceInfo.Platform == DevicePlatform.iOS)
                {
                    return "quabetro://auth";
                }
                return string.Empty;
            }
        }
        /// <summary>
        /// Whatever is assigned here is handed to MSAL as the parent activity or window when
        /// SignInAsync() falls back to the interactive prompt.
        /// </summary>
        public static object ParentWindow { get; set; }
        private UserLiteDBService _userDBService = (UserLiteDBService)Locator.Current.GetService<LiteDBService<User>>();


        private AuthRequestMessage _authRequest;

        public IdentityService()
        {
            var azureAuthentication = "https://login.microsoftonline.com/" + GlobalSettings.Instance.Tenant + "/";
        }

        /// <summary>
        /// Used as the iOS keychain security group for MSAL's token cache.
        /// </summary>
        private string AppId { get; } = "com.solvero.quabetro";
        /// <summary>
        /// Evaluated once per instance. If Resource is R, the single requested scope is R/.default,
        /// which asks for the permissions configured for that resource.
        /// </summary>
        private string[] Scopes { get; } = new string[] { $"{GlobalSettings.Instance.Resource}/.default" };
        /// <summary>
        /// Checks for a usable token without any UI. Returns false when the cache holds no account
        /// or when any step throws, including MsalUiRequiredException. On success it refreshes
        /// CurrentUser from the local user database and republishes the token.
        /// </summary>
        public async Task<bool> isValidToken()
        {
            

            try
            {

                if (_pca == null)
                {

                    _pca = PublicClientApplicationBuilder.Create(GlobalSettings.Instance.ClientId)
                    .WithIosKeychainSecurityGroup(AppId)
                    .WithRedirectUri(RedirectUri)
                    .WithTenantId(GlobalSettings.Instance.Tenant)
                    .WithAuthority($"https://login.microsoftonline.com/" + GlobalSettings.Instance.Tenant + "/", true)
                    .Build();
                }
                var accounts = await _pca.GetAccountsAsync();
                var firstAccount = accounts.FirstOrDefault();
                if (firstAccount == null) return false;

                var result = await
                    _pca.AcquireTokenSilent(Scopes, firstAccount)
                        .ExecuteAsync();

                var db = (UserLiteDBService)Locator.Current.GetService<LiteDBService<User>>();

                // The local database is queried by the lowercased account username. When no user
                // matches, CurrentUser keeps its previous value.
                var userEmail = firstAccount.Username.ToLowerInvariant();
                var user = db.GetUser(userEmail);
                if (user != null)
                {
                    GlobalSettings.Instance.CurrentUser = user;
                }

                this.Log().Debug("DateTime UtcNow: " + DateTime.UtcNow.ToString());
                this.Log().Debug("DateTime Now: " + DateTime.Now.ToString());
                if (result.IsExtendedLifeTimeToken)
                {
                    string extendedExpiresOnZone = result.ExtendedExpiresOn.ToString();
                    this.Log().Debug("ExtendedExpiresOn: " + extendedExpiresOnZone);

                }

                DateTime expireOnZone = result.ExpiresOn.UtcDateTime;
                this.Log().Debug("ExpiresOn Utc: " + expireOnZone.ToString());

                var resultOffset = result.ExpiresOn.Offset;
                this.Log().Debug("expiresOn DateTime: " + resultOffset);

                // expires_on gets the expiry instant of ExpiresOn as Unix time in seconds.
                var authResult = new AuthResponseMessage
                {
                    access_token = result.AccessToken,
                    expires_on = (int)result.ExpiresOn.ToUnixTimeSeconds()
                };

                GlobalSettings.Instance.AuthResponseMsg = authResult;

                // GlobalSettings is updated first, so if this write throws, the in-memory token
                // stays set even though the method returns false.
                await SecureStorage.SetAsync("AccessToken", result?.AccessToken);
                
                return true;
            }
            catch (Exception e)
            {

                this.Log().Debug(e, "Exception when getting Token silently: ");

                return false;
            }


        }

        /// <summary>
        /// The silent attempt runs first, and only MsalUiRequiredException leads to the embedded
        /// web view prompt; any other exception from the silent path propagates to the caller. With
        /// no cached account, firstAccount is null and MSAL's silent call raises
        /// MsalUiRequiredException, so first-time users reach the prompt.
        /// </summary>
        public async Task<bool> SignInAsync()
        {

            try
            {
                if (_pca == null)
                {

                    _pca = PublicClientApplicationBuilder.Create(GlobalSettings.Instance.ClientId)
                    .WithIosKeychainSecurityGroup(AppId)
                    .WithRedirectUri(RedirectUri)
                    .WithTenantId(GlobalSettings.Instance.Tenant)
                    .WithAuthority($"https://login.microsoftonline.com/" + GlobalSettings.Instance.Tenant + "/", true)
                    .Build();
                }
                var azureAuthentication = "https://login.microsoftonline.com/" + GlobalSettings.Instance.Tenant + "/";
                var accounts = await _pca.GetAccountsAsync();
                var firstAccount = accounts.FirstOrDefault();

                var result = await
                    _pca.AcquireTokenSilent(Scopes, firstAccount)
                        .ExecuteAsync();
                var db = (UserLiteDBService)Locator.Current.GetService<LiteDBService<User>>();

                // The user is looked up by the username exactly as MSAL reports it, and
                // CurrentUser is assigned only on a match.
                if (db.GetUser(firstAccount.Username) != null)
                {
                    GlobalSettings.Instance.CurrentUser = db.GetUser(firstAccount.Username);
                }
                var authResult = new AuthResponseMessage
                {
                    access_token = result.AccessToken,
                    expires_on = (int)result.ExpiresOn.ToUnixTimeSeconds()
                };
                GlobalSettings.Instance.AuthResponseMsg = authResult;
                await SecureStorage.SetAsync("AccessToken", result?.AccessToken);
                
                return true;
            }
            catch (MsalUiRequiredException)
            {
                try
                {

                    // This branch publishes the token but does not look up or change CurrentUser.
                    var result = await _pca.AcquireTokenInteractive(Scopes)
                        .WithParentActivityOrWindow(ParentWindow)
                        .WithUseEmbeddedWebView(true)
                        .ExecuteAsync();

                    var authResult = new AuthResponseMessage
                    {
                        access_token = result.AccessToken,
                        expires_on = (int)result.ExpiresOn.ToUnixTimeSeconds()
                    };
                    await SecureStorage.SetAsync("AccessToken", result?.AccessToken);
                    GlobalSettings.Instance.AuthResponseMsg = authResult;
                    
                    return true;
                }
                catch (Exception e)
                {
                    this.Log().Debug(e.ToString());
                    return false;
                }
            }
        }


        /// <summary>
        /// Same silent-first pattern, but instead of showing a prompt it falls back to MSAL's
        /// username/password flow with the given credentials. Exceptions other than
        /// MsalUiRequiredException from the silent step reach the caller, and neither branch
        /// changes CurrentUser.
        /// </summary>
        public async Task<bool> SignInAsync(string username, SecureString password)
        {
            try
            {
                if (_pca == null)
                {
                    _pca = PublicClientApplicationBuilder.Create(GlobalSettings.Instance.ClientId)
                    .WithIosKeychainSecurityGroup(AppId)
                    .WithRedirectUri(RedirectUri)
                    .WithTenantId(GlobalSettings.Instance.Tenant)
                    .WithAuthority($"https://login.microsoftonline.com/" + GlobalSettings.Instance.Tenant + "/", true)
                    .Build();
                }

                var accounts = await _pca.GetAccountsAsync();

                var firstAccount = accounts.FirstOrDefault();

                var result = await
                    _pca.AcquireTokenSilent(Scopes, firstAccount)
                        .ExecuteAsync();
                this.Log().Debug("DateTime UtcNow: " + DateTime.UtcNow.ToString());
                this.Log().Debug("DateTime Now: " + DateTime.Now.ToString());
                if (result.IsExtendedLifeTimeToken)
                {
                    string extendedExpiresOnZone = result.ExtendedExpiresOn.ToString();
                    this.Log().Debug("ExtendedExpiresOn: " + extendedExpiresOnZone);

                }

                DateTime expireOnZone = result.ExpiresOn.UtcDateTime;
                this.Log().Debug("ExpiresOn Utc: " + expireOnZone.ToString());

                var resultOffset = result.ExpiresOn.Offset;
                this.Log().Debug("expiresOn DateTime: " + resultOffset);

                var authResult = new AuthResponseMessage
                {
                    access_token = result.AccessToken,
                    expires_on = (int)result.ExpiresOn.ToUnixTimeSeconds()
                };

                GlobalSettings.Instance.AuthResponseMsg = authResult;
                await SecureStorage.SetAsync("AccessToken", result?.AccessToken);
                
                return true;
            }
            catch (MsalUiRequiredException ex)
            {
                try
                {
                    var result = await _pca.AcquireTokenByUsernamePassword(Scopes, username, password)
                            .ExecuteAsync();

                    var authResult = new AuthResponseMessage
                    {
                        access_token = result.AccessToken,
                        expires_on = (int)result.ExpiresOn.ToUnixTimeSeconds()
                    };
                    await SecureStorage.SetAsync("AccessToken", result?.AccessToken);
                    GlobalSettings.Instance.AuthResponseMsg = authResult;

                    return true;
                }
                catch (Exception e)
                {
                    this.Log().Debug(e.ToString());
                    return false;
                }
            }

            
        }


        /// <summary>
        /// _pca is only created by the token methods, so calling this before any of them throws
        /// inside the try and returns false.
        /// </summary>
        public async Task<bool> signOutAsync()
        {
            try
            {
                var accounts = await _pca.GetAccountsAsync();

                // Removes accounts one at a time and re-reads the cache after each removal,
                // looping until MSAL reports none left.
                while (accounts.Any())
                {
                    await _pca.RemoveAsync(accounts.FirstOrDefault());
                    accounts = await _pca.GetAccountsAsync();
                }

                SecureStorage.Remove("AccessToken");
                
                GlobalSettings.Instance.CurrentUser = null;

                // Persists the Application properties after the user has been cleared.
                await Application.Current.SavePropertiesAsync();
                return true;
            }
            catch (Exception e)
            {
                this.Log().Debug(e.ToString());
                return false;
            }
        }


        /// <summary>
        /// Only builds a password-grant request from GlobalSettings and the arguments and remembers
        /// it in _authRequest; no network call happens here. The tenant is passed positionally as
        /// the last argument.
        /// </summary>
        public AuthRequestMessage CreateAuthorizationRequest(string username, string password, string url)
        {
            _authRequest = new AuthRequestMessage(grantType: "password",
                clientId: GlobalSettings.Instance.ClientId,
                clientSecret: GlobalSettings.Instance.ClientSecret,
                resource: GlobalSettings.Instance.Resource,
                userName: username,
                password: password,
                url: url, GlobalSettings.Instance.Tenant);
            return _authRequest;
        }


        /// <summary>
        /// Fetches the signed-in user's record from the user management API with the given bearer
        /// token. The raw response body is returned as a string without any status code check, so
        /// an error response's body is returned as well.
        /// </summary>
        public async Task<string> getUserDetailAsync(AuthResponseMessage token)
        {
            var url = GlobalSettings.Instance.UserManagementURL + $"/users/myself";

            var _client = new HttpClient
            {
                DefaultRequestHeaders = { Authorization = new AuthenticationHeaderValue("Bearer", token.access_token) }
            };

            var response = await _client.GetAsync(url);
            var result = await response.Content.ReadAsStringAsync();
            return result;
        }
    }
}
