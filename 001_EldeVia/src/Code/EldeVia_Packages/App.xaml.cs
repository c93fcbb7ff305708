using Acr.UserDialogs;
using EldeVia.Extensions;
using EldeVia.Models;
using EldeVia.Views;
using System;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace EldeVia
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class App : Prism.DryIoc.PrismApplication
    {
        public App() : this(null) { }
        public App(Prism.IPlatformInitializer initializer) : base(initializer) { }

        protected override async void OnInitialized()
        {
            InitializeComponent();

            var resources = this.Resources.MergedDictionaries; //All Global Resources Here

            DLToolkit.Forms.Controls.FlowListView.Init();

            await NavigationService.NavigateAsync("SplashPage");

        }

        protected override void OnStart()
        {
            base.OnStart();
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
            Microsoft.AppCenter.AppCenter.Start($"android={Settings.AppcenterAndroid};" +
                $"ios={Settings.AppcenterIos}",
                   typeof(Microsoft.AppCenter.Analytics.Analytics),
                   typeof(Microsoft.AppCenter.Crashes.Crashes));
        }

        protected override async void OnAppLinkRequestReceived(Uri uri)
        {

            if (Current?.MainPage?.GetNavigationPage(PRINORATabs.CurrentTab) is Xamarin.Forms.NavigationPage)
            {
                await NavigationExtensions.CheckNavigation(uri?.ToString(), null, null, true);
            }
            else
            {
                Settings.NavigationRequest = uri?.ToString();
            }

            base.OnAppLinkRequestReceived(uri);
        }
    }
}
