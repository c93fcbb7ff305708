/*
 * Confirmation screen that stacks its buttons vertically, switches them to a row on iOS when the
 * display is narrower than 745, and ignores the back button.
 */
using EldeVia.Components.SearchBox;
using System;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace EldeVia.Views.ConfirmationPage
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
	public partial class ConfirmationPage : ContentPage
	{
		public ConfirmationPage ()
		{
			InitializeComponent ();
            BtnLayout.Orientation = StackOrientation.Vertical;

            try
            {
                if (Device.RuntimePlatform.Equals("iOS"))
                {
                    // Queued to the main thread, so the vertical default shows until this runs.
                    Device.BeginInvokeOnMainThread(() =>
                    {
                        if (DeviceDisplay.MainDisplayInfo.Width < 745)
                        {
                            BtnLayout.Orientation = StackOrientation.Horizontal;
                        }
                    });
                }
            }
            catch { }
        }

        protected override bool OnBackButtonPressed()
        {
            // Returning true marks the press as handled, so the page stays open.
            return true;
        }
    }
}
