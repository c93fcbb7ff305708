// Stand-in for ImageCircle.Forms.Plugin.Abstractions.CircleImage: an Image with the FillColor a style sets.
// ImageCircleRenderer.Init belongs to the Android side.
using Xamarin.Forms;

namespace ImageCircle.Forms.Plugin.Abstractions
{
    /// <summary>
    /// The real CircleImage also has BorderColor and BorderThickness; this stub does not.
    /// </summary>
    public class CircleImage : Image
    {
        public static readonly BindableProperty FillColorProperty =
            BindableProperty.Create(nameof(FillColor), typeof(Color), typeof(CircleImage), Color.Transparent);

        public Color FillColor { get => (Color)GetValue(FillColorProperty); set => SetValue(FillColorProperty, value); }
    }
}
