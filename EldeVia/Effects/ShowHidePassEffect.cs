/*
 * Routing effect resolving to "EldeVia.ShowHidePassEffect" that also carries an EntryText string
 * for the platform effect.
 */
using Xamarin.Forms;

namespace EldeVia.Effects
{
    public class ShowHidePassEffect : RoutingEffect
    {
        public string EntryText { get; set; }

        public ShowHidePassEffect() : base("EldeVia.ShowHidePassEffect")
        {
        }
    }
}
