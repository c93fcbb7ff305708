// Stand-in for FFImageLoading (Forms.CachedImage, ImageService.Instance.InvalidateMemoryCache): an image view
// as a property bag; nothing is downloaded, decoded or cached. CachedImageRenderer.Init belongs to the Android side.
using Xamarin.Forms;

namespace FFImageLoading.Forms
{
    public class CachedImage : View
    {
        public static readonly BindableProperty SourceProperty =
            BindableProperty.Create(nameof(Source), typeof(ImageSource), typeof(CachedImage), null);
        public static readonly BindableProperty AspectProperty =
            BindableProperty.Create(nameof(Aspect), typeof(Aspect), typeof(CachedImage), Aspect.AspectFit);
        public static readonly BindableProperty DownsampleToViewSizeProperty =
            BindableProperty.Create(nameof(DownsampleToViewSize), typeof(bool), typeof(CachedImage), false);

        public ImageSource Source { get => (ImageSource)GetValue(SourceProperty); set => SetValue(SourceProperty, value); }
        public Aspect Aspect { get => (Aspect)GetValue(AspectProperty); set => SetValue(AspectProperty, value); }
        public bool DownsampleToViewSize { get => (bool)GetValue(DownsampleToViewSizeProperty); set => SetValue(DownsampleToViewSizeProperty, value); }
    }
}

namespace FFImageLoading
{
    public class ImageService
    {
        public static ImageService Instance { get; } = new ImageService();
        /// <summary>Nothing is cached here; kept for the Android head's low-memory calls.</summary>
        public void InvalidateMemoryCache() { }
    }
}

namespace FFImageLoading.Helpers
{
    // The shared part only has `using FFImageLoading.Helpers;`; this keeps the namespace in existence.
    public interface IMiniLogger { }
}
