/*
 * Cross-platform handle for the platform effect registered as "QuabeTro.EntryLineColorEffect".
 */
using Xamarin.Forms;

namespace QuabeTro.Effects
{
    public class EntryLineColorEffect : RoutingEffect
    {
        public EntryLineColorEffect() : base("QuabeTro.EntryLineColorEffect")
        {

        }
    }
}
