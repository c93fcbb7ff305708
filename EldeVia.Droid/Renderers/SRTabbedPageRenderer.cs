/*
 * Themes the bottom navigation of SRTabbedPage once, on the first "Renderer" property change. It
 * uses a theme-dependent background and an icon tint list, hooks this renderer up as the selection
 * and reselection listener, and raises the ViewPager's offscreen limit. Reselecting a tab awaits
 * NotifyTabReselectedAsync, then sends "Scroll" from the root page of the current tab's stack.
 */
using System;
using System.ComponentModel;
using Android.Content;
using Android.Content.Res;
using Android.Graphics.Drawables;
using Android.OS;
using Android.Views;
using Android.Widget;
using AndroidX.ViewPager.Widget;
using Google.Android.Material.BottomNavigation;
using Plugin.Badge.Droid;
using EldeVia.Droid.Renderers;
using EldeVia.Renderers;
using EldeVia.Services.Crashes;
using EldeVia.Services.Themes;
using EldeVia.Views.TormeLio;
using Xamarin.Forms;
using Xamarin.Forms.Platform.Android;

using Application = Android.App.Application;

[assembly: ExportRenderer(typeof(SRTabbedPage), typeof(SRTabbedPageRenderer))]
namespace EldeVia.Droid.Renderers
{
    public class SRTabbedPageRenderer : BadgedTabbedPageRenderer, BottomNavigationView.IOnNavigationItemReselectedListener, BottomNavigationView.IOnNavigationItemSelectedListener
    {
        private Context _context;
        bool setup = false;
        private BottomNavigationView _bottomNavigationView;

        public SRTabbedPageRenderer(Context context)
            : base(context)
        {
            _context = context;
        }

        protected override void OnElementPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            base.OnElementPropertyChanged(sender, e);
            // Once the bar has been configured, every later property change only reaches the base
            // handler.
            if (setup) return;
            if (e.PropertyName == "Renderer")
            {
                try
                {
                    var themeService = DependencyService.Resolve<IThemeService>();
                    var theme = themeService.GetCurrentTheme();
                    // Theme.Light selects the light drawable; any other theme value falls back to
                    // the dark one.
                    var background = theme == Theme.Light ? Application.Context.GetDrawable(Resource.Drawable.tab_bottom_nav_unselected_light)
                        : Application.Context.GetDrawable(Resource.Drawable.tab_bottom_nav_unselected_dark);
                    // Set before the lookups below, so a cast failure is logged once and not
                    // retried.
                    setup = true;

                    ColorStateList navTextColors = null;
                    // The Theme-taking GetColorStateList overload exists from API 23 (M); older
                    // devices use the overload without a Theme.
                    if (Build.VERSION.SdkInt >= BuildVersionCodes.M)
                    {
                        navTextColors = Resources.GetColorStateList(Resource.Color.tab_text_selector_light, _context.Theme);
                    }
                    else
                    {
                        navTextColors = Resources.GetColorStateList(Resource.Color.tab_text_selector_light);
                    }

                    // Expects the renderer's first child to be a RelativeLayout with the ViewPager
                    // at index 0 and the BottomNavigationView at index 1. Otherwise the casts
                    // throw and the catch below logs it.
                    var barLayout = (global::Android.Widget.RelativeLayout)ViewGroup.GetChildAt(0);
                    _bottomNavigationView = (BottomNavigationView)barLayout.GetChildAt(1);
                    _bottomNavigationView.ItemIconTintList = navTextColors;
                    _bottomNavigationView.SetBackground(background);
                    _bottomNavigationView.SetOnNavigationItemReselectedListener(this);
                    // Selection is handled by the OnNavigationItemSelected inherited from the base
                    // renderer.
                    _bottomNavigationView.SetOnNavigationItemSelectedListener(this);
                    var viewPagerLayout = (global::AndroidX.ViewPager.Widget.ViewPager)barLayout.GetChildAt(0);
                    // Up to five pages on each side of the current one stay alive, so switching
                    // tabs does not rebuild them.
                    viewPagerLayout.OffscreenPageLimit = 5;
                }
                catch (Exception Apiex)
                {
                    var crash = new CrashesService();
                    crash.LogError(Apiex, Settings.Username ?? string.Empty, "SRTabbedPageRenderer", "OnElementPropertyChanged");
                }

            }
        }

        /// <summary>
        /// async void: exceptions can only be observed by this try/catch.
        /// </summary>
        public async void OnNavigationItemReselected(IMenuItem item)
        {
            try
            {
                var element = (this.Element as SRTabbedPage);
                if (element != null)
                {
                    await element.NotifyTabReselectedAsync();
                    // The null-conditional chain skips the message when there is no current page,
                    // navigation, or stack entry; index 0 is the tab's root page.
                    if (element?.CurrentPage?.Navigation?.NavigationStack?.Count > 0)
                    {
                        var tab = element.CurrentPage.Navigation.NavigationStack[0];
                        if (tab != null)
                            MessagingCenter.Send<object>(tab, "Scroll");
                    }
                }
            }
            catch (Exception ex)
            {
                var crash = new CrashesService();
                crash.LogError(ex, Settings.Username ?? string.Empty, "PRINORATabbedPageRenderer", "OnNavigationItemReselected");
            }
        }
    }
}
