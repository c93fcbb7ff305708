// Stand-in for Plugin.Share (CrossShare.Current.OpenBrowser): the url is recorded in
// Xamarin.Essentials.ExternalRequests as a "browser" request.
using System.Threading.Tasks;
using Plugin.Share.Abstractions;

namespace Plugin.Share.Abstractions
{
    public class BrowserOptions
    {
        public bool UseSafariWebViewController { get; set; }
    }

    public interface IShare
    {
        Task<bool> OpenBrowser(string url, BrowserOptions options = null);
    }
}

namespace Plugin.Share
{
    public static class CrossShare
    {
        public static IShare Current { get; } = new Sharer();

        sealed class Sharer : IShare
        {
            public Task<bool> OpenBrowser(string url, BrowserOptions options = null)
            {
                if (string.IsNullOrWhiteSpace(url)) return Task.FromResult(false);
                // Nothing opens here, unlike the plugin, which launches the browser; the url is
                // only recorded and reported as opened.
                Xamarin.Essentials.ExternalRequests.Add("browser", url);
                return Task.FromResult(true);
            }
        }
    }
}
