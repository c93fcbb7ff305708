/*
 * Updates the cart and alert tab badges on the app's main page and checks whether a modal page is
 * showing. Both badge updates find their tab through GetTabRootPage and share SetBadge. Each
 * method swallows exceptions, so a missing page or resource leaves the UI unchanged instead of
 * throwing.
 */
using System;
using Plugin.Badge.Abstractions;
using Prism;
using EldeVia.Models;
using Xamarin.Forms;

namespace EldeVia.Extensions
{
    public static class AppExtensions
    {
        public static void UpdateCartBadge(this Application app, string badge, bool _isGuest)
        {
            try
            {
                var cartPage = app?.MainPage?.GetTabRootPage(PRINORATabs.CartTab);
                if (cartPage != null)
                    SetBadge(cartPage, badge, _isGuest);
            }
            catch (Exception)
            {
            }
        }

        public static void UpdateAlertBadge(this Application app, string badge, bool _isGuest)
        {
            try
            {
                // Sales reps get no alert badge update at all.
                if (!Settings.IsSalesRep)
                {
                    var alertPage = app?.MainPage?.GetTabRootPage(PRINORATabs.AlertTab);
                    if (alertPage != null)
                        SetBadge(alertPage, badge, _isGuest);
                }
            }
            catch (Exception)
            {
            }
        }

        static void SetBadge(Page page, string badge, bool isGuest)
        {
            try
            {
                // Guests, blank text and a count of "0" all clear the badge by setting null text,
                // so "0" is never shown.
                if (isGuest || string.IsNullOrWhiteSpace(badge) || badge.Equals("0"))
                    TabBadge.SetBadgeText(page, null);
                else
                {
                    TabBadge.SetBadgeText(page, badge);
                    TabBadge.SetBadgeColor(page, (Color)Application.Current.Resources["customRedColor"]);
                    if (Device.RuntimePlatform == Device.Android)
                    {
                        // The negative top margin applies only on Android.
                        TabBadge.SetBadgeMargin(page, new Thickness(0, -3.5, 0, 5));
                    }
                }
            }
            catch (Exception)
            {
            }
        }

        public static bool CheckModalStak(this PrismApplicationBase app)
        {
            try
            {
                if (app != null)
                {
                    // Returns true only when at least one modal is pushed and the bottom one is
                    // non-null; a null app or any exception gives false.
                    if (app.MainPage?.Navigation?.ModalStack?.Count > 0 && app.MainPage.Navigation.ModalStack[0] != null)
                        return true;
                }
                else
                    return false;
                return false;
            }
            catch (Exception)
            {
                return false;
            }
        }

    }
}
