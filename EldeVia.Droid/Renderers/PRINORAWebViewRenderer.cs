/*
 * Hooks the custom WebView into Android page loading. The renderer marks the element as loading
 * and installs a client that lets InterceptUrlCommand decide whether each navigation is cancelled.
 * When a page finishes, the client runs NavigatedCommand, removes several page elements by class
 * name with injected JavaScript, and shows the view 300 ms later. On failure during page finish,
 * the view is still made visible.
 */
using System;
using System.Threading.Tasks;
using Android.Content;
using Android.Net;
using Android.Runtime;
using Android.Views;
using Android.Webkit;
using Android.Widget;
using Prism.Common;
using EldeVia.Components.PRINORAWebView;
using EldeVia.Droid.Renderers;
using EldeVia.Services.Crashes;
using Xamarin.Forms;
using Xamarin.Forms.Platform.Android;
using Xamarin.Forms.PlatformConfiguration.AndroidSpecific;

[assembly: ExportRenderer(typeof(EldeVia.Components.PRINORAWebView.PRINORAWebView), typeof(PRINORAWebViewRenderer))]
namespace EldeVia.Droid.Renderers
{
    public class PRINORAWebViewRenderer : WebViewRenderer
    {
        public PRINORAWebViewRenderer(Context context) : base(context)
        {
        }

        protected override void OnElementChanged(ElementChangedEventArgs<Xamarin.Forms.WebView> e)
        {
            base.OnElementChanged(e);
            try
            {
                // The cast assumes the element is the custom WebView, the type this renderer is
                // exported for.
                if (Control != null && e.NewElement != null && Element != null)
                {
                    (Element as EldeVia.Components.PRINORAWebView.PRINORAWebView).IsLoading = true;
                    Control.SetWebViewClient(new PRINORAWebviewClient(e.NewElement as EldeVia.Components.PRINORAWebView.PRINORAWebView));
                }
            }
            catch (Exception Apiex)
            {
                var crash = new CrashesService();
                crash.LogError(Apiex, Settings.Username ?? string.Empty, "PRINORAWebViewRenderer", "OnElementChanged");
            }

        }

        class PRINORAWebviewClient : WebViewClient
        {
            EldeVia.Components.PRINORAWebView.PRINORAWebView Element
            {
                get;
                set;
            }

            public PRINORAWebviewClient(EldeVia.Components.PRINORAWebView.PRINORAWebView element) : base()
            {
                Element = element;
            }

            /// <summary>
            /// The return value tells Android who handles the URL: false lets the WebView load it,
            /// true cancels it. With no element or command, or after an exception, loading
            /// proceeds.
            /// </summary>
            public override bool ShouldOverrideUrlLoading(Android.Webkit.WebView view, IWebResourceRequest request)
            {
                try
                {
                    var url = request.Url;
                    if (Element != null && Element.InterceptUrlCommand != null)
                    {
                        var args = new InterceptUrlEvent() { Url = url.ToString() };

                        // Runs without a CanExecute check. It has to set args.Intercepted
                        // synchronously, because the flag is read right after.
                        Element.InterceptUrlCommand.Execute(args);
                        Element.IsLoading = true;

                        // If not intercepted, IsLoading stays true while the WebView loads the URL
                        // itself. If intercepted, the load is cancelled and IsLoading is reset.
                        if (!args.Intercepted)
                            return false;

                        Element.IsLoading = false;
                        return true;
                    }
                    else
                        return false;
                }
                catch (Exception Apiex)
                {
                    var crash = new CrashesService();
                    crash.LogError(Apiex, Settings.Username ?? string.Empty, "PRINORAWebviewClient", "ShouldOverrideUrlLoading");
                    return false;
                }
            }

            public async override void OnPageFinished(Android.Webkit.WebView view, string url)
            {
                try
                {
                    if (Element != null && Element.NavigatedCommand != null)
                    {
                        if (Element.NavigatedCommand.CanExecute(null))
                        {
                            Element.NavigatedCommand.Execute(null);
                        }
                        // EvaluateJavascript has to be called on the UI thread, hence the
                        // main-thread dispatch.
                        Xamarin.Forms.Device.BeginInvokeOnMainThread(() =>
                        {
                            // Each statement removes the first element carrying the named class;
                            // the variables are never read.
                            var jsToInject = "var a = document.getElementsByClassName('responsive-nav-wrapper-parent')[0].remove();" +
                                "var b = document.getElementsByClassName('breadcrumb')[0].remove();" +
                                "var c = document.getElementsByClassName('post-navigation')[0].remove();" +
                                "var d = document.getElementsByClassName('footer')[0].remove();" +
                                "var e = document.getElementsByClassName('tags')[0].remove();" +
                                "var f = document.getElementsByClassName('post-footer')[0].remove();" +
                                "var g = document.getElementsByClassName('side-2')[0].remove();";
                            view.EvaluateJavascript(jsToInject, null);
                        });
                        // The element becomes visible 300 ms after the script is queued, and only
                        // when NavigatedCommand is set.
                        await Task.Delay(300);
                        if (Element != null)
                            Element.IsVisible = true;
                    }
                }
                catch (Exception)
                {
                    // Any exception still makes the view visible, so a failure does not leave it
                    // hidden.
                    if (Element != null)

                        Element.IsVisible = true;
                }
                base.OnPageFinished(view, url);
            }
        }
    }
}
