/*
 * Attaching this behavior hides the view, then fades it in and scales it to 1.2 over five seconds.
 */
using System;
using System.Threading.Tasks;
using Xamarin.Forms;

namespace ZoomIn.ViewModel
{
    public class ZoomInBehavior : Behavior<View>
    {
        protected override async void OnAttachedTo(View bindable)
        {
            base.OnAttachedTo(bindable);

            bindable.Opacity = 0;

            // Both animations run together, and OnAttachedTo returns before they finish.
            await Task.WhenAll(
                bindable.ScaleTo(1.2, 5000, Easing.SinOut),
                bindable.FadeTo(1, 5000, Easing.SinOut)
                );
        }
    }
}
