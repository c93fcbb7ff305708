// Stand-in for Expandable.ExpandableView: a StackLayout holding PrimaryView and, while IsExpanded, a view made
// from SecondaryViewTemplate. Tapping the primary view (a TapGestureRecognizer added to it, or Tap()) raises
// Tapped and, when IsTouchToExpandEnabled, toggles IsExpanded. No animation.
using System;
using Xamarin.Forms;

namespace Expandable
{
    [ContentProperty(nameof(PrimaryView))]
    public class ExpandableView : StackLayout
    {
        public static readonly BindableProperty PrimaryViewProperty =
            BindableProperty.Create(nameof(PrimaryView), typeof(View), typeof(ExpandableView), null,
                propertyChanged: (b, o, n) => ((ExpandableView)b).OnPrimaryViewChanged((View)o, (View)n));
        public static readonly BindableProperty SecondaryViewTemplateProperty =
            BindableProperty.Create(nameof(SecondaryViewTemplate), typeof(DataTemplate), typeof(ExpandableView), null,
                propertyChanged: (b, o, n) => ((ExpandableView)b).RefreshSecondary(true));
        public static readonly BindableProperty IsExpandedProperty =
            BindableProperty.Create(nameof(IsExpanded), typeof(bool), typeof(ExpandableView), false, BindingMode.TwoWay,
                propertyChanged: (b, o, n) => ((ExpandableView)b).RefreshSecondary(false));
        public static readonly BindableProperty IsTouchToExpandEnabledProperty =
            BindableProperty.Create(nameof(IsTouchToExpandEnabled), typeof(bool), typeof(ExpandableView), true);

        View secondary;
        readonly TapGestureRecognizer tap;

        public ExpandableView()
        {
            Spacing = 0;
            tap = new TapGestureRecognizer { Command = new Command(Tap) };
        }

        public View PrimaryView { get => (View)GetValue(PrimaryViewProperty); set => SetValue(PrimaryViewProperty, value); }
        public DataTemplate SecondaryViewTemplate { get => (DataTemplate)GetValue(SecondaryViewTemplateProperty); set => SetValue(SecondaryViewTemplateProperty, value); }
        public bool IsExpanded { get => (bool)GetValue(IsExpandedProperty); set => SetValue(IsExpandedProperty, value); }
        public bool IsTouchToExpandEnabled { get => (bool)GetValue(IsTouchToExpandEnabledProperty); set => SetValue(IsTouchToExpandEnabledProperty, value); }

        /// <summary>The view made from SecondaryViewTemplate while expanded, else null.</summary>
        public View SecondaryView => secondary;

        public event Action Tapped;

        /// <summary>What a tap on the primary view does.</summary>
        public void Tap()
        {
            Tapped?.Invoke();
            if (IsTouchToExpandEnabled) IsExpanded = !IsExpanded;
        }

        void OnPrimaryViewChanged(View oldView, View newView)
        {
            if (oldView != null) { oldView.GestureRecognizers.Remove(tap); Children.Remove(oldView); }
            if (newView != null) { newView.GestureRecognizers.Add(tap); Children.Insert(0, newView); }
        }

        void RefreshSecondary(bool templateChanged)
        {
            if (secondary != null && (templateChanged || !IsExpanded)) { Children.Remove(secondary); secondary = null; }
            if (secondary == null && IsExpanded && SecondaryViewTemplate?.CreateContent() is View view)
            {
                secondary = view;
                Children.Add(view);
            }
        }
    }
}
