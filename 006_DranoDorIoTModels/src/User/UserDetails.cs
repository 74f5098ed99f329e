/*
 * Carries a user's account data as read from JSON: identity and name fields, account and
 * invitation flags, organization and org unit, mobile devices, roles, and the profile that
 * ChangeUserProfile copies.
 */
using System;
using DranoDor.IoT.Models.Shared;
using System.Collections.Generic;
using Newtonsoft.Json;

namespace DranoDor.IoT.Models.User
{
    public class UserDetails
    {
        /// <summary>
        /// Reads as 0 when the JSON has no id.
        /// </summary>
        [JsonProperty("id")]
        public int Id { get; set; }

        [JsonProperty("accountEnabled")]
        public bool AccountEnabled { get; set; }

        [JsonProperty("givenName")]
        public string GivenName { get; set; }

        [JsonProperty("surname")]
        public string Surname { get; set; }

        [JsonProperty("salutation")]
        public string Salutation { get; set; }

        [JsonProperty("email")]
        public string Email { get; set; }

        [JsonProperty("userPrincipalName")]
        public string UserPrincipalName { get; set; }

        [JsonProperty("aadIncitationPending")]
        public bool AadIncitationPending { get; set; }

        /// <summary>
        /// Not nullable, so a missing value deserializes as DateTime.MinValue rather than null.
        /// </summary>
        [JsonProperty("aadInvitationDate")]
        public DateTime AadInvitationDate { get; set; }

        [JsonProperty("organization")]
        public Organisation Organization { get; set; }

        [JsonProperty("orgUnit")]
        public UserOrgUnit OrgUnit { get; set; }

        /// <summary>
        /// Both lists stay null when they are absent from the JSON, so check them before iterating
        /// MobileDevices or Roles.
        /// </summary>
        [JsonProperty("mobileDevices")]
        public List<MobileDevice> MobileDevices {get; set;}

        [JsonProperty("roles")]
        public List<string> Roles { get; set; }

        [JsonProperty("profile")]
        public UserProfile Profile { get; set; }
    }
}
