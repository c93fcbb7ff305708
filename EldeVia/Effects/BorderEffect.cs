/*
 * Routing effect that resolves to the platform effect registered as "EldeVia.BorderEffect".
 */
using Xamarin.Forms;

namespace EldeVia.Effects
{
    public class BorderEffect : RoutingEffect
    {
        public BorderEffect() : base("EldeVia.BorderEffect")
        {
        }
    }
}
