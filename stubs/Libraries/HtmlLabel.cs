// Stand-in for LabelHtml.Forms.Plugin.Abstractions.HtmlLabel: a Label whose Text is HTML, with LinkColor,
// UnderlineText and the Navigating event. Nothing is rendered; SendNavigating(url) is the device/test hook that
// stands for tapping a link: it raises Navigating and, unless a handler cancels, opens the link in the browser
// (recorded in Xamarin.Essentials.ExternalRequests). The namespace HtmlLabel.Forms.Plugin.Abstractions is left
// out on purpose: declaring it would make a global namespace `HtmlLabel` that hides this type.
using System;
using Xamarin.Forms;

namespace LabelHtml.Forms.Plugin.Abstractions
{
    public class HtmlLabel : Label
    {
        public static readonly BindableProperty LinkColorProperty =
            BindableProperty.Create(nameof(LinkColor), typeof(Color), typeof(HtmlLabel), Color.Default);
        public static readonly BindableProperty UnderlineTextProperty =
            BindableProperty.Create(nameof(UnderlineText), typeof(bool), typeof(HtmlLabel), true);

        public Color LinkColor { get => (Color)GetValue(LinkColorProperty); set => SetValue(LinkColorProperty, value); }
        public bool UnderlineText { get => (bool)GetValue(UnderlineTextProperty); set => SetValue(UnderlineTextProperty, value); }

        public event EventHandler<WebNavigatingEventArgs> Navigating;

        /// <summary>Taps the link <paramref name="url"/>: raises Navigating; returns true when a handler cancelled it,
        /// otherwise records a "browser" request and returns false.</summary>
        public bool SendNavigating(string url)
        {
            var args = new WebNavigatingEventArgs(WebNavigationEvent.NewPage, new UrlWebViewSource { Url = url }, url);
            Navigating?.Invoke(this, args);
            if (args.Cancel) return true;
            Xamarin.Essentials.ExternalRequests.Add("browser", url);
            return false;
        }
    }
}
