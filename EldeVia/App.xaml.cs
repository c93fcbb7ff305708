/*
 * Boots a Prism Xamarin.Forms application on the DryIoc container. It registers shared services
 * and page/view-model pairs, then navigates to the splash page once initialization runs. On start
 * it launches App Center analytics and crash reporting, using per-platform keys read from
 * Settings. An incoming app link is routed straight away through
 * NavigationExtensions.CheckNavigation when the current tab resolves to a NavigationPage.
 * Otherwise its text is stored in Settings.NavigationRequest.
 */
using Acr.UserDialogs;
using EldeVia.Extensions;
using EldeVia.Models;
using EldeVia.Views;
using Prism.Ioc;
using System;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace EldeVia
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class App : Prism.DryIoc.PrismApplication
    {
        /// <summary>
        /// Chains to the other constructor with a null initializer, so no platform-specific
        /// registrations are supplied.
        /// </summary>
        public App() : this(null) { }
        public App(Prism.IPlatformInitializer initializer) : base(initializer) { }

        /// <summary>
        /// Prism calls this after RegisterTypes, so every registration below already exists here.
        /// Being async void, any exception from the navigation cannot be awaited or caught by the
        /// caller.
        /// </summary>
        protected override async void OnInitialized()
        {
            // Loads the XAML-defined resources before any page is created, so pages can resolve
            // them.
            InitializeComponent();

            var resources = this.Resources.MergedDictionaries; //All Global Resources Here

            // FlowListView must be initialized before any page that uses it is built, which is why
            // this precedes the first navigation.
            DLToolkit.Forms.Controls.FlowListView.Init();

            // "SplashPage" resolves by the default key Prism gives the SplashPage registration in
            // RegisterTypes, which is the type name.
            await NavigationService.NavigateAsync("SplashPage");

        }

        protected override void RegisterTypes(IContainerRegistry containerRegistry)
        {
            // MockDataStore serves IDataServices as one shared instance, so every consumer sees
            // the same data state.
            containerRegistry.RegisterSingleton<Services.Api.IDataServices, Services.MockDataStore>();
            containerRegistry.RegisterSingleton<Services.Crashes.ICrashesService, Services.Crashes.CrashesService>();
            containerRegistry.RegisterSingleton<Services.IGoogleMapsApiService, Services.GoogleMapsApiService>();
            // Hands the container the libraries' existing static instances, so view models receive
            // them through constructor injection rather than through the statics.
            containerRegistry.RegisterInstance<IUserDialogs>(UserDialogs.Instance);
            containerRegistry.RegisterInstance<Rg.Plugins.Popup.Contracts.IPopupNavigation>(Rg.Plugins.Popup.Services.PopupNavigation.Instance);

            // These tabbed and container pages are registered without a view model type, so none
            // is bound to them here.
            containerRegistry.RegisterForNavigation<Views.TormeLio.TormeLio>();
            containerRegistry.RegisterForNavigation<Views.TormeLio.PRINORATabbedPage>();
            containerRegistry.RegisterForNavigation<Views.TormeLio.SRTabbedPage>();
            containerRegistry.RegisterForNavigation<Views.SplashPage, ViewModels.SplashPageViewModel>();
            containerRegistry.RegisterForNavigation<Views.Home.HomePage, ViewModels.HomePageViewmodel>();
            containerRegistry.RegisterForNavigation<Views.Shopping.ShoppingPage, ViewModels.ShoppingPageViewModel>();
            containerRegistry.RegisterForNavigation<Views.Alerts.AlertsPage, ViewModels.AlertsPageViewModel>();
            containerRegistry.RegisterForNavigation<Views.Alerts.AlertsDetailsPage, ViewModels.AlertsDetailsPageViewModel>();
            containerRegistry.RegisterForNavigation<Views.Cart.CartPage, ViewModels.CartPageViewModel>();
            containerRegistry.RegisterForNavigation<Views.Account.MyPage, ViewModels.MyPageViewModel>();
            containerRegistry.RegisterForNavigation<Views.LoginPage.LoginPage, ViewModels.LoginPageViewModel>();
            containerRegistry.RegisterForNavigation<Views.LoginPage.ForgotPasswordPage, ViewModels.ForgotPasswordPageViewModel>();
            containerRegistry.RegisterForNavigation<Views.LoginPage.ResetPasswordPage, ViewModels.ResetPasswordPageViewModel>();
            containerRegistry.RegisterForNavigation<Views.Registration.ZipcodePage, ViewModels.ZipcodePageViewModel>();
            containerRegistry.RegisterForNavigation<Views.Registration.RegisterPage, ViewModels.RegisterPageViewModel>();
            containerRegistry.RegisterForNavigation<Views.Registration.SRRegisterPage, ViewModels.SRRegisterPageViewModel>();
            containerRegistry.RegisterForNavigation<Views.Account.LoginOptionsPage, ViewModels.LoginOptionsPageViewModel>();
            // The same page and view model are registered a second time under the key
            // PageKeys.ChangeYourPasswordPage. Navigating by that key therefore opens
            // LoginOptionsPage.
            containerRegistry.RegisterForNavigation<Views.Account.LoginOptionsPage, ViewModels.LoginOptionsPageViewModel>(PageKeys.ChangeYourPasswordPage);
            containerRegistry.RegisterForNavigation<Views.Account.LogOutPage, ViewModels.LogOutViewModel>();
            containerRegistry.RegisterForNavigation<Views.Lock.LockPage, ViewModels.LockPageViewModel>();
            containerRegistry.RegisterForNavigation<Views.ItemListing.CategoryItemListing, ViewModels.CategoryItemListingViewModel>();
            containerRegistry.RegisterForNavigation<Views.ItemDetailsPage, ViewModels.ItemDetailsPageViewModel>();
            containerRegistry.RegisterForNavigation<Views.ConfirmationPage.ConfirmationPage, ViewModels.ConfirmationPageViewModel>();
            containerRegistry.RegisterForNavigation<Views.Reviews.AddReviewPage, ViewModels.AddReviewPageViewModel>();
            containerRegistry.RegisterForNavigation<Views.Checkout.DeliveryInfoPage, ViewModels.DeliveryInfoPageViewModel>();
            containerRegistry.RegisterForNavigation<Views.Checkout.PaymentPage, ViewModels.PaymentPageViewModel>();
            containerRegistry.RegisterForNavigation<Views.Checkout.ConfirmOrderPage, ViewModels.ConfirmOrderPageViewModel>();
            containerRegistry.RegisterForNavigation<Views.Checkout.WelcomePage, ViewModels.WelcomePageViewModel>();
            containerRegistry.RegisterForNavigation<Views.Account.OrderHistoryPage, ViewModels.OrderHistoryPageViewModel>();
            containerRegistry.RegisterForNavigation<Views.Account.OrderDetailsPage, ViewModels.OrderDetailsPageViewModel>();
            containerRegistry.RegisterForNavigation<Views.Account.ManageSkipsPage, ViewModels.ManageSkipsPageViewModel>();
            containerRegistry.RegisterForNavigation<Views.Account.CustomerInfoPage, ViewModels.CustomerInfoPageViewModel>();
            containerRegistry.RegisterForNavigation<Views.Account.NotifSettingsPage, ViewModels.NotificationSettingsPageViewModel>();
            containerRegistry.RegisterForNavigation<Views.Account.ThemeSettingsPage, ViewModels.ThemeSettingsPageViewModel>();
            containerRegistry.RegisterForNavigation<Views.Account.RAFPage, ViewModels.RAFPageViewModel>();
            containerRegistry.RegisterForNavigation<Views.About.ContactUsPage, ViewModels.ContactUsPageViewModel>();
            // The modal variant reuses ContactUsPageViewModel, the same view model type as
            // ContactUsPage.
            containerRegistry.RegisterForNavigation<Views.About.ContactUsModal, ViewModels.ContactUsPageViewModel>();
            containerRegistry.RegisterForNavigation<Views.PRINORAWebView.WebViewPage, ViewModels.WebViewModel>();
            containerRegistry.RegisterForNavigation<Views.Survey.SurveyPg, ViewModels.SurveyVM>();
            containerRegistry.RegisterForNavigation<Views.SalesRep.SalesSignupPage, ViewModels.SalesSignupPageViewModel>();
            containerRegistry.RegisterForNavigation<Views.SalesRep.SalesSignupEditPage, ViewModels.SalesSignupEditPageViewModel>();
            // These views are not navigation targets, so their view models are bound directly
            // through ViewModelLocationProvider. This lets Prism's view-model autowiring resolve
            // them when the popup or views are created.
            Prism.Mvvm.ViewModelLocationProvider.Register<Views.ItemListing.ItemsPopupPage, ViewModels.ItemsPopupViewModel>();
            Prism.Mvvm.ViewModelLocationProvider.Register<Views.ItemListing.CategoriesView, ViewModels.CategoriesViewModel>();
            Prism.Mvvm.ViewModelLocationProvider.Register<Views.ItemListing.FilterView, ViewModels.FilterViewModel>();
        }

        protected override void OnStart()
        {
            base.OnStart();
            // Runs after the base start handling, so App Center begins only once the app has
            // started.
            SetupCrashAnalytics();
        }

        protected override void OnResume()
        {
            base.OnResume();
        }

        protected override void OnSleep()
        {
            base.OnSleep();
        }

        protected void SetupCrashAnalytics()
        {
            // App Center parses this "android=…;ios=…" string and picks the secret for the running
            // platform. Both the Analytics and Crashes modules are enabled in this single call.
            Microsoft.AppCenter.AppCenter.Start($"android={Settings.AppcenterAndroid};" +
                $"ios={Settings.AppcenterIos}",
                   typeof(Microsoft.AppCenter.Analytics.Analytics),
                   typeof(Microsoft.AppCenter.Crashes.Crashes));
        }

        /// <summary>
        /// Async void, so failures in the awaited navigation are not reported back to the platform
        /// caller.
        /// </summary>
        protected override async void OnAppLinkRequestReceived(Uri uri)
        {

            // The null-conditional chain turns a missing Current or MainPage, as well as a tab
            // without a NavigationPage, into a false match. Each of those cases falls to the else
            // branch.
            if (Current?.MainPage?.GetNavigationPage(PRINORATabs.CurrentTab) is Xamarin.Forms.NavigationPage)
            {
                // Only the link's string form is passed on, so a null uri reaches CheckNavigation
                // as null.
                await NavigationExtensions.CheckNavigation(uri?.ToString(), null, null, true);
            }
            else
            {
                // A null uri stores null here, replacing any request saved earlier.
                Settings.NavigationRequest = uri?.ToString();
            }

            // The base handler runs only after the link has been routed or stored.
            base.OnAppLinkRequestReceived(uri);
        }
    }
}
