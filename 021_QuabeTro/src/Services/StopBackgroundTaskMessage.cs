/*
 * Message type with no members, so only its type carries meaning.
 */
namespace QuabeTro.Services
{
    public class StopBackgroundTaskMessage
    {
    }
}
