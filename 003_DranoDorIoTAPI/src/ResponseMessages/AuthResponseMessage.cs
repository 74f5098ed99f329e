namespace DranoDor.IoT.API.ResponseMessages
{
    /// <summary>
    /// The sign-in result the service calls are made with; names as in the token response.
    /// </summary>
    public class AuthResponseMessage
    {
        public string access_token { get; set; }

        public int expires_on { get; set; }
    }
}
