/*
 * Builds the login page's whole view tree in code instead of markup and ties each control to the
 * auto-wired view model purely through binding paths. InitializeComponent stacks everything into
 * one eleven-row grid, and the static helpers below produce the repeated pieces: rules,
 * separators, social buttons and tappable links. Styles and colours are read from application-wide
 * resources, so those keys must already be registered when the page is built. Two alternative
 * social sign-in layouts share one row, and AppleIsVisible together with its inverse decides which
 * one shows.
 */
using Prism.Mvvm;
using EldeVia.Components.PelteDex;
using EldeVia.ValueConverters;
using Xamarin.Forms;

namespace EldeVia.Views.LoginPage {
    public partial class LoginPage : global::Xamarin.Forms.ContentPage {
        private ScrollView scroll;
        private Label EmailValidationLbl;
        private CustomEntry EmailEntry;
        private Label PassValLbl;
        private CustomEntry PasswordEntry;
        private Button LoginBtn;
        private Button getStBtn;

        /// <summary>
        /// Fixed colours used only by the helper builders; themed colours come from application
        /// resources instead.
        /// </summary>
        private static readonly Color LineColor = Color.FromHex("#E3E3E3");
        private static readonly Color PlaceholderGray = Color.FromHex("#BABABA");
        private static readonly Color LinkBlue = Color.FromHex("#0077CC");
        private static readonly Color FacebookBlue = Color.FromHex("#3B5998");

        /// <summary>
        /// Row 5 holds both the spinner and the login message, so they overlay each other. Row 7
        /// holds both social layouts, and only one is visible at a time. The login button binds
        /// IsEnabled to the inverse of SpinnerIsRunning, so it is disabled while the spinner runs.
        /// The converter instance is also added to page Resources under its own key.
        /// </summary>
        private void InitializeComponent() {
            ViewModelLocator.SetAutowireViewModel(this, true);
            Style = StaticResource<Style>("ContentPageStyle");

            var inverseBooleanConverter = new InverseBooleanConverter();
            Resources.Add("InverseBooleanConverter", inverseBooleanConverter);

            var closeItem = new ToolbarItem { Text = "CLOSE" };
            closeItem.SetBinding(MenuItem.CommandProperty, "CloseCommand");
            ToolbarItems.Add(closeItem);

            var root = new Grid {
                Margin = new Thickness(20),
                ColumnSpacing = 10,
                RowDefinitions = {
                    new RowDefinition { Height = GridLength.Auto },
                    new RowDefinition { Height = new GridLength(20) },
                    new RowDefinition { Height = new GridLength(50) },
                    new RowDefinition { Height = new GridLength(30) },
                    new RowDefinition { Height = new GridLength(50) },
                    new RowDefinition { Height = new GridLength(30) },
                    new RowDefinition { Height = new GridLength(50) },
                    new RowDefinition { Height = GridLength.Auto },
                    new RowDefinition { Height = new GridLength(50) },
                    new RowDefinition { Height = new GridLength(50) },
                    new RowDefinition { Height = new GridLength(1, GridUnitType.Star) }
                }
            };

            // Returning customer heading
            var header = new StackLayout { VerticalOptions = LayoutOptions.StartAndExpand };
            var returningTitle = new Label {
                Style = StaticResource<Style>("PrimaryTextColorLabelStyle"),
                FontSize = 20,
                HorizontalTextAlignment = TextAlignment.Center,
                Margin = new Thickness(0, 10)
            };
            returningTitle.SetBinding(Label.TextProperty, "ReturningCustTitle");
            header.Children.Add(returningTitle);
            header.Children.Add(CreateLine());
            PlaceInRow(root, header, 0);

            EmailValidationLbl = new Label {
                StyleId = "EmailValidationLbl",
                VerticalOptions = LayoutOptions.EndAndExpand,
                TextColor = Color.Red,
                HorizontalTextAlignment = TextAlignment.Start,
                FontSize = Device.GetNamedSize(NamedSize.Micro, typeof(Label)),
                FontAttributes = FontAttributes.Italic
            };
            EmailValidationLbl.SetBinding(Label.TextProperty, "UserValidationLbl", BindingMode.TwoWay);
            PlaceInRow(root, EmailValidationLbl, 1);

            EmailEntry = new CustomEntry {
                StyleId = "EmailEntry",
                VerticalOptions = LayoutOptions.CenterAndExpand,
                Placeholder = "Email",
                Keyboard = Keyboard.Email,
                Style = StaticResource<Style>("PrimaryTextColorEntryStyle"),
                IsPlatformEnabled = true,
                PlaceholderColor = PlaceholderGray,
                FontSize = 16,
                HeightRequest = 50
            };
            EmailEntry.SetBinding(Entry.TextProperty, "Username");
            PlaceInRow(root, EmailEntry, 2);

            PassValLbl = new Label {
                StyleId = "PassValLbl",
                VerticalOptions = LayoutOptions.EndAndExpand,
                TextColor = Color.Red,
                HorizontalTextAlignment = TextAlignment.Start,
                FontSize = Device.GetNamedSize(NamedSize.Micro, typeof(Label)),
                FontAttributes = FontAttributes.Italic,
                HorizontalOptions = LayoutOptions.StartAndExpand
            };
            PassValLbl.SetBinding(Label.TextProperty, "PassLbl", BindingMode.TwoWay);
            PlaceInRow(root, PassValLbl, 3);

            PasswordEntry = new CustomEntry {
                StyleId = "PasswordEntry",
                VerticalOptions = LayoutOptions.CenterAndExpand,
                Placeholder = "Password",
                Keyboard = Keyboard.Plain,
                Style = StaticResource<Style>("PrimaryTextColorEntryStyle"),
                IsPassword = true,
                PlaceholderColor = PlaceholderGray,
                FontSize = 16,
                HeightRequest = 50
            };
            PasswordEntry.SetBinding(Entry.TextProperty, "Pass");
            PlaceInRow(root, PasswordEntry, 4);

            var spinner = new ActivityIndicator { Color = StaticResource<Color>("primeColor") };
            spinner.SetBinding(ActivityIndicator.IsRunningProperty, "SpinnerIsRunning");
            spinner.SetBinding(VisualElement.IsVisibleProperty, "SpinnerIsRunning");
            PlaceInRow(root, spinner, 5);

            var messageLayout = new StackLayout {
                HeightRequest = 30,
                VerticalOptions = LayoutOptions.FillAndExpand,
                HorizontalOptions = LayoutOptions.FillAndExpand
            };
            var loginMessage = new Label {
                TextColor = Color.Red,
                VerticalOptions = LayoutOptions.CenterAndExpand,
                HorizontalTextAlignment = TextAlignment.Center,
                FontSize = Device.GetNamedSize(NamedSize.Micro, typeof(Label)),
                FontAttributes = FontAttributes.Italic
            };
            loginMessage.SetBinding(Label.TextProperty, "LoginMsgLbl");
            messageLayout.Children.Add(loginMessage);
            PlaceInRow(root, messageLayout, 5);

            LoginBtn = new Button {
                StyleId = "LoginBtn",
                FontSize = 18,
                FontAttributes = FontAttributes.Bold,
                TextColor = Color.White,
                HeightRequest = 44,
                VerticalOptions = LayoutOptions.Start,
                BackgroundColor = StaticResource<Color>("primeColor")
            };
            LoginBtn.SetBinding(Button.TextProperty, "LoginBtnTxt");
            LoginBtn.SetBinding(VisualElement.IsEnabledProperty, new Binding("SpinnerIsRunning", converter: inverseBooleanConverter));
            LoginBtn.SetBinding(Button.CommandProperty, "LoginCommand");
            PlaceInRow(root, LoginBtn, 6);

            // Social sign-in as square icons, shown when the Apple option is available
            var iconSocials = new StackLayout { Orientation = StackOrientation.Vertical };
            iconSocials.SetBinding(VisualElement.IsVisibleProperty, "AppleIsVisible");
            iconSocials.Children.Add(CreateSeparator("or continue with", GridLength.Auto, LayoutOptions.StartAndExpand));

            var iconGrid = new Grid {
                HorizontalOptions = LayoutOptions.CenterAndExpand,
                VerticalOptions = LayoutOptions.StartAndExpand,
                ColumnSpacing = 30,
                RowDefinitions = { new RowDefinition { Height = new GridLength(50) } },
                ColumnDefinitions = {
                    new ColumnDefinition { Width = new GridLength(50) },
                    new ColumnDefinition { Width = new GridLength(50) },
                    new ColumnDefinition { Width = new GridLength(50) }
                }
            };
            iconGrid.SetBinding(VisualElement.IsVisibleProperty, "SocialsAreVisible");

            var facebookIcon = CreateIconButton(FacebookBlue, "OnLoginWithFacebookCommand", "FbkIsVisible");
            facebookIcon.ImageSource = "ic_fb";
            iconGrid.Children.Add(facebookIcon, 0, 0);

            var appleIcon = CreateIconButton(Color.Black, "OnLoginWithAppleCommand", "AppleIsVisible");
            appleIcon.Text = "\uF8FF";
            appleIcon.TextColor = Color.White;
            appleIcon.FontSize = 36;
            appleIcon.FontAttributes = FontAttributes.Bold;
            iconGrid.Children.Add(appleIcon, 1, 0);

            var googleIcon = CreateIconButton(Color.White, "OnLoginWithGoogleCommand", "GgleIsVisible");
            googleIcon.ImageSource = "ic_goog";
            iconGrid.Children.Add(googleIcon, 2, 0);

            iconSocials.Children.Add(iconGrid);
            PlaceInRow(root, iconSocials, 7);

            // Social sign-in as wide buttons, shown when the Apple option is not available
            var wideSocials = new StackLayout();
            wideSocials.SetBinding(VisualElement.IsVisibleProperty, new Binding("AppleIsVisible", converter: inverseBooleanConverter));

            var wideGrid = new Grid {
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.CenterAndExpand,
                RowDefinitions = {
                    new RowDefinition { Height = GridLength.Auto },
                    new RowDefinition { Height = new GridLength(44) }
                }
            };
            wideGrid.SetBinding(VisualElement.IsVisibleProperty, "SocialsAreVisible");

            var orSeparator = CreateSeparator("or", new GridLength(50), LayoutOptions.CenterAndExpand);
            Grid.SetRow(orSeparator, 0);
            Grid.SetColumn(orSeparator, 0);
            Grid.SetColumnSpan(orSeparator, 2);
            wideGrid.Children.Add(orSeparator);

            var facebookWide = CreateWideButton("FacebookBtnTxt", "OnLoginWithFacebookCommand", "FbkIsVisible");
            facebookWide.ImageSource = "ic_fb";
            facebookWide.Padding = new Thickness(10, 0, 0, 0);
            wideGrid.Children.Add(facebookWide, 0, 1);

            var googleWide = CreateWideButton("GoogleBtnTxt", "OnLoginWithGoogleCommand", "GgleIsVisible");
            googleWide.ImageSource = "ic_goog";
            googleWide.Padding = new Thickness(10, 0);
            wideGrid.Children.Add(googleWide, 1, 1);

            wideSocials.Children.Add(wideGrid);
            PlaceInRow(root, wideSocials, 7);

            var forgotPassLabel = CreateLinkLabel("ForgotPassLbl", "ForgotPassCommand", new Thickness(0, 20, 0, 0));
            PlaceInRow(root, forgotPassLabel, 8);

            var contactUsLabel = CreateLinkLabel("ContactUsLbl", "ContactUsCommand", new Thickness(0, 10, 0, 0));
            PlaceInRow(root, contactUsLabel, 9);

            // New customer section
            var newCustomer = new StackLayout { VerticalOptions = LayoutOptions.EndAndExpand };

            var newCustomerHeader = new StackLayout();
            var newCustomerTitle = new Label {
                FontSize = 20,
                Style = StaticResource<Style>("PrimaryTextColorLabelStyle"),
                HorizontalTextAlignment = TextAlignment.Center,
                Margin = new Thickness(0, 10, 0, 10)
            };
            newCustomerTitle.SetBinding(Label.TextProperty, "NewCustTitle");
            newCustomerHeader.Children.Add(newCustomerTitle);
            newCustomerHeader.Children.Add(CreateLine());
            newCustomer.Children.Add(newCustomerHeader);

            var newCustomerMessageLayout = new StackLayout {
                HorizontalOptions = LayoutOptions.CenterAndExpand,
                Margin = new Thickness(0, 20)
            };
            var newCustomerMessage = new Label {
                FontSize = 14,
                FontAttributes = FontAttributes.Italic,
                TextColor = Color.Gray,
                VerticalOptions = LayoutOptions.FillAndExpand,
                HorizontalOptions = LayoutOptions.End,
                VerticalTextAlignment = TextAlignment.Center,
                HorizontalTextAlignment = TextAlignment.Center
            };
            newCustomerMessage.SetBinding(Label.TextProperty, "NewCustMsg");
            newCustomerMessageLayout.Children.Add(newCustomerMessage);
            newCustomer.Children.Add(newCustomerMessageLayout);

            getStBtn = new Button {
                StyleId = "getStBtn",
                Margin = new Thickness(0, 0, 0, 30),
                FontSize = 18,
                FontAttributes = FontAttributes.Bold,
                TextColor = Color.White,
                HeightRequest = 44,
                VerticalOptions = LayoutOptions.Start,
                BackgroundColor = StaticResource<Color>("primeColor")
            };
            getStBtn.SetBinding(Button.TextProperty, "NewCustBtnTxt");
            getStBtn.SetBinding(Button.CommandProperty, "SignUpCommand");
            newCustomer.Children.Add(getStBtn);
            PlaceInRow(root, newCustomer, 10);

            scroll = new ScrollView { StyleId = "scroll", Content = root };
            Content = scroll;
        }

        /// <summary>
        /// The lookup reads only Application.Current.Resources and ignores page resources. A value
        /// of another type throws InvalidCastException while the page is being built.
        /// </summary>
        private static T StaticResource<T>(string key) {
            return (T)Application.Current.Resources[key];
        }

        /// <summary>
        /// Each child goes in column 0 and spans three columns, so every row item takes the full
        /// width.
        /// </summary>
        private static void PlaceInRow(Grid grid, View view, int row) {
            Grid.SetRow(view, row);
            Grid.SetColumn(view, 0);
            Grid.SetColumnSpan(view, 3);
            grid.Children.Add(view);
        }

        /// <summary>
        /// A label with a 1-unit height and a filled background serves as a horizontal rule under
        /// each heading.
        /// </summary>
        private static Label CreateLine() {
            return new Label {
                HeightRequest = 1,
                FontSize = Device.GetNamedSize(NamedSize.Medium, typeof(Label)),
                BackgroundColor = LineColor
            };
        }

        private static BoxView CreateSeparatorBox(int column) {
            var box = new BoxView {
                Margin = new Thickness(10),
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.Center,
                HeightRequest = 1,
                Opacity = 0.2,
                Style = StaticResource<Style>("SeparatorBoxViewStyle")
            };
            // The column is set as an attached property, so the caller only has to add the box to
            // its grid.
            Grid.SetColumn(box, column);
            return box;
        }

        /// <summary>
        /// Two star columns flank the text column, so the rules take equal shares of what is left.
        /// With "or" and a width of 50, each rule gets half of the width minus 50.
        /// </summary>
        private static Grid CreateSeparator(string text, GridLength middleWidth, LayoutOptions verticalOptions) {
            var separator = new Grid {
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = verticalOptions,
                ColumnDefinitions = {
                    new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) },
                    new ColumnDefinition { Width = middleWidth },
                    new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) }
                },
                RowDefinitions = { new RowDefinition { Height = new GridLength(40) } }
            };
            // The separator hides itself whenever SocialsAreVisible is false, independent of its
            // container's binding.
            separator.SetBinding(VisualElement.IsVisibleProperty, "SocialsAreVisible");

            separator.Children.Add(CreateSeparatorBox(0));

            var label = new Label {
                Text = text,
                TextColor = Color.Gray,
                FontSize = 14,
                HorizontalOptions = LayoutOptions.Center,
                VerticalOptions = LayoutOptions.Center,
                HorizontalTextAlignment = TextAlignment.Center,
                VerticalTextAlignment = TextAlignment.Center
            };
            Grid.SetColumn(label, 1);
            separator.Children.Add(label);

            separator.Children.Add(CreateSeparatorBox(2));
            return separator;
        }

        private Button CreateIconButton(Color background, string commandPath, string visiblePath) {
            var button = new Button {
                HeightRequest = 50,
                WidthRequest = 50,
                BackgroundColor = background,
                BorderColor = Color.Black,
                BorderWidth = 1,
                CornerRadius = 5
            };
            button.SetBinding(Button.CommandProperty, commandPath);
            button.SetBinding(VisualElement.IsVisibleProperty, visiblePath);
            // Tapping the button raises this Clicked handler and also executes the bound command.
            button.Clicked += Button_Clicked;
            return button;
        }

        private Button CreateWideButton(string textPath, string commandPath, string visiblePath) {
            var button = new Button {
                FontSize = 14,
                HeightRequest = 44,
                FontAttributes = FontAttributes.Bold,
                TextColor = LinkBlue,
                BackgroundColor = Color.White,
                BorderColor = LinkBlue,
                BorderWidth = 1
            };
            button.SetBinding(Button.TextProperty, textPath);
            button.SetBinding(Button.CommandProperty, commandPath);
            button.SetBinding(VisualElement.IsVisibleProperty, visiblePath);
            button.Clicked += Button_Clicked;
            return button;
        }

        /// <summary>
        /// Labels have no click event, so a tap recognizer bound to the command makes the text act
        /// as a link.
        /// </summary>
        private static Label CreateLinkLabel(string textPath, string commandPath, Thickness margin) {
            var label = new Label {
                HorizontalOptions = LayoutOptions.Center,
                Margin = margin,
                FontSize = 14,
                FontAttributes = FontAttributes.Italic,
                TextColor = Color.Gray
            };
            label.SetBinding(Label.TextProperty, textPath);
            var tap = new TapGestureRecognizer();
            tap.SetBinding(TapGestureRecognizer.CommandProperty, commandPath);
            label.GestureRecognizers.Add(tap);
            return label;
        }
    }
}
