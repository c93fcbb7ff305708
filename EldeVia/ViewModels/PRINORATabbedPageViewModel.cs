/*
 * A TabbedPage subclass that only forwards property-changing notifications, with the caller's
 * member name, unchanged to its base page.
 */
using System.Runtime.CompilerServices;
using Xamarin.Forms;

namespace EldeVia.ViewModels
{
    public class PRINORATabbedPageViewModel : TabbedPage
    {
        protected override void OnPropertyChanging([CallerMemberName] string propertyName = null)
        {
            base.OnPropertyChanging(propertyName);
        }
    }
}
