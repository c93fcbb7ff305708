/*
 * A Xamarin.Forms Button subclass that adds nothing to its base behavior.
 */
using Xamarin.Forms;

namespace EldeVia.Components.PRINORAButton
{
    public class PRINORAButton : Button
    {
        public PRINORAButton()
        {
        }

    }
}
