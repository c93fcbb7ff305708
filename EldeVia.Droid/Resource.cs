namespace EldeVia.Droid
{
    /// <summary>The Android resource ids the head's code uses (the layouts and drawables themselves are not built here).</summary>
    public partial class Resource
    {
        /// <summary>
        /// Being const, each id is copied into the code that reads it, so a changed id needs that
        /// code rebuilt as well.
        /// </summary>
        public static class Layout
        {
            public const int Tabbar = 0x7f0c0001;
            public const int Toolbar = 0x7f0c0002;
        }

        public static class Drawable
        {
            public const int form_entry = 0x7f080001;
            public const int PickerBG = 0x7f080002;
            public const int search_bar_bg = 0x7f080003;
            public const int tab_bottom_nav_unselected_light = 0x7f080004;
            public const int tab_bottom_nav_unselected_dark = 0x7f080005;
        }

        public static class Color
        {
            public const int tab_text_selector_light = 0x7f060001;
        }
    }
}
