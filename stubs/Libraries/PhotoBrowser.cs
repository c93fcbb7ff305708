// Stand-in for Stormlion.PhotoBrowser (PhotoBrowser{Photos, StartIndex}.Show(), Photo{URL}): Show records the
// browser in PhotoBrowser.Shown; nothing is displayed.
using System.Collections.Generic;

namespace Stormlion.PhotoBrowser
{
    public class Photo
    {
        public string URL { get; set; }
        public string Title { get; set; }
    }

    public class PhotoBrowser
    {
        static readonly List<PhotoBrowser> shown = new List<PhotoBrowser>();

        /// <summary>Test/device hook: every browser shown, oldest first.</summary>
        public static IReadOnlyList<PhotoBrowser> Shown { get { lock (shown) return shown.ToArray(); } }

        public List<Photo> Photos { get; set; } = new List<Photo>();
        public int StartIndex { get; set; }

        public void Show() { lock (shown) shown.Add(this); }
    }
}
