/*
 * Styles the native text box behind an ExtendedEntry on Android. It uses the form_entry background
 * and the element's text color, sets the alignment to Inherit and centers the text with Gravity on
 * both axes. Styling runs only when both the control and the element exist. Errors are logged
 * through CrashesService instead of being rethrown.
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

[assembly: ExportRenderer(typeof(EldeVia.Components.PelteDex.ExtendedEntry), typeof(ExtendedEntryRenderer))]
namespace EldeVia.Droid.Renderers
{
    public class ExtendedEntryRenderer : EntryRenderer
    {
        public ExtendedEntryRenderer(Context context) : base(context)
        {
        }


        protected override void OnElementChanged(ElementChangedEventArgs<Entry> e)
        {
            base.OnElementChanged(e);
            if (Control != null && Element != null)
            {
                try
                {
                    Control.Background = Application.Context.GetDrawable(Resource.Drawable.form_entry);
                    Control.SetTextColor(Element.TextColor.ToAndroid());
                    Control.TextAlignment = Android.Views.TextAlignment.Inherit;
                    // Center combines the horizontal and vertical centering flags, so text sits in
                    // the middle of the box both ways.
                    Control.Gravity = GravityFlags.Center;

                }
                catch (Exception Apiex)
                {
                    // A new CrashesService is created for each failure, and the exception is
                    // reported with this renderer's name and method name.
                    var crash = new CrashesService();
                    crash.LogError(Apiex, Settings.Username ?? string.Empty, "ExtendedEntryRenderer", "OnElementChanged");
                }
            }
        }
    }
}
