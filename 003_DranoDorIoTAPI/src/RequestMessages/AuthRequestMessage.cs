namespace DranoDor.IoT.API.RequestMessages
{
    /// <summary>
    /// A password-grant token request; names as in the token request form.
    /// </summary>
    public class AuthRequestMessage
    {
        public AuthRequestMessage(string grantType, string clientId, string clientSecret, string resource, string userName, string password, string url, string tenant)
        {
            grant_type = grantType;
            client_id = clientId;
            client_secret = clientSecret;
            this.resource = resource;
            username = userName;
            this.password = password;
            this.url = url;
            this.tenant = tenant;
        }

        /// <summary>
        /// The lower-case property names are the form's field names, so renaming one changes what
        /// gets sent.
        /// </summary>
        public string grant_type { get; set; }
        public string client_id { get; set; }
        public string client_secret { get; set; }
        public string resource { get; set; }
        public string username { get; set; }
        public string password { get; set; }
        public string url { get; set; }
        public string tenant { get; set; }
    }
}
