/*
 * Empty message type whose arrival alone signals a logout.
 */
namespace QuabeTro.Messages
{
    public class LogoutMessage
    {
        public LogoutMessage()
        {
        }
    }
}
