/*
 * Strips trailing line breaks from HTML labels after each Text update.
 */
using System;
using System.ComponentModel;
using Android.Content;
using Android.Graphics;
using LabelHtml.Forms.Plugin.Droid;
using EldeVia.Components;
using EldeVia.Droid.Renderers;
using EldeVia.Renderers;
using EldeVia.Services.Crashes;
using Xamarin.Forms;

[assembly: ExportRenderer(typeof(ExtendedHtmlLabel), typeof(ExtendedHtmlLabelRenderer))]
namespace EldeVia.Droid.Renderers
{
    public class ExtendedHtmlLabelRenderer : HtmlLabelRenderer
    {
        public ExtendedHtmlLabelRenderer(Context context) : base(context)
        {
        }
        protected override void OnElementPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            base.OnElementPropertyChanged(sender, e);
            // Only Text changes are handled, and blank control text is left as it is.
            if (e.PropertyName.Equals("Text") && Control != null && !string.IsNullOrWhiteSpace(Control.Text))
            {
                // TrimEnd removes every trailing '\n' but not spaces or '\r': "Hi\n\n" becomes
                // "Hi", while "Hi\r\n" becomes "Hi\r".
                if (Control.Text.EndsWith('\n'))
                    Control.Text = Control.Text.TrimEnd('\n');
            }
        }
    }
}
