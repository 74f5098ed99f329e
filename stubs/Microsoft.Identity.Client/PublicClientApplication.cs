// Plain stand-in for MSAL's public client (Microsoft's sign-in is not rebuilt): the calls the app's IdentityService
// makes, answered from SignInStandIn.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Security;
using System.Threading.Tasks;

namespace Microsoft.Identity.Client
{
    public interface IAccount
    {
        string Username { get; }
    }

    internal class Account : IAccount
    {
        public Account(string username) { Username = username; }
        public string Username { get; }
    }

    public class AuthenticationResult
    {
        public AuthenticationResult(string accessToken, DateTimeOffset expiresOn)
        {
            AccessToken = accessToken;
            ExpiresOn = expiresOn;
            ExtendedExpiresOn = expiresOn;
        }

        public string AccessToken { get; }
        public DateTimeOffset ExpiresOn { get; }
        public DateTimeOffset ExtendedExpiresOn { get; }
        public bool IsExtendedLifeTimeToken => false;
    }

    public class MsalException : Exception
    {
        public MsalException(string message) : base(message) { }
    }

    public class MsalClientException : MsalException
    {
        public MsalClientException(string message) : base(message) { }
    }

    public class MsalServiceException : MsalException
    {
        public MsalServiceException(string message) : base(message) { }
    }

    public class MsalUiRequiredException : MsalException
    {
        public MsalUiRequiredException(string message) : base(message) { }
    }

    public interface IConfidentialClientApplication { }

    public interface IPublicClientApplication
    {
        Task<IEnumerable<IAccount>> GetAccountsAsync();
        Task RemoveAsync(IAccount account);
        AcquireTokenSilentParameterBuilder AcquireTokenSilent(IEnumerable<string> scopes, IAccount account);
        AcquireTokenInteractiveParameterBuilder AcquireTokenInteractive(IEnumerable<string> scopes);
        AcquireTokenByUsernamePasswordParameterBuilder AcquireTokenByUsernamePassword(IEnumerable<string> scopes, string username, SecureString password);
    }

    public class PublicClientApplicationBuilder
    {
        /// <summary>
        /// The client id and every setting below are ignored in this stub, while MSAL uses them to
        /// choose the authority, tenant and redirect.
        /// </summary>
        public static PublicClientApplicationBuilder Create(string clientId) => new PublicClientApplicationBuilder();
        public PublicClientApplicationBuilder WithIosKeychainSecurityGroup(string group) => this;
        public PublicClientApplicationBuilder WithRedirectUri(string uri) => this;
        public PublicClientApplicationBuilder WithTenantId(string tenant) => this;
        public PublicClientApplicationBuilder WithAuthority(string authority, bool validateAuthority) => this;
        public IPublicClientApplication Build() => new PublicClientApplication();
    }

    internal class PublicClientApplication : IPublicClientApplication
    {
        public Task<IEnumerable<IAccount>> GetAccountsAsync()
        {
            lock (SignInStandIn.Accounts)
                return Task.FromResult<IEnumerable<IAccount>>(SignInStandIn.Accounts.ToList());
        }

        public Task RemoveAsync(IAccount account)
        {
            lock (SignInStandIn.Accounts)
                SignInStandIn.Accounts.RemoveAll(a => a.Username == account?.Username);
            return Task.CompletedTask;
        }

        public AcquireTokenSilentParameterBuilder AcquireTokenSilent(IEnumerable<string> scopes, IAccount account) =>
            new AcquireTokenSilentParameterBuilder(() =>
            {
                bool cached;
                lock (SignInStandIn.Accounts)
                    cached = account != null && SignInStandIn.Accounts.Exists(a => a.Username == account.Username);
                if (!cached || !SignInStandIn.Users.TryGetValue(account.Username, out SignInUser user) || user.ExpiresOn <= DateTimeOffset.UtcNow)
                    throw new MsalUiRequiredException("No valid token in the cache: the user has to sign in.");
                return new AuthenticationResult(user.AccessToken, user.ExpiresOn);
            });

        /// <summary>
        /// Shows no sign-in page and ignores the scopes, unlike MSAL. The account is whatever
        /// SignInStandIn.NextInteractiveUser names, and that name is cleared for the next call.
        /// </summary>
        public AcquireTokenInteractiveParameterBuilder AcquireTokenInteractive(IEnumerable<string> scopes) =>
            new AcquireTokenInteractiveParameterBuilder(() =>
            {
                string username = SignInStandIn.NextInteractiveUser;
                SignInStandIn.NextInteractiveUser = null;
                return SignInStandIn.SignIn(username, u => true);
            });

        public AcquireTokenByUsernamePasswordParameterBuilder AcquireTokenByUsernamePassword(IEnumerable<string> scopes, string username, SecureString password) =>
            new AcquireTokenByUsernamePasswordParameterBuilder(() =>
                SignInStandIn.SignIn(username, u => u.Password == new NetworkCredential(string.Empty, password).Password));
    }

    public abstract class AbstractAcquireTokenParameterBuilder<T> where T : AbstractAcquireTokenParameterBuilder<T>
    {
        private readonly Func<AuthenticationResult> _run;
        internal AbstractAcquireTokenParameterBuilder(Func<AuthenticationResult> run) { _run = run; }
        public Task<AuthenticationResult> ExecuteAsync() => Task.Run(_run);
    }

    public class AcquireTokenSilentParameterBuilder : AbstractAcquireTokenParameterBuilder<AcquireTokenSilentParameterBuilder>
    {
        internal AcquireTokenSilentParameterBuilder(Func<AuthenticationResult> run) : base(run) { }
    }

    public class AcquireTokenByUsernamePasswordParameterBuilder : AbstractAcquireTokenParameterBuilder<AcquireTokenByUsernamePasswordParameterBuilder>
    {
        internal AcquireTokenByUsernamePasswordParameterBuilder(Func<AuthenticationResult> run) : base(run) { }
    }

    public class AcquireTokenInteractiveParameterBuilder : AbstractAcquireTokenParameterBuilder<AcquireTokenInteractiveParameterBuilder>
    {
        internal AcquireTokenInteractiveParameterBuilder(Func<AuthenticationResult> run) : base(run) { }
        public AcquireTokenInteractiveParameterBuilder WithParentActivityOrWindow(object parent) => this;
        public AcquireTokenInteractiveParameterBuilder WithUseEmbeddedWebView(bool useEmbeddedWebView) => this;
    }
}
