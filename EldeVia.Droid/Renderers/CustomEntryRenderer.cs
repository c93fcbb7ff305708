/*
 * Styles the native text box behind a CustomEntry on Android with the form_entry background and
 * the element's text color. Text is centered vertically and left at the start horizontally.
 * Styling runs once the base renderer has built the control. Any exception is logged with the
 * current username, or an empty string when none is set, and then swallowed.
 */
using System;
using Android.Content;
using Android.Graphics.Drawables;
using Android.Views;
using EldeVia.Droid.Renderers;
using EldeVia.Renderers;
using EldeVia.Services.Crashes;
using Xamarin.Forms;
using Xamarin.Forms.Platform.Android;
using ColorAndroid = Android.Graphics.Color;
using Application = Android.App.Application;

[assembly: ExportRenderer(typeof(EldeVia.Components.PelteDex.CustomEntry), typeof(CustomEntryRenderer))]
namespace EldeVia.Droid.Renderers
{
    public class CustomEntryRenderer : EntryRenderer
    {
        public CustomEntryRenderer(Context context) : base(context)
        {
        }


        protected override void OnElementChanged(ElementChangedEventArgs<Entry> e)
        {
            // The base call must run first, because it creates Control and sets Element, which the
            // null check and the styling depend on.
            base.OnElementChanged(e);
            if (Control != null && Element != null)
            {
                try
                {
                    Control.Background = Application.Context.GetDrawable(Resource.Drawable.form_entry); ;
                    Control.SetTextColor(Element.TextColor.ToAndroid());
                    Control.TextAlignment = Android.Views.TextAlignment.Inherit;
                    // CenterVertical sets only the vertical axis, so text keeps the default
                    // horizontal start position rather than being centered.
                    Control.Gravity = GravityFlags.CenterVertical;

                }
                catch (Exception Apiex)
                {
                    var crash = new CrashesService();
                    crash.LogError(Apiex, Settings.Username ?? string.Empty, "CustomEntryRenderer", "OnElementChanged");
                }
            }
        }
    }
}
