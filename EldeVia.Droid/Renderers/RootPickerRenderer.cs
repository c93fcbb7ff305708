using Android.Content;
using Xamarin.Forms;
using Xamarin.Forms.Platform.Android;

namespace EldeVia.Renderers
{
    /// <summary>Base of the app's picker renderers: the native field shows the selection, or the title when a
    /// PRINORAPicker is cancelled.</summary>
    public class RootPickerRenderer : PickerRenderer
    {
        public RootPickerRenderer(Context context) : base(context)
        {
        }

        /// <summary>
        /// Reacts only when Canceled turns true; the native field then shows the title in place of
        /// the last selection.
        /// </summary>
        protected override void OnElementPropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            base.OnElementPropertyChanged(sender, e);
            if (e.PropertyName == "Canceled" && Control != null && Element is Components.PRINORAPicker.PRINORAPicker picker && picker.Canceled)
                Control.Text = picker.Title;
        }
    }
}
