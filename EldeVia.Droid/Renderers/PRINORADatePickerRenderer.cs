/*
 * Drives the custom date picker. It centres the text horizontally, shows the placeholder in gray
 * when one is set, and runs DoneCommand whenever a date is selected. A TextChanged handler swaps
 * placeholder text for today's date in dd/MM/yyyy form. Errors in setup or in the command are
 * logged, not rethrown.
 */
using System;
using Android.Content;
using EldeVia.Droid.Renderers;
using EldeVia.Services.Crashes;
using Xamarin.Forms;
using Xamarin.Forms.Platform.Android;
using Application = Android.App.Application;

[assembly: ExportRenderer(typeof(EldeVia.Components.PRINORAPicker.PRINORADatePicker), typeof(PRINORADatePickerRenderer))]
namespace EldeVia.Droid.Renderers
{
    public class PRINORADatePickerRenderer : DatePickerRenderer
    {
        public PRINORADatePickerRenderer(Context context) : base(context)
        {
        }
        protected override void OnElementChanged(ElementChangedEventArgs<DatePicker> e)
        {
            base.OnElementChanged(e);
            try
            {
                if (Control != null && Element != null)
                {
                    // The handler is attached each time this branch runs with both a control and
                    // an element present.
                    Element.DateSelected += Element_SelectedIndexChanged;
                    var element = this.Element as EldeVia.Components.PRINORAPicker.PRINORADatePicker;
                    Control.Gravity = Android.Views.GravityFlags.CenterHorizontal;
                    if (element != null && !string.IsNullOrWhiteSpace(element.Placeholder))
                    {
                        Control.Text = element.Placeholder;
                        Control.SetTextColor(Color.Gray.ToAndroid());
                        // The form_entry background is applied only when a placeholder is set.
                        Control.Background = Application.Context.GetDrawable(Resource.Drawable.form_entry);
                    }
                    // Subscribed after the placeholder assignment above, so that first assignment
                    // stays. Any later text equal to the placeholder becomes today's date.
                    Control.TextChanged += (object sender, Android.Text.TextChangedEventArgs arg) =>
                    {
                        if (element != null)
                        {
                            var text = arg.Text.ToString();
                            if (text.Equals(element.Placeholder))
                            {
                                Control.Text = DateTime.Now.ToString("dd/MM/yyyy");
                            }
                        }
                    };
                }
            }
            catch (Exception Apiex)
            {
                var crash = new CrashesService();
                crash.LogError(Apiex, Settings.Username ?? string.Empty, "PRINORADatePickerRenderer", "OnElementChanged");
            }
        }

        /// <summary>
        /// Runs DoneCommand with DoneCommandParameter on DateSelected. It does so only when the
        /// element is the custom picker, the command is set and CanExecute allows it.
        /// </summary>
        void Element_SelectedIndexChanged(object sender, System.EventArgs e)
        {
            try
            {
                var element = Element as EldeVia.Components.PRINORAPicker.PRINORADatePicker;

                if (element != null && element.DoneCommand != null)
                {
                    if (element.DoneCommand.CanExecute(element.DoneCommandParameter))
                    {
                        element.DoneCommand.Execute(element.DoneCommandParameter);
                    }
                }
            }
            catch (Exception Apiex)
            {
                var crash = new CrashesService();
                crash.LogError(Apiex, Settings.Username ?? string.Empty, "PRINORADatePickerRenderer", "Element_SelectedIndexChanged");
            }
        }
    }
}
