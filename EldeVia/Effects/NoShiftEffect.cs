/*
 * Routing effect that resolves to the platform effect registered as "EldeVia.NoShiftEffect".
 */
using Xamarin.Forms;

namespace EldeVia.Effects
{
    public class NoShiftEffect : RoutingEffect
    {
        public NoShiftEffect() : base("EldeVia.NoShiftEffect")
        {
        }
    }
}
