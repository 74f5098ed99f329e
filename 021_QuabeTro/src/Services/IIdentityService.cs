using System.Security;
using System.Threading.Tasks;

namespace QuabeTro.Services
{
    /// <summary>
    /// Sign-in to the cloud account, as IdentityService does it.
    /// </summary>
    public interface IIdentityService
    {
        Task<bool> SignInAsync();
        Task<bool> SignInAsync(string username, SecureString password);
        Task<bool> isValidToken();
        Task<bool> signOutAsync();
    }
}
