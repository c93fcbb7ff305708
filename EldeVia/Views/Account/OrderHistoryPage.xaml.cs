/*
 * Builds the order history screen in code: a bound order list whose header holds the title,
 * description and customer summary, whose footer offers show-more or a no-records message, with a
 * busy overlay shown during refresh.
 */
using System;

using DLToolkit.Forms.Controls;
using LabelHtml.Forms.Plugin.Abstractions;
using Prism.Behaviors;
using EldeVia.Components;
using EldeVia.Components.ExtendedFrames;
using EldeVia.Components.SearchBox;
using EldeVia.ValueConverters;

using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace EldeVia.Views.Account
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class OrderHistoryPage : ContentPage
    {
        ExtendedHtmlLabel htmlLabel;

        /// <summary>
        /// Each row template gets this page as its parent value.
        /// </summary>
        object LoadOrderTemplate() => new OrderItemTemplate { parentValues = new object[] { this } }.LoadDataTemplate();

        public OrderHistoryPage()
        {
            InitializeComponent();
        }

        private static T FindStaticResource<T>(string key)
        {
            // A missing key throws instead of yielding a default.
            return (T)Application.Current.Resources[key];
        }

        /// <summary>
        /// Children added later to the AbsoluteLayout draw on top, so the busy background and
        /// spinner cover the list.
        /// </summary>
        private void InitializeComponent()
        {
            NavigationPage.SetTitleView(this, new PRINORASearchBox());
            Style = FindStaticResource<Style>("ContentPageStyle");

            var inverseBooleanConverter = new InverseBooleanConverter();
            Resources.Add("InverseBooleanConverter", inverseBooleanConverter);

            // Title area
            var titleLabel = new Label
            {
                FontSize = 26,
                Margin = new Thickness(10, 20, 10, 0),
                Style = FindStaticResource<Style>("PrimaryTextColorLabelStyle"),
                HorizontalTextAlignment = TextAlignment.Center
            };
            titleLabel.SetBinding(Label.TextProperty, "response.ListName");

            var titleSeparator = new BoxView
            {
                Margin = new Thickness(10),
                HorizontalOptions = LayoutOptions.FillAndExpand,
                HeightRequest = 1,
                Opacity = 0.2,
                Style = FindStaticResource<Style>("SeparatorBoxViewStyle")
            };

            htmlLabel = new ExtendedHtmlLabel
            {
                TextColor = Color.Black,
                FontSize = 17,
                LinkColor = FindStaticResource<Color>("primeColor"),
                HorizontalTextAlignment = TextAlignment.Center,
                HorizontalOptions = LayoutOptions.CenterAndExpand,
                VerticalOptions = LayoutOptions.CenterAndExpand
            };
            htmlLabel.SetBinding(Label.TextProperty, "response.ListDesc");
            htmlLabel.SetValue(HtmlLabel.UnderlineTextProperty, false);
            htmlLabel.Navigating += Handle_Navigating;

            var descriptionLayout = new StackLayout
            {
                Margin = new Thickness(0, 10, 0, -10),
                Padding = new Thickness(0),
                Spacing = 0,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.FillAndExpand
            };
            var emptyDescriptionTrigger = new DataTrigger(typeof(StackLayout))
            {
                Binding = new Binding("response.ListDesc"),
                Value = ""
            };
            emptyDescriptionTrigger.Setters.Add(new Setter { Property = IsVisibleProperty, Value = false });
            descriptionLayout.Triggers.Add(emptyDescriptionTrigger);
            descriptionLayout.Children.Add(htmlLabel);

            var titleLayout = new StackLayout
            {
                Style = FindStaticResource<Style>("StackLayoutStyle"),
                Orientation = StackOrientation.Vertical,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.StartAndExpand,
                Margin = new Thickness(0, 0, 0, 10)
            };
            titleLayout.Children.Add(new ExtendedFrameAboveTitle());
            titleLayout.Children.Add(titleLabel);
            titleLayout.Children.Add(titleSeparator);
            titleLayout.Children.Add(new ExtendedFrameBelowTitle());
            titleLayout.Children.Add(descriptionLayout);

            // Customer summary
            var summaryGrid = new Grid
            {
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.FillAndExpand,
                Style = FindStaticResource<Style>("GridStyle"),
                Padding = new Thickness(20, 0)
            };
            summaryGrid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
            summaryGrid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
            summaryGrid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
            summaryGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Star });
            summaryGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Star });

            var customerNumCaption = new Label
            {
                FontSize = 16,
                HorizontalOptions = LayoutOptions.StartAndExpand,
                VerticalOptions = LayoutOptions.CenterAndExpand,
                HorizontalTextAlignment = TextAlignment.Start,
                FontAttributes = FontAttributes.Bold,
                Style = FindStaticResource<Style>("PrimaryTextColorLabelStyle"),
                Text = "Customer #:"
            };
            var customerNumCaptionLayout = new StackLayout
            {
                HorizontalOptions = LayoutOptions.StartAndExpand,
                VerticalOptions = LayoutOptions.CenterAndExpand
            };
            Grid.SetRow(customerNumCaptionLayout, 0);
            Grid.SetColumn(customerNumCaptionLayout, 0);
            customerNumCaptionLayout.Children.Add(customerNumCaption);
            summaryGrid.Children.Add(customerNumCaptionLayout);

            var customerNumLabel = new Label
            {
                FontSize = 16,
                HorizontalOptions = LayoutOptions.EndAndExpand,
                VerticalOptions = LayoutOptions.CenterAndExpand,
                HorizontalTextAlignment = TextAlignment.Start,
                FontAttributes = FontAttributes.Bold,
                Style = FindStaticResource<Style>("PrimaryTextColorLabelStyle")
            };
            customerNumLabel.SetBinding(Label.TextProperty, "CustomerNum");
            var customerNumLayout = new StackLayout
            {
                HorizontalOptions = LayoutOptions.EndAndExpand,
                VerticalOptions = LayoutOptions.CenterAndExpand
            };
            Grid.SetRow(customerNumLayout, 0);
            Grid.SetColumn(customerNumLayout, 1);
            customerNumLayout.Children.Add(customerNumLabel);
            summaryGrid.Children.Add(customerNumLayout);

            var balanceCaption = new Label
            {
                FontSize = 16,
                HorizontalOptions = LayoutOptions.StartAndExpand,
                VerticalOptions = LayoutOptions.CenterAndExpand,
                HorizontalTextAlignment = TextAlignment.Start,
                FontAttributes = FontAttributes.Bold,
                Style = FindStaticResource<Style>("PrimaryTextColorLabelStyle"),
                Text = "Current Balance:"
            };
            var balanceCaptionLayout = new StackLayout
            {
                HorizontalOptions = LayoutOptions.StartAndExpand,
                VerticalOptions = LayoutOptions.CenterAndExpand
            };
            Grid.SetRow(balanceCaptionLayout, 1);
            Grid.SetColumn(balanceCaptionLayout, 0);
            balanceCaptionLayout.Children.Add(balanceCaption);
            summaryGrid.Children.Add(balanceCaptionLayout);

            var balanceLabel = new Label
            {
                FontSize = 16,
                HorizontalOptions = LayoutOptions.EndAndExpand,
                VerticalOptions = LayoutOptions.CenterAndExpand,
                HorizontalTextAlignment = TextAlignment.Start,
                FontAttributes = FontAttributes.Bold,
                Style = FindStaticResource<Style>("PrimaryTextColorLabelStyle")
            };
            balanceLabel.SetBinding(Label.TextProperty, "CurrentBalance");
            var balanceLayout = new StackLayout
            {
                HorizontalOptions = LayoutOptions.EndAndExpand,
                VerticalOptions = LayoutOptions.CenterAndExpand
            };
            Grid.SetRow(balanceLayout, 1);
            Grid.SetColumn(balanceLayout, 1);
            balanceLayout.Children.Add(balanceLabel);
            summaryGrid.Children.Add(balanceLayout);

            // Column headings
            var headingGrid = new Grid
            {
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.FillAndExpand,
                Margin = new Thickness(-20, 15, -20, 10),
                Style = FindStaticResource<Style>("GridSecondaryStyle"),
                Padding = new Thickness(20, 5)
            };
            Grid.SetRow(headingGrid, 2);
            Grid.SetColumnSpan(headingGrid, 2);
            headingGrid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(30) });
            headingGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Star });
            headingGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Star });
            headingGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Star });

            var typeHeading = new Label
            {
                FontSize = 16,
                HorizontalOptions = LayoutOptions.StartAndExpand,
                VerticalOptions = LayoutOptions.CenterAndExpand,
                HorizontalTextAlignment = TextAlignment.Start,
                Style = FindStaticResource<Style>("PrimaryTextColorLabelStyle"),
                Text = "Type"
            };
            Grid.SetRow(typeHeading, 0);
            Grid.SetColumn(typeHeading, 0);
            headingGrid.Children.Add(typeHeading);

            var dateHeading = new Label
            {
                FontSize = 16,
                HorizontalOptions = LayoutOptions.StartAndExpand,
                VerticalOptions = LayoutOptions.CenterAndExpand,
                HorizontalTextAlignment = TextAlignment.Start,
                Style = FindStaticResource<Style>("PrimaryTextColorLabelStyle"),
                Text = "Date"
            };
            Grid.SetRow(dateHeading, 0);
            Grid.SetColumn(dateHeading, 1);
            headingGrid.Children.Add(dateHeading);

            var amountHeading = new Label
            {
                FontSize = 16,
                HorizontalOptions = LayoutOptions.EndAndExpand,
                VerticalOptions = LayoutOptions.CenterAndExpand,
                HorizontalTextAlignment = TextAlignment.End,
                Style = FindStaticResource<Style>("PrimaryTextColorLabelStyle"),
                Text = "Amount"
            };
            Grid.SetRow(amountHeading, 0);
            Grid.SetColumn(amountHeading, 2);
            headingGrid.Children.Add(amountHeading);

            summaryGrid.Children.Add(headingGrid);

            var headerLayout = new StackLayout
            {
                Orientation = StackOrientation.Vertical
            };
            headerLayout.Children.Add(titleLayout);
            headerLayout.Children.Add(summaryGrid);

            // Footer
            var footerSeparator = new BoxView
            {
                Margin = new Thickness(10, 10, 10, 0),
                HorizontalOptions = LayoutOptions.FillAndExpand,
                HeightRequest = 1,
                Opacity = 0.2,
                Style = FindStaticResource<Style>("SeparatorBoxViewStyle")
            };

            var showMoreLabel = new Label
            {
                Text = "Show More",
                FontAttributes = FontAttributes.Italic | FontAttributes.Bold,
                HorizontalTextAlignment = TextAlignment.End,
                HorizontalOptions = LayoutOptions.EndAndExpand,
                FontSize = 16,
                TextColor = FindStaticResource<Color>("primeColor")
            };
            showMoreLabel.SetBinding(IsVisibleProperty, new Binding("NoMoreRecords", converter: inverseBooleanConverter));

            var showMoreLayout = new StackLayout
            {
                HorizontalOptions = LayoutOptions.FillAndExpand,
                Margin = new Thickness(20, 0, 20, 20)
            };
            showMoreLayout.SetBinding(IsVisibleProperty, new Binding("NoMoreRecords", converter: inverseBooleanConverter));
            var showMoreTap = new TapGestureRecognizer();
            showMoreTap.SetBinding(TapGestureRecognizer.CommandProperty, "ShowMoreCommand");
            showMoreLayout.GestureRecognizers.Add(showMoreTap);
            showMoreLayout.Children.Add(showMoreLabel);

            var noRecordsLabel = new Label
            {
                FontAttributes = FontAttributes.Italic | FontAttributes.Bold,
                HorizontalTextAlignment = TextAlignment.Center,
                HorizontalOptions = LayoutOptions.CenterAndExpand,
                FontSize = 12,
                TextColor = FindStaticResource<Color>("primeColor")
            };
            noRecordsLabel.SetBinding(Label.TextProperty, "NoRecordsMsg");
            noRecordsLabel.SetBinding(IsVisibleProperty, "NoMoreRecords");

            var noRecordsLayout = new StackLayout
            {
                HorizontalOptions = LayoutOptions.FillAndExpand,
                Margin = new Thickness(20, 0, 20, 20)
            };
            noRecordsLayout.SetBinding(IsVisibleProperty, "NoMoreRecords");
            noRecordsLayout.Children.Add(noRecordsLabel);

            var footerLayout = new StackLayout
            {
                Orientation = StackOrientation.Vertical,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                Margin = new Thickness(0, 0, 0, 20)
            };
            footerLayout.SetBinding(IsVisibleProperty, "ShowLowerControls");
            footerLayout.Children.Add(footerSeparator);
            footerLayout.Children.Add(showMoreLayout);
            footerLayout.Children.Add(noRecordsLayout);

            // Order list
            var ordersList = new FlowListView
            {
                Margin = new Thickness(0),
                FlowColumnCount = 1,
                SeparatorVisibility = SeparatorVisibility.None,
                HasUnevenRows = true,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.FillAndExpand,
                Style = FindStaticResource<Style>("FlowListViewStyle"),
                Header = headerLayout,
                FlowColumnTemplate = new DataTemplate(LoadOrderTemplate),
                Footer = footerLayout
            };
            ordersList.SetBinding(FlowListView.FlowItemTappedCommandProperty, new Binding("OrderSelectedCommand", BindingMode.TwoWay));
            ordersList.SetBinding(FlowListView.FlowItemsSourceProperty, "Orders");

            var itemSelectedBehavior = new EventToCommandBehavior
            {
                EventName = "ItemSelected",
                EventArgsParameterPath = "SelectedItem"
            };
            itemSelectedBehavior.SetBinding(EventToCommandBehavior.CommandProperty, "OrderSelectedCommand");
            ordersList.Behaviors.Add(itemSelectedBehavior);

            var listLayout = new StackLayout
            {
                VerticalOptions = LayoutOptions.FillAndExpand,
                HorizontalOptions = LayoutOptions.FillAndExpand
            };
            AbsoluteLayout.SetLayoutBounds(listLayout, new Rectangle(0, 0, 1, 1));
            AbsoluteLayout.SetLayoutFlags(listLayout, AbsoluteLayoutFlags.All);
            listLayout.Children.Add(ordersList);

            // Busy overlay
            var busyBackground = new BoxView
            {
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.FillAndExpand,
                BackgroundColor = FindStaticResource<Color>("spinnerBkColor")
            };
            AbsoluteLayout.SetLayoutBounds(busyBackground, new Rectangle(0, 0, 1, 1));
            AbsoluteLayout.SetLayoutFlags(busyBackground, AbsoluteLayoutFlags.All);
            busyBackground.SetBinding(IsVisibleProperty, "IsRefreshingListing");

            double indicatorScale = 0;
            switch (Device.RuntimePlatform)
            {
                case Device.iOS:
                    indicatorScale = 1;
                    break;
                case Device.Android:
                    indicatorScale = 0.75;
                    break;
            }

            var busyIndicator = new ActivityIndicator
            {
                Color = FindStaticResource<Color>("primeColor"),
                Scale = indicatorScale
            };
            AbsoluteLayout.SetLayoutFlags(busyIndicator, AbsoluteLayoutFlags.PositionProportional);
            AbsoluteLayout.SetLayoutBounds(busyIndicator, new Rectangle(0.5, 0.5, 50, 50));
            busyIndicator.SetBinding(IsVisibleProperty, "IsRefreshingListing");
            busyIndicator.SetBinding(ActivityIndicator.IsRunningProperty, "IsRefreshingListing");

            var rootLayout = new AbsoluteLayout();
            rootLayout.Children.Add(listLayout);
            rootLayout.Children.Add(busyBackground);
            rootLayout.Children.Add(busyIndicator);

            Content = rootLayout;
        }
    }
}
