/*
 * Android renderer for PRINORAPicker, registered through the assembly-level ExportRenderer
 * attribute. When the element changes, it gives the native control a drawable background, the
 * element's text color and centered text, and subscribes to selection changes. Each selection
 * change then runs the picker's DoneCommand if that command can execute. Before that, the picker
 * is marked as not canceled, and on an item-details page SelectedQt is copied into BackupQty.
 * Failures in either step are logged through CrashesService instead of being thrown.
 */
using System;
using Android.Content;
using Android.Content.Res;
using Android.Widget;
using Android.Views;
using Xamarin.Forms;
using Xamarin.Forms.Platform.Android;
using AView = Android.Views.View;
using Color = Xamarin.Forms.Color;
using AlertDialog = Android.App.AlertDialog;
using Android.App;
using Xamarin.Forms.PlatformConfiguration.AndroidSpecific;
using Xamarin.Forms.PlatformConfiguration;
using EldeVia.Services.Crashes;
using FFImageLoading;
using EldeVia.Extensions;
using EldeVia.ViewModels;
using EldeVia.Components.PRINORAPicker;
using EldeVia.Renderers;

[assembly: ExportRenderer(typeof(PRINORAPicker), typeof(EldeVia.Droid.Renderers.PRINORAPickerRenderer))]
namespace EldeVia.Droid.Renderers
{
    public class PRINORAPickerRenderer : RootPickerRenderer
    {
        public PRINORAPickerRenderer(Context context) : base(context)
        {
        }

        protected override void OnElementChanged(ElementChangedEventArgs<Picker> e)
        {
            base.OnElementChanged(e);

            try
            {
                // Styling and the subscription need both the native control and the Forms element.
                // If either is null, for example while the element is being detached, nothing is
                // applied.
                if (Control != null && Element != null)
                {
                    // The background comes from the PickerBG drawable, loaded through the
                    // application context rather than the renderer's own context.
                    Control.Background = Android.App.Application.Context.GetDrawable(Resource.Drawable.PickerBG);
                    Control.SetTextColor(Element.TextColor.ToAndroid());
                    Control.TextAlignment = Android.Views.TextAlignment.Center;
                    Control.Gravity = GravityFlags.Center;
                    // After this, every change of SelectedIndex triggers DoneCommand, not only an
                    // explicit confirm.
                    Element.SelectedIndexChanged += Element_SelectedIndexChanged;
                }
            }
            catch (Exception ex)
            {
                // A styling failure is logged, and the picker keeps whatever look it already had.
                var csService = new CrashesService();
                csService.LogError(ex, Settings.Username ?? string.Empty, nameof(PRINORAPickerRenderer), nameof(OnElementChanged));
            }
        }


        void Element_SelectedIndexChanged(object sender, EventArgs e)
        {
            try
            {
                // The handler does nothing for a plain Picker, or when no DoneCommand is bound.
                var picker = Element as PRINORAPicker;
                if (picker != null && picker.DoneCommand != null)
                {
                    if (picker.DoneCommand.CanExecute(picker.DoneCommandParameter))
                    {
                        // Canceled is set before the command runs, so the command sees the choice
                        // as accepted.
                        picker.Canceled = false;

                        var vm = picker.BindingContext as ItemDetailsPageViewModel;
                        if (vm != null)
                        {
                            // BackupQty is updated before DoneCommand runs, so when the view model
                            // is an ItemDetailsPageViewModel, the command already sees the backup
                            // equal to the new quantity.
                            vm.BackupQty = vm.SelectedQt;
                        }

                        picker.DoneCommand.Execute(picker.DoneCommandParameter);
                    }
                }
            }
            catch (Exception ex)
            {
                var csService = new CrashesService();
                csService.LogError(ex, Settings.Username ?? string.Empty, nameof(PRINORAPickerRenderer), nameof(Element_SelectedIndexChanged));
            }
        }
    }
}
