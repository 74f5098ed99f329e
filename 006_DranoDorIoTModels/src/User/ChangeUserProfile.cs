/*
 * Holds the subset of a user's details sent when the profile is changed.
 */
using Newtonsoft.Json;
using DranoDor.IoT.Models.Shared;

namespace DranoDor.IoT.Models.User
{
    public class ChangeUserProfile
    {
        /// <summary>
        /// Copies five fields from userDetails and leaves out id, roles and organization. Profile
        /// is shared by reference, not copied, and a null argument throws NullReferenceException.
        /// </summary>
        public ChangeUserProfile(UserDetails userDetails)
        {
            Email = userDetails.Email;
            GivenName = userDetails.GivenName;
            Profile = userDetails.Profile;
            Salutation = userDetails.Salutation;
            Surname = userDetails.Surname;
        }

        [JsonProperty("email")]
        public string Email { get; set; }

        [JsonProperty("givenName")]
        public string GivenName { get; set; }

        [JsonProperty("profile")]
        public UserProfile Profile { get; set; }

        [JsonProperty("salutation")]
        public string Salutation { get; set; }

        [JsonProperty("surname")]
        public string Surname { get; set; }
    }
}
