// Stand-in for Xfx.XfxComboBox: an Entry with a floating hint, an error text and a suggestion list.
// Nothing drops down.
// XfxControls.Init is called by the Android head only and is not declared here.
using System;
using System.Collections;
using System.Collections.Generic;
using Xamarin.Forms;

namespace Xfx
{
    /// <summary>
    /// Derives straight from Entry here, whereas the library's combo box derives from its XfxEntry,
    /// which holds the error text and the floating hint.
    /// </summary>
    public class XfxComboBox : Entry
    {
        public static readonly BindableProperty ErrorTextProperty =
            BindableProperty.Create(nameof(ErrorText), typeof(string), typeof(XfxComboBox), string.Empty);
        public static readonly BindableProperty FloatingHintEnabledProperty =
            BindableProperty.Create(nameof(FloatingHintEnabled), typeof(bool), typeof(XfxComboBox), true);
        public static readonly BindableProperty ItemsSourceProperty =
            BindableProperty.Create(nameof(ItemsSource), typeof(IEnumerable), typeof(XfxComboBox), null);
        public static readonly BindableProperty SortingAlgorithmProperty =
            BindableProperty.Create(nameof(SortingAlgorithm), typeof(Func<string, ICollection<string>, ICollection<string>>), typeof(XfxComboBox), null);
        public static readonly BindableProperty ThresholdProperty =
            BindableProperty.Create(nameof(Threshold), typeof(int), typeof(XfxComboBox), 2);
        public static readonly BindableProperty OpenOnFocusProperty =
            BindableProperty.Create(nameof(OpenOnFocus), typeof(bool), typeof(XfxComboBox), false);
        public static readonly BindableProperty ShowIfEmptyProperty =
            BindableProperty.Create(nameof(ShowIfEmpty), typeof(bool), typeof(XfxComboBox), false);

        public string ErrorText { get => (string)GetValue(ErrorTextProperty); set => SetValue(ErrorTextProperty, value); }
        public bool FloatingHintEnabled { get => (bool)GetValue(FloatingHintEnabledProperty); set => SetValue(FloatingHintEnabledProperty, value); }
        /// <summary>
        /// ItemsSource, SortingAlgorithm and Threshold are only stored here; the library filters
        /// the items with the algorithm once enough characters are typed and drops them down.
        /// </summary>
        public IEnumerable ItemsSource { get => (IEnumerable)GetValue(ItemsSourceProperty); set => SetValue(ItemsSourceProperty, value); }
        public Func<string, ICollection<string>, ICollection<string>> SortingAlgorithm
        {
            get => (Func<string, ICollection<string>, ICollection<string>>)GetValue(SortingAlgorithmProperty);
            set => SetValue(SortingAlgorithmProperty, value);
        }
        public int Threshold { get => (int)GetValue(ThresholdProperty); set => SetValue(ThresholdProperty, value); }
        public bool OpenOnFocus { get => (bool)GetValue(OpenOnFocusProperty); set => SetValue(OpenOnFocusProperty, value); }
        public bool ShowIfEmpty { get => (bool)GetValue(ShowIfEmptyProperty); set => SetValue(ShowIfEmptyProperty, value); }
    }
}
