// Stand-in for Xamarin.Forms views (Label, Span, FormattedString, Button, ImageButton, InputView, Entry, Editor, SearchBar,
// Picker, DatePicker, Switch, RadioButton, Image, BoxView, ActivityIndicator, WebView): property bags with the
// events the app uses, and public Send* methods through which the device stand-in acts as the user.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Input;
using Xamarin.Forms.Internals;

namespace Xamarin.Forms
{
    [ContentProperty(nameof(Text))]
    public class Label : View
    {
        public static readonly BindableProperty TextProperty = BindableProperty.P<Label, string>(nameof(Text));
        /// <summary>
        /// Setting FormattedText leaves Text as it is here, and setting Text leaves FormattedText;
        /// Xamarin.Forms clears the other one instead. DisplayText therefore shows FormattedText
        /// whenever both are set.
        /// </summary>
        public static readonly BindableProperty FormattedTextProperty = BindableProperty.P<Label, FormattedString>(nameof(FormattedText), changed: (l, o, n) =>
        {
            l.RemoveLogicalChild(o); l.AddLogicalChild(n);
        });
        public static readonly BindableProperty TextColorProperty = BindableProperty.P<Label, Color>(nameof(TextColor), Color.Default);
        public static readonly BindableProperty FontSizeProperty = BindableProperty.P<Label, double>(nameof(FontSize), 14d);
        public static readonly BindableProperty FontAttributesProperty = BindableProperty.P<Label, FontAttributes>(nameof(FontAttributes));
        public static readonly BindableProperty FontFamilyProperty = BindableProperty.P<Label, string>(nameof(FontFamily));
        public static readonly BindableProperty HorizontalTextAlignmentProperty = BindableProperty.P<Label, TextAlignment>(nameof(HorizontalTextAlignment));
        public static readonly BindableProperty VerticalTextAlignmentProperty = BindableProperty.P<Label, TextAlignment>(nameof(VerticalTextAlignment));
        public static readonly BindableProperty LineBreakModeProperty = BindableProperty.P<Label, LineBreakMode>(nameof(LineBreakMode), LineBreakMode.WordWrap);
        public static readonly BindableProperty TextDecorationsProperty = BindableProperty.P<Label, TextDecorations>(nameof(TextDecorations));
        public static readonly BindableProperty PaddingProperty = BindableProperty.P<Label, Thickness>(nameof(Padding));
        public string Text { get => (string)GetValue(TextProperty); set => SetValue(TextProperty, value); }
        public FormattedString FormattedText { get => (FormattedString)GetValue(FormattedTextProperty); set => SetValue(FormattedTextProperty, value); }
        public Color TextColor { get => (Color)GetValue(TextColorProperty); set => SetValue(TextColorProperty, value); }
        [TypeConverter(typeof(FontSizeConverter))]
        public double FontSize { get => (double)GetValue(FontSizeProperty); set => SetValue(FontSizeProperty, value); }
        public FontAttributes FontAttributes { get => (FontAttributes)GetValue(FontAttributesProperty); set => SetValue(FontAttributesProperty, value); }
        public string FontFamily { get => (string)GetValue(FontFamilyProperty); set => SetValue(FontFamilyProperty, value); }
        public TextAlignment HorizontalTextAlignment { get => (TextAlignment)GetValue(HorizontalTextAlignmentProperty); set => SetValue(HorizontalTextAlignmentProperty, value); }
        public TextAlignment VerticalTextAlignment { get => (TextAlignment)GetValue(VerticalTextAlignmentProperty); set => SetValue(VerticalTextAlignmentProperty, value); }
        public LineBreakMode LineBreakMode { get => (LineBreakMode)GetValue(LineBreakModeProperty); set => SetValue(LineBreakModeProperty, value); }
        public TextDecorations TextDecorations { get => (TextDecorations)GetValue(TextDecorationsProperty); set => SetValue(TextDecorationsProperty, value); }
        public Thickness Padding { get => (Thickness)GetValue(PaddingProperty); set => SetValue(PaddingProperty, value); }
        /// <summary>What the label shows: Text, or the joined spans of FormattedText.</summary>
        public string DisplayText => FormattedText != null ? FormattedText.ToString() : Text;
    }

    [ContentProperty(nameof(Text))]
    public class Span : NavigableElement
    {
        IList<IGestureRecognizer> _gestures;
        public static readonly BindableProperty TextProperty = BindableProperty.P<Span, string>(nameof(Text), "");
        public static readonly BindableProperty TextColorProperty = BindableProperty.P<Span, Color>(nameof(TextColor), Color.Default);
        public static readonly BindableProperty BackgroundColorProperty = BindableProperty.P<Span, Color>(nameof(BackgroundColor), Color.Default);
        public static readonly BindableProperty FontSizeProperty = BindableProperty.P<Span, double>(nameof(FontSize), 14d);
        public static readonly BindableProperty FontAttributesProperty = BindableProperty.P<Span, FontAttributes>(nameof(FontAttributes));
        public static readonly BindableProperty FontFamilyProperty = BindableProperty.P<Span, string>(nameof(FontFamily));
        public static readonly BindableProperty TextDecorationsProperty = BindableProperty.P<Span, TextDecorations>(nameof(TextDecorations));
        public string Text { get => (string)GetValue(TextProperty); set => SetValue(TextProperty, value); }
        public Color TextColor { get => (Color)GetValue(TextColorProperty); set => SetValue(TextColorProperty, value); }
        public Color BackgroundColor { get => (Color)GetValue(BackgroundColorProperty); set => SetValue(BackgroundColorProperty, value); }
        [TypeConverter(typeof(FontSizeConverter))]
        public double FontSize { get => (double)GetValue(FontSizeProperty); set => SetValue(FontSizeProperty, value); }
        public FontAttributes FontAttributes { get => (FontAttributes)GetValue(FontAttributesProperty); set => SetValue(FontAttributesProperty, value); }
        public string FontFamily { get => (string)GetValue(FontFamilyProperty); set => SetValue(FontFamilyProperty, value); }
        public TextDecorations TextDecorations { get => (TextDecorations)GetValue(TextDecorationsProperty); set => SetValue(TextDecorationsProperty, value); }
        public IList<IGestureRecognizer> GestureRecognizers => _gestures ??= new OwnedList<IGestureRecognizer>(
            g => { if (g is Element e) AddLogicalChild(e); }, g => { if (g is Element e) RemoveLogicalChild(e); });
    }

    [ContentProperty(nameof(Spans))]
    public class FormattedString : Element
    {
        public FormattedString() { Spans = new OwnedList<Span>(AddLogicalChild, RemoveLogicalChild); }
        public IList<Span> Spans { get; }
        public static implicit operator FormattedString(string text) => new FormattedString { Spans = { new Span { Text = text } } };
        public static explicit operator string(FormattedString formatted) => formatted?.ToString();
        public override string ToString() => string.Concat(Spans.Select(s => s.Text));
    }

    public class Button : View
    {
        public static readonly BindableProperty TextProperty = BindableProperty.P<Button, string>(nameof(Text));
        public static readonly BindableProperty TextColorProperty = BindableProperty.P<Button, Color>(nameof(TextColor), Color.Default);
        public static readonly BindableProperty FontSizeProperty = BindableProperty.P<Button, double>(nameof(FontSize), 14d);
        public static readonly BindableProperty FontAttributesProperty = BindableProperty.P<Button, FontAttributes>(nameof(FontAttributes));
        public static readonly BindableProperty FontFamilyProperty = BindableProperty.P<Button, string>(nameof(FontFamily));
        public static readonly BindableProperty BorderColorProperty = BindableProperty.P<Button, Color>(nameof(BorderColor), Color.Default);
        public static readonly BindableProperty BorderWidthProperty = BindableProperty.P<Button, double>(nameof(BorderWidth), -1d);
        public static readonly BindableProperty CornerRadiusProperty = BindableProperty.P<Button, int>(nameof(CornerRadius), -1);
        public static readonly BindableProperty BorderRadiusProperty = CornerRadiusProperty;
        public static readonly BindableProperty PaddingProperty = BindableProperty.P<Button, Thickness>(nameof(Padding));
        public static readonly BindableProperty ImageSourceProperty = BindableProperty.P<Button, ImageSource>(nameof(ImageSource));
        public static readonly BindableProperty ImageProperty = ImageSourceProperty;
        public static readonly BindableProperty CommandProperty = BindableProperty.P<Button, ICommand>(nameof(Command), changed: (b, o, n) => b.HookCommand(o, n));
        public static readonly BindableProperty CommandParameterProperty = BindableProperty.P<Button, object>(nameof(CommandParameter), changed: (b, o, n) => b.CanExecuteChanged(null, EventArgs.Empty));
        public string Text { get => (string)GetValue(TextProperty); set => SetValue(TextProperty, value); }
        public Color TextColor { get => (Color)GetValue(TextColorProperty); set => SetValue(TextColorProperty, value); }
        [TypeConverter(typeof(FontSizeConverter))]
        public double FontSize { get => (double)GetValue(FontSizeProperty); set => SetValue(FontSizeProperty, value); }
        public FontAttributes FontAttributes { get => (FontAttributes)GetValue(FontAttributesProperty); set => SetValue(FontAttributesProperty, value); }
        public string FontFamily { get => (string)GetValue(FontFamilyProperty); set => SetValue(FontFamilyProperty, value); }
        public Color BorderColor { get => (Color)GetValue(BorderColorProperty); set => SetValue(BorderColorProperty, value); }
        public double BorderWidth { get => (double)GetValue(BorderWidthProperty); set => SetValue(BorderWidthProperty, value); }
        public int CornerRadius { get => (int)GetValue(CornerRadiusProperty); set => SetValue(CornerRadiusProperty, value); }
        public int BorderRadius { get => CornerRadius; set => CornerRadius = value; }
        public Thickness Padding { get => (Thickness)GetValue(PaddingProperty); set => SetValue(PaddingProperty, value); }
        public ImageSource ImageSource { get => (ImageSource)GetValue(ImageSourceProperty); set => SetValue(ImageSourceProperty, value); }
        public FileImageSource Image { get => GetValue(ImageSourceProperty) as FileImageSource; set => SetValue(ImageSourceProperty, value); }
        public ICommand Command { get => (ICommand)GetValue(CommandProperty); set => SetValue(CommandProperty, value); }
        public object CommandParameter { get => GetValue(CommandParameterProperty); set => SetValue(CommandParameterProperty, value); }
        public event EventHandler Clicked;

        void HookCommand(ICommand o, ICommand n)
        {
            if (o != null) o.CanExecuteChanged -= CanExecuteChanged;
            if (n != null) n.CanExecuteChanged += CanExecuteChanged;
            CanExecuteChanged(null, EventArgs.Empty);
        }
        void CanExecuteChanged(object s, EventArgs e)
        {
            var c = Command;
            if (c != null) SetValueCore(IsEnabledProperty, c.CanExecute(CommandParameter), LevelLocal, keepBinding: true);
        }

        /// <summary>A tap on the button: runs the Command (when it can execute), then Clicked.</summary>
        public virtual void SendClicked()
        {
            if (!IsEnabled) return;
            var c = Command;
            if (c != null && c.CanExecute(CommandParameter)) c.Execute(CommandParameter);
            Clicked?.Invoke(this, EventArgs.Empty);
        }
    }

    public class RadioButton : Button
    {
        public static readonly BindableProperty IsCheckedProperty = BindableProperty.P<RadioButton, bool>(nameof(IsChecked), mode: BindingMode.TwoWay);
        public static readonly BindableProperty GroupNameProperty = BindableProperty.P<RadioButton, string>(nameof(GroupName));
        public bool IsChecked { get => (bool)GetValue(IsCheckedProperty); set => SetValue(IsCheckedProperty, value); }
        public string GroupName { get => (string)GetValue(GroupNameProperty); set => SetValue(GroupNameProperty, value); }
        /// <summary>
        /// This only checks this button. Xamarin.Forms also unchecks the other radio buttons in the
        /// same group; that does not happen here, so several buttons sharing a GroupName can all
        /// end up checked.
        /// </summary>
        public override void SendClicked() { if (!IsEnabled) return; IsChecked = true; base.SendClicked(); }
    }

    public class ImageButton : View
    {
        public static readonly BindableProperty SourceProperty = BindableProperty.P<ImageButton, ImageSource>(nameof(Source));
        public static readonly BindableProperty AspectProperty = BindableProperty.P<ImageButton, Aspect>(nameof(Aspect));
        /// <summary>
        /// Setting a command here does not tie IsEnabled to the command's CanExecute, unlike Button
        /// above and unlike ImageButton in Xamarin.Forms. SendClicked asks CanExecute itself
        /// instead, so a tap on a button whose command cannot run still raises Clicked.
        /// </summary>
        public static readonly BindableProperty CommandProperty = BindableProperty.P<ImageButton, ICommand>(nameof(Command));
        public static readonly BindableProperty CommandParameterProperty = BindableProperty.P<ImageButton, object>(nameof(CommandParameter));
        public static readonly BindableProperty BorderColorProperty = BindableProperty.P<ImageButton, Color>(nameof(BorderColor), Color.Default);
        public static readonly BindableProperty BorderWidthProperty = BindableProperty.P<ImageButton, double>(nameof(BorderWidth), -1d);
        public static readonly BindableProperty CornerRadiusProperty = BindableProperty.P<ImageButton, int>(nameof(CornerRadius), -1);
        public static readonly BindableProperty PaddingProperty = BindableProperty.P<ImageButton, Thickness>(nameof(Padding));
        public ImageSource Source { get => (ImageSource)GetValue(SourceProperty); set => SetValue(SourceProperty, value); }
        public Aspect Aspect { get => (Aspect)GetValue(AspectProperty); set => SetValue(AspectProperty, value); }
        public ICommand Command { get => (ICommand)GetValue(CommandProperty); set => SetValue(CommandProperty, value); }
        public object CommandParameter { get => GetValue(CommandParameterProperty); set => SetValue(CommandParameterProperty, value); }
        public Color BorderColor { get => (Color)GetValue(BorderColorProperty); set => SetValue(BorderColorProperty, value); }
        public double BorderWidth { get => (double)GetValue(BorderWidthProperty); set => SetValue(BorderWidthProperty, value); }
        public int CornerRadius { get => (int)GetValue(CornerRadiusProperty); set => SetValue(CornerRadiusProperty, value); }
        public Thickness Padding { get => (Thickness)GetValue(PaddingProperty); set => SetValue(PaddingProperty, value); }
        public event EventHandler Clicked;
        public void SendClicked()
        {
            if (!IsEnabled) return;
            var c = Command;
            if (c != null && c.CanExecute(CommandParameter)) c.Execute(CommandParameter);
            Clicked?.Invoke(this, EventArgs.Empty);
        }
    }

    public class InputView : View
    {
        public static readonly BindableProperty TextProperty = BindableProperty.P<InputView, string>(nameof(Text), mode: BindingMode.TwoWay,
            changed: (v, o, n) => v.TextChanged?.Invoke(v, new TextChangedEventArgs(o, n)));
        public static readonly BindableProperty TextColorProperty = BindableProperty.P<InputView, Color>(nameof(TextColor), Color.Default);
        public static readonly BindableProperty PlaceholderProperty = BindableProperty.P<InputView, string>(nameof(Placeholder));
        public static readonly BindableProperty PlaceholderColorProperty = BindableProperty.P<InputView, Color>(nameof(PlaceholderColor), Color.Default);
        public static readonly BindableProperty KeyboardProperty = BindableProperty.P<InputView, Keyboard>(nameof(Keyboard), Keyboard.Default);
        public static readonly BindableProperty IsSpellCheckEnabledProperty = BindableProperty.P<InputView, bool>(nameof(IsSpellCheckEnabled), true);
        public static readonly BindableProperty IsReadOnlyProperty = BindableProperty.P<InputView, bool>(nameof(IsReadOnly));
        public static readonly BindableProperty MaxLengthProperty = BindableProperty.P<InputView, int>(nameof(MaxLength), int.MaxValue);
        public static readonly BindableProperty FontSizeProperty = BindableProperty.P<InputView, double>(nameof(FontSize), 14d);
        public static readonly BindableProperty FontAttributesProperty = BindableProperty.P<InputView, FontAttributes>(nameof(FontAttributes));
        public static readonly BindableProperty FontFamilyProperty = BindableProperty.P<InputView, string>(nameof(FontFamily));
        public string Text { get => (string)GetValue(TextProperty); set => SetValue(TextProperty, value); }
        public Color TextColor { get => (Color)GetValue(TextColorProperty); set => SetValue(TextColorProperty, value); }
        public string Placeholder { get => (string)GetValue(PlaceholderProperty); set => SetValue(PlaceholderProperty, value); }
        public Color PlaceholderColor { get => (Color)GetValue(PlaceholderColorProperty); set => SetValue(PlaceholderColorProperty, value); }
        public Keyboard Keyboard { get => (Keyboard)GetValue(KeyboardProperty); set => SetValue(KeyboardProperty, value); }
        public bool IsSpellCheckEnabled { get => (bool)GetValue(IsSpellCheckEnabledProperty); set => SetValue(IsSpellCheckEnabledProperty, value); }
        public bool IsReadOnly { get => (bool)GetValue(IsReadOnlyProperty); set => SetValue(IsReadOnlyProperty, value); }
        public int MaxLength { get => (int)GetValue(MaxLengthProperty); set => SetValue(MaxLengthProperty, value); }
        [TypeConverter(typeof(FontSizeConverter))]
        public double FontSize { get => (double)GetValue(FontSizeProperty); set => SetValue(FontSizeProperty, value); }
        public FontAttributes FontAttributes { get => (FontAttributes)GetValue(FontAttributesProperty); set => SetValue(FontAttributesProperty, value); }
        public string FontFamily { get => (string)GetValue(FontFamilyProperty); set => SetValue(FontFamilyProperty, value); }
        public event EventHandler<TextChangedEventArgs> TextChanged;
    }

    public class Entry : InputView
    {
        public static readonly BindableProperty IsPasswordProperty = BindableProperty.P<Entry, bool>(nameof(IsPassword));
        public static readonly BindableProperty HorizontalTextAlignmentProperty = BindableProperty.P<Entry, TextAlignment>(nameof(HorizontalTextAlignment));
        public static readonly BindableProperty VerticalTextAlignmentProperty = BindableProperty.P<Entry, TextAlignment>(nameof(VerticalTextAlignment), TextAlignment.Center);
        public static readonly BindableProperty IsTextPredictionEnabledProperty = BindableProperty.P<Entry, bool>(nameof(IsTextPredictionEnabled), true);
        public static readonly BindableProperty ReturnCommandProperty = BindableProperty.P<Entry, ICommand>(nameof(ReturnCommand));
        public static readonly BindableProperty ReturnCommandParameterProperty = BindableProperty.P<Entry, object>(nameof(ReturnCommandParameter));
        public bool IsPassword { get => (bool)GetValue(IsPasswordProperty); set => SetValue(IsPasswordProperty, value); }
        public TextAlignment HorizontalTextAlignment { get => (TextAlignment)GetValue(HorizontalTextAlignmentProperty); set => SetValue(HorizontalTextAlignmentProperty, value); }
        public TextAlignment VerticalTextAlignment { get => (TextAlignment)GetValue(VerticalTextAlignmentProperty); set => SetValue(VerticalTextAlignmentProperty, value); }
        public bool IsTextPredictionEnabled { get => (bool)GetValue(IsTextPredictionEnabledProperty); set => SetValue(IsTextPredictionEnabledProperty, value); }
        public ICommand ReturnCommand { get => (ICommand)GetValue(ReturnCommandProperty); set => SetValue(ReturnCommandProperty, value); }
        public object ReturnCommandParameter { get => GetValue(ReturnCommandParameterProperty); set => SetValue(ReturnCommandParameterProperty, value); }
        public event EventHandler Completed;

        /// <summary>The user pressed the keyboard's return key: Completed, then ReturnCommand.</summary>
        public void SendCompleted()
        {
            if (!IsEnabled) return;
            Completed?.Invoke(this, EventArgs.Empty);
            var c = ReturnCommand;
            if (c != null && c.CanExecute(ReturnCommandParameter)) c.Execute(ReturnCommandParameter);
        }
    }

    public class Editor : InputView
    {
        public static readonly BindableProperty IsTextPredictionEnabledProperty = BindableProperty.P<Editor, bool>(nameof(IsTextPredictionEnabled), true);
        public bool IsTextPredictionEnabled { get => (bool)GetValue(IsTextPredictionEnabledProperty); set => SetValue(IsTextPredictionEnabledProperty, value); }
        public event EventHandler Completed;
        public void SendCompleted() { if (IsEnabled) Completed?.Invoke(this, EventArgs.Empty); }
    }

    public class SearchBar : InputView
    {
        public static readonly BindableProperty SearchCommandProperty = BindableProperty.P<SearchBar, ICommand>(nameof(SearchCommand));
        public static readonly BindableProperty SearchCommandParameterProperty = BindableProperty.P<SearchBar, object>(nameof(SearchCommandParameter));
        public static readonly BindableProperty CancelButtonColorProperty = BindableProperty.P<SearchBar, Color>(nameof(CancelButtonColor), Color.Default);
        public static readonly BindableProperty HorizontalTextAlignmentProperty = BindableProperty.P<SearchBar, TextAlignment>(nameof(HorizontalTextAlignment));
        public static readonly BindableProperty VerticalTextAlignmentProperty = BindableProperty.P<SearchBar, TextAlignment>(nameof(VerticalTextAlignment), TextAlignment.Center);
        public ICommand SearchCommand { get => (ICommand)GetValue(SearchCommandProperty); set => SetValue(SearchCommandProperty, value); }
        public object SearchCommandParameter { get => GetValue(SearchCommandParameterProperty); set => SetValue(SearchCommandParameterProperty, value); }
        public Color CancelButtonColor { get => (Color)GetValue(CancelButtonColorProperty); set => SetValue(CancelButtonColorProperty, value); }
        public TextAlignment HorizontalTextAlignment { get => (TextAlignment)GetValue(HorizontalTextAlignmentProperty); set => SetValue(HorizontalTextAlignmentProperty, value); }
        public TextAlignment VerticalTextAlignment { get => (TextAlignment)GetValue(VerticalTextAlignmentProperty); set => SetValue(VerticalTextAlignmentProperty, value); }
        public event EventHandler SearchButtonPressed;

        /// <summary>The user pressed search: SearchCommand, then SearchButtonPressed.</summary>
        public void OnSearchButtonPressed()
        {
            var c = SearchCommand;
            if (!IsEnabled || (c != null && !c.CanExecute(SearchCommandParameter))) return;
            c?.Execute(SearchCommandParameter);
            SearchButtonPressed?.Invoke(this, EventArgs.Empty);
        }
        public void SendSearchButtonPressed() => OnSearchButtonPressed();
    }

    public class Picker : View
    {
        bool _syncing;
        public Picker()
        {
            var items = new ObservableCollection<string>();
            items.CollectionChanged += (s, e) => { if (!_syncing) ClampIndex(); };
            // Items stays an ordinary collection that callers may change even while ItemsSource is
            // set. Xamarin.Forms locks Items in that case and throws on any change. Here a change
            // is kept until the next SourceChanged rebuilds the list.
            Items = items;
        }
        public static readonly BindableProperty TitleProperty = BindableProperty.P<Picker, string>(nameof(Title));
        public static readonly BindableProperty TextColorProperty = BindableProperty.P<Picker, Color>(nameof(TextColor), Color.Default);
        public static readonly BindableProperty FontSizeProperty = BindableProperty.P<Picker, double>(nameof(FontSize), 14d);
        public static readonly BindableProperty FontAttributesProperty = BindableProperty.P<Picker, FontAttributes>(nameof(FontAttributes));
        public static readonly BindableProperty FontFamilyProperty = BindableProperty.P<Picker, string>(nameof(FontFamily));
        public static readonly BindableProperty HorizontalTextAlignmentProperty = BindableProperty.P<Picker, TextAlignment>(nameof(HorizontalTextAlignment));
        public static readonly BindableProperty ItemsSourceProperty = BindableProperty.P<Picker, IList>(nameof(ItemsSource), changed: (p, o, n) => p.OnItemsSourceChanged(o, n));
        public static readonly BindableProperty SelectedIndexProperty = BindableProperty.P<Picker, int>(nameof(SelectedIndex), -1, BindingMode.TwoWay, (p, o, n) => p.OnIndexChanged());
        public static readonly BindableProperty SelectedItemProperty = BindableProperty.P<Picker, object>(nameof(SelectedItem), null, BindingMode.TwoWay, (p, o, n) => p.OnItemChanged(n));
        public string Title { get => (string)GetValue(TitleProperty); set => SetValue(TitleProperty, value); }
        public Color TextColor { get => (Color)GetValue(TextColorProperty); set => SetValue(TextColorProperty, value); }
        [TypeConverter(typeof(FontSizeConverter))]
        public double FontSize { get => (double)GetValue(FontSizeProperty); set => SetValue(FontSizeProperty, value); }
        public FontAttributes FontAttributes { get => (FontAttributes)GetValue(FontAttributesProperty); set => SetValue(FontAttributesProperty, value); }
        public string FontFamily { get => (string)GetValue(FontFamilyProperty); set => SetValue(FontFamilyProperty, value); }
        public TextAlignment HorizontalTextAlignment { get => (TextAlignment)GetValue(HorizontalTextAlignmentProperty); set => SetValue(HorizontalTextAlignmentProperty, value); }
        public IList ItemsSource { get => (IList)GetValue(ItemsSourceProperty); set => SetValue(ItemsSourceProperty, value); }
        public int SelectedIndex { get => (int)GetValue(SelectedIndexProperty); set => SetValue(SelectedIndexProperty, value); }
        public object SelectedItem { get => GetValue(SelectedItemProperty); set => SetValue(SelectedItemProperty, value); }
        public IList<string> Items { get; }
        public BindingBase ItemDisplayBinding { get; set; }
        public event EventHandler SelectedIndexChanged;

        IList Source => ItemsSource ?? (IList)Items;

        string Display(object item)
        {
            if (item == null) return "";
            // Only a single property named by Path is read, by reflection, with no dotted path and
            // no converter. Xamarin.Forms evaluates the whole binding. A path that names no
            // property falls back to the item's ToString.
            if (ItemDisplayBinding is Binding b && !string.IsNullOrEmpty(b.Path))
            {
                var p = item.GetType().GetProperty(b.Path);
                if (p != null) return p.GetValue(item)?.ToString() ?? "";
            }
            return item.ToString();
        }

        void OnItemsSourceChanged(IList o, IList n)
        {
            if (o is System.Collections.Specialized.INotifyCollectionChanged oc) oc.CollectionChanged -= SourceChanged;
            if (n is System.Collections.Specialized.INotifyCollectionChanged nc) nc.CollectionChanged += SourceChanged;
            SourceChanged(null, null);
        }
        void SourceChanged(object s, EventArgs e)
        {
            _syncing = true;
            try { Items.Clear(); if (ItemsSource != null) foreach (var i in ItemsSource) Items.Add(Display(i)); }
            finally { _syncing = false; }
            var idx = SelectedItem == null ? -1 : Source.IndexOf(SelectedItem);
            if (idx >= 0) SelectedIndex = idx; else ClampIndex();
        }
        void ClampIndex()
        {
            var src = Source; int n = src.Count, i = SelectedIndex;
            if (i >= n) { SelectedIndex = n - 1; return; }
            var item = i >= 0 ? src[i] : null;
            if (!Equals(item, SelectedItem)) SelectedItem = item;
        }
        void OnIndexChanged()
        {
            var i = SelectedIndex;
            var src = Source;
            SelectedItem = i >= 0 && i < src.Count ? src[i] : null;
            SelectedIndexChanged?.Invoke(this, EventArgs.Empty);
        }
        void OnItemChanged(object item)
        {
            SelectedIndex = item == null ? -1 : Source.IndexOf(item);
        }
    }

    public class DatePicker : View
    {
        /// <summary>
        /// Date is only raised up to MinimumDate. The stub has no MaximumDate, so there is no upper
        /// clamp as in Xamarin.Forms, which keeps Date between both bounds.
        /// </summary>
        public static readonly BindableProperty DateProperty = BindableProperty.Create(nameof(Date), typeof(DateTime), typeof(DatePicker), DateTime.Today, BindingMode.TwoWay,
            propertyChanged: (d, o, n) => ((DatePicker)d).DateSelected?.Invoke(d, new DateChangedEventArgs((DateTime)o, (DateTime)n)),
            coerceValue: (d, v) => (DateTime)v < ((DatePicker)d).MinimumDate ? ((DatePicker)d).MinimumDate : v); // never before MinimumDate
        public static readonly BindableProperty MinimumDateProperty = BindableProperty.P<DatePicker, DateTime>(nameof(MinimumDate), new DateTime(1900, 1, 1),
            changed: (d, o, n) => { if (d.Date < n) d.Date = n; });
        public static readonly BindableProperty FormatProperty = BindableProperty.P<DatePicker, string>(nameof(Format), "d");
        public static readonly BindableProperty TextColorProperty = BindableProperty.P<DatePicker, Color>(nameof(TextColor), Color.Default);
        public static readonly BindableProperty FontSizeProperty = BindableProperty.P<DatePicker, double>(nameof(FontSize), 14d);
        public static readonly BindableProperty FontAttributesProperty = BindableProperty.P<DatePicker, FontAttributes>(nameof(FontAttributes));
        public static readonly BindableProperty FontFamilyProperty = BindableProperty.P<DatePicker, string>(nameof(FontFamily));
        public DateTime Date { get => (DateTime)GetValue(DateProperty); set => SetValue(DateProperty, value); }
        public DateTime MinimumDate { get => (DateTime)GetValue(MinimumDateProperty); set => SetValue(MinimumDateProperty, value); }
        public string Format { get => (string)GetValue(FormatProperty); set => SetValue(FormatProperty, value); }
        public Color TextColor { get => (Color)GetValue(TextColorProperty); set => SetValue(TextColorProperty, value); }
        [TypeConverter(typeof(FontSizeConverter))]
        public double FontSize { get => (double)GetValue(FontSizeProperty); set => SetValue(FontSizeProperty, value); }
        public FontAttributes FontAttributes { get => (FontAttributes)GetValue(FontAttributesProperty); set => SetValue(FontAttributesProperty, value); }
        public string FontFamily { get => (string)GetValue(FontFamilyProperty); set => SetValue(FontFamilyProperty, value); }
        public event EventHandler<DateChangedEventArgs> DateSelected;
    }

    public class Switch : View
    {
        /// <summary>
        /// Changing IsToggled raises no event here. Xamarin.Forms raises Toggled with the new value
        /// on each change.
        /// </summary>
        public static readonly BindableProperty IsToggledProperty = BindableProperty.P<Switch, bool>(nameof(IsToggled), false, BindingMode.TwoWay);
        public bool IsToggled { get => (bool)GetValue(IsToggledProperty); set => SetValue(IsToggledProperty, value); }
    }

    public class Image : View
    {
        public static readonly BindableProperty SourceProperty = BindableProperty.P<Image, ImageSource>(nameof(Source), changed: (i, o, n) =>
        {
            i.RemoveLogicalChild(o); i.AddLogicalChild(n);
        });
        public static readonly BindableProperty AspectProperty = BindableProperty.P<Image, Aspect>(nameof(Aspect));
        public static readonly BindableProperty IsLoadingProperty = BindableProperty.P<Image, bool>(nameof(IsLoading));
        public ImageSource Source { get => (ImageSource)GetValue(SourceProperty); set => SetValue(SourceProperty, value); }
        public Aspect Aspect { get => (Aspect)GetValue(AspectProperty); set => SetValue(AspectProperty, value); }
        /// <summary>
        /// Nothing in this stub ever sets IsLoading, so it always reads false. In Xamarin.Forms the
        /// platform sets it while the source loads.
        /// </summary>
        public bool IsLoading => (bool)GetValue(IsLoadingProperty);
    }

    public class BoxView : View
    {
        public static readonly BindableProperty ColorProperty = BindableProperty.P<BoxView, Color>(nameof(Color), Color.Default);
        public Color Color { get => (Color)GetValue(ColorProperty); set => SetValue(ColorProperty, value); }
    }

    public class ActivityIndicator : View
    {
        public static readonly BindableProperty IsRunningProperty = BindableProperty.P<ActivityIndicator, bool>(nameof(IsRunning));
        public static readonly BindableProperty ColorProperty = BindableProperty.P<ActivityIndicator, Color>(nameof(Color), Color.Default);
        public bool IsRunning { get => (bool)GetValue(IsRunningProperty); set => SetValue(IsRunningProperty, value); }
        public Color Color { get => (Color)GetValue(ColorProperty); set => SetValue(ColorProperty, value); }
    }

    [TypeConverter(typeof(WebViewSourceTypeConverter))]
    public abstract class WebViewSource : BindableObject
    {
        public static implicit operator WebViewSource(Uri url) => new UrlWebViewSource { Url = url?.AbsoluteUri };
        public static implicit operator WebViewSource(string url) => new UrlWebViewSource { Url = url };
    }
    public class UrlWebViewSource : WebViewSource
    {
        public static readonly BindableProperty UrlProperty = BindableProperty.P<UrlWebViewSource, string>(nameof(Url));
        public string Url { get => (string)GetValue(UrlProperty); set => SetValue(UrlProperty, value); }
    }
    public class WebViewSourceTypeConverter : TypeConverter
    {
        public override object ConvertFromInvariantString(string value) => new UrlWebViewSource { Url = value };
    }

    public class WebView : View
    {
        public static readonly BindableProperty SourceProperty = BindableProperty.P<WebView, WebViewSource>(nameof(Source));
        public WebViewSource Source { get => (WebViewSource)GetValue(SourceProperty); set => SetValue(SourceProperty, value); }
        public event EventHandler<WebNavigatingEventArgs> Navigating;
        public event EventHandler<WebNavigatedEventArgs> Navigated;
        /// <summary>
        /// Does nothing here. Xamarin.Forms asks the platform web view to go back a page.
        /// </summary>
        public void GoBack() { }
        /// <summary>
        /// Always completes at once with null, without running the script. Xamarin.Forms runs it in
        /// the page and returns its result as a string.
        /// </summary>
        public Task<string> EvaluateJavaScriptAsync(string script) => Task.FromResult<string>(null);

        /// <summary>The page starts loading url; returns true when a handler cancelled it.</summary>
        public bool SendNavigating(string url, WebNavigationEvent kind = WebNavigationEvent.NewPage)
        {
            var e = new WebNavigatingEventArgs(kind, Source, url);
            SendNavigating(e);
            return e.Cancel;
        }
        public void SendNavigating(WebNavigatingEventArgs args) => Navigating?.Invoke(this, args);
        public void SendNavigated(string url, WebNavigationResult result = WebNavigationResult.Success, WebNavigationEvent kind = WebNavigationEvent.NewPage)
            => SendNavigated(new WebNavigatedEventArgs(kind, Source, url, result));
        public void SendNavigated(WebNavigatedEventArgs args) => Navigated?.Invoke(this, args);
    }
}
