/*
 * Cross-platform handle that resolves to the platform effect registered under the id
 * "QuabeTro.NoShiftEffect".
 */
using NLog;
using Xamarin.Forms;

namespace QuabeTro.Effects
{
    public class NoShiftEffect : RoutingEffect
    {
        private static Logger logger = LogManager.GetCurrentClassLogger();

        public NoShiftEffect() : base("QuabeTro.NoShiftEffect")
        {

        }

    }
}
