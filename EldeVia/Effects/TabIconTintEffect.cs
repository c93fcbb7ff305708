/*
 * Routing effect that resolves to the platform effect registered as "EldeVia.TabIconTintEffect".
 */
using Xamarin.Forms;

namespace EldeVia.Effects
{
    public class TabIconTintEffect : RoutingEffect
    {
        public TabIconTintEffect() : base("EldeVia.TabIconTintEffect")
        {
        }
    }
}
