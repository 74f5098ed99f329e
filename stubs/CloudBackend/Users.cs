// Stand-in for the cloud service (see CloudBackendServer.cs): the signed-in user's details,
// profile and phone registrations.
using System.Linq;
using Newtonsoft.Json.Linq;

namespace CloudBackend
{
    public partial class CloudBackendServer
    {
        private static readonly string[] ProfileFields = { "email", "givenName", "profile", "salutation", "surname" };

        private void MapUsers()
        {
            Map("GET", "users/myself", c => c.User);
            Map("POST", "users/changeMyProfile", c =>
            {
                foreach (var field in ProfileFields.Where(f => c.Json[f] != null))
                {
                    c.User[field] = c.Json[field];
                }
                return c.User;
            });
            Map("POST", "users/notificationIdentifier", c =>
            {
                var phones = c.User["mobileDevices"] as JArray ?? new JArray();
                foreach (var same in phones.Where(p => p["notificationIdentifier"].Equals(c.Json["notificationIdentifier"])).ToList())
                {
                    phones.Remove(same);
                }
                phones.Add(new JObject { ["userId"] = c.User["id"], ["platform"] = c.Json["platform"], ["notificationIdentifier"] = c.Json["notificationIdentifier"] });
                c.User["mobileDevices"] = phones;
                return new JObject();
            });
        }
    }
}
