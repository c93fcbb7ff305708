/*
 * Renders SearchBar with the search_bar_bg drawable and clears the platform search plate's
 * background so only that drawable shows. On API 23 and older it also finds the inner EditText by
 * walking the view tree with GetChildrenOfType and pins its text to the bottom. Errors are sent to
 * the crash service.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Android.Content;
using Android.Graphics;
using Android.OS;
using Android.Views;
using Android.Widget;
using AndroidX.Core.Content;
using EldeVia.Droid.Renderers;
using EldeVia.Renderers;
using EldeVia.Services.Crashes;
using Xamarin.Forms;
using Xamarin.Forms.Platform.Android;

[assembly: ExportRenderer(typeof(SearchBar), typeof(CustomSearchBar))]
namespace EldeVia.Droid.Renderers
{
    class CustomSearchBar : SearchBarRenderer
    {
        private Context _context;
        public CustomSearchBar(Context context) : base(context)
        {
            _context = context;
        }

        protected override void OnElementChanged(ElementChangedEventArgs<SearchBar> e)
        {
            base.OnElementChanged(e);

            if (Control != null)
            {
                try
                {
                    Control.Background = ContextCompat.GetDrawable(_context, Resource.Drawable.search_bar_bg);
                    // search_plate is the framework id of the SearchView's inner plate; plate?.
                    // skips the recolouring when no view with that id is found.
                    var plateId = Resources.GetIdentifier("android:id/search_plate", null, null);
                    var plate = Control.FindViewById(plateId);
                    plate?.SetBackgroundColor(Android.Graphics.Color.Transparent);

                    // Sdk is the API level as a string; if it cannot be parsed, the bottom-gravity
                    // step is skipped.
                    if (int.TryParse(Build.VERSION.Sdk, out int sdkInt) && sdkInt <= 23)
                    {
                        var editText = GetChildrenOfType<EditText>(Control).FirstOrDefault();
                        if (editText is null)
                            return;

                        editText.Gravity = GravityFlags.Bottom;
                    }
                }
                catch (Exception Apiex)
                {
                    var crash = new CrashesService();
                    crash.LogError(Apiex, Settings.Username ?? string.Empty, "CustomSearchBar", "OnElementChanged");
                }
            }
        }

        /// <summary>
        /// Lazy depth-first walk: each child is yielded before its own descendants, so
        /// FirstOrDefault above stops at the first EditText in that order. A null root yields
        /// nothing.
        /// </summary>
        private IEnumerable<T> GetChildrenOfType<T>(ViewGroup self) where T : Android.Views.View
        {
            if (self is null)
                yield break;
            for (var i = 0; i < self.ChildCount; i++)
            {
                var child = self.GetChildAt(i);

                if (child is T t)
                    yield return t;

                if (child is ViewGroup viewGroup)
                {
                    var descendantsOfType = GetChildrenOfType<T>(viewGroup);
                    if (descendantsOfType is null)
                        yield return null;
                    else
                        foreach (var item in descendantsOfType)
                        {
                            yield return item;
                        }
                }
            }
        }

    }
}
