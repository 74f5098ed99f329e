// Plain stand-in for Microsoft's sign-in service behind MSAL (not rebuilt): the host or a test names the
// users that may sign in and the access token each gets (the token the cloud backend stand-in accepts).
// An interactive sign-in signs in as NextInteractiveUser; an unknown user or a wrong password is refused; a
// sign-in gives the token a new hour of life.
using System;
using System.Collections.Generic;

namespace Microsoft.Identity.Client
{
    public class SignInUser
    {
        public string Password { get; set; }
        public string AccessToken { get; set; }
        public DateTimeOffset ExpiresOn { get; set; } = DateTimeOffset.UtcNow.AddHours(1);
    }

    public static class SignInStandIn
    {
        public static Dictionary<string, SignInUser> Users { get; } = new Dictionary<string, SignInUser>(StringComparer.OrdinalIgnoreCase);

        /// <summary>The user who completes the next interactive sign-in; null cancels it.</summary>
        public static string NextInteractiveUser { get; set; }

        /// <summary>The signed-in accounts (MSAL's token cache), kept for the life of the process; a test empties it for a new phone.</summary>
        public static List<IAccount> Accounts { get; } = new List<IAccount>();

        internal static AuthenticationResult SignIn(string username, Func<SignInUser, bool> check)
        {
            if (username == null)
                throw new MsalClientException("The user canceled the sign-in.");
            if (!Users.TryGetValue(username, out SignInUser user) || !check(user))
                throw new MsalServiceException("The user or password is not known.");
            lock (Accounts)
                if (!Accounts.Exists(a => string.Equals(a.Username, username, StringComparison.OrdinalIgnoreCase)))
                    Accounts.Add(new Account(username));
            user.ExpiresOn = DateTimeOffset.UtcNow.AddHours(1);
            return new AuthenticationResult(user.AccessToken, user.ExpiresOn);
        }
    }
}
