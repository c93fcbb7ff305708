/*
 * Does not resize its content itself. Instead, a single tap or a running pinch looks up the
 * current page of the current tab's navigation page. If that page's binding context is a
 * BaseItemListingViewModel whose ShowGallery command can execute, the command runs. Both handlers
 * catch and discard every exception, so a failed lookup or command has no visible effect.
 */
using System;
using Prism;
using EldeVia.Extensions;
using EldeVia.Models;
using EldeVia.ViewModels;
using Xamarin.Forms;

namespace EldeVia.Components.Zoom
{
    public class PinchToZoomContainer : ContentView
    {
        public PinchToZoomContainer()
        {
            var pinchGesture = new PinchGestureRecognizer();
            pinchGesture.PinchUpdated += OnPinchUpdated;
            // The null-conditional add registers neither gesture when GestureRecognizers is null.
            GestureRecognizers?.Add(pinchGesture);

            var tabGesture = new TapGestureRecognizer() { NumberOfTapsRequired = 1 };
            tabGesture.Tapped += OnTapped;
            GestureRecognizers?.Add(tabGesture);


        }

        private void OnTapped(object sender, EventArgs e)
        {
            try
            {
                // PRINORATabs.CurrentTab chooses which tab's navigation page is used; the chain
                // yields null when there is no app or main page.
                var navigationPage = (PrismApplicationBase.Current?.MainPage?.GetNavigationPage(PRINORATabs.CurrentTab));
                if (navigationPage != null)
                {
                    var page = navigationPage.CurrentPage;
                    if (page.BindingContext is BaseItemListingViewModel pageViewModel &&
                        pageViewModel.ShowGallery.CanExecute(null)) pageViewModel.ShowGallery.Execute(null);
                }
            }
            catch { }
        }

        private void OnPinchUpdated(object sender, PinchGestureUpdatedEventArgs e)
        {
            try
            {
                // Only Running updates act, and a pinch reports Running repeatedly. So ShowGallery
                // can run several times in one pinch unless CanExecute turns false.
                if (e.Status == GestureStatus.Running)
                {
                    var navigationPage = (PrismApplicationBase.Current?.MainPage?.GetNavigationPage(PRINORATabs.CurrentTab));
                    if (navigationPage != null)
                    {
                        var page = navigationPage.CurrentPage;
                        if (page?.BindingContext is BaseItemListingViewModel pageViewModel &&
                            pageViewModel.ShowGallery.CanExecute(null)) pageViewModel.ShowGallery.Execute(null);
                    }


                }
            }
            catch { }
        }
    }
}
