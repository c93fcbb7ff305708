/*
 * Hosts the Xamarin.Forms app on Android as the single-top launcher activity, and also receives
 * verified https deep links. OnCreate initializes the plugins and renderers, handles the launching
 * intent, then loads App with the Android registrations and forces the light theme. The other
 * lifecycle callbacks keep the connectivity handler attached while the activity is in the
 * foreground, refresh data on resume, route back presses around popups and some modal pages, and
 * pass activity results to the Google, Facebook and card-scan flows. Push-notification extras on
 * an intent become a stored notification, which is either navigated to at once or saved in
 * Settings.NavigationRequest when no navigation page exists yet.
 */
using System;
using Android;
using Android.App;
using Android.Content;
using Android.Content.PM;
using Android.Gms.Common;
using Android.OS;
using Android.Runtime;
using Android.Views;
using Card.IO;
using FFImageLoading;
using FFImageLoading.Forms.Platform;
using Firebase;
using ImageCircle.Forms.Plugin.Droid;
using LabelHtml.Forms.Plugin.Droid;
using Plugin.FacebookClient;
using Plugin.GoogleClient;
using Prism;
using EldeVia.Droid.Services;
using Plugin.CurrentActivity;
using XamForms.Controls.Droid;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Platform.Android;
using Xamarin.Forms.Platform.Android.AppLinks;
using Refractored.XamForms.PullToRefresh.Droid;
using Rg.Plugins.Popup;
using EldeVia.Extensions;
using EldeVia.Models;
using EldeVia.Services.Api;
using EldeVia.Services.Crashes;
using Stormlion.PhotoBrowser.Droid;
using Xfx;
using App = EldeVia.App;
using EldeVia.Utils;
using EldeVia.Views.TormeLio;
using EldeVia.Views.Checkout;
using EldeVia.Views.About;
using EldeVia.Views.Lock;
using EldeVia.Exceptions;
using EldeVia.ViewModels;
using EldeVia;

namespace EldeVia.Droid
{
    /// <summary>
    /// SingleTop sends a new intent for an instance already on top to OnNewIntent instead of
    /// creating another activity. The listed configuration changes are handled in place, so
    /// rotation, size or UI-mode changes do not recreate the activity and rerun OnCreate.
    /// </summary>
    [Activity(Label = "EldeVia.", Icon = "@mipmap/ic_launcher", RoundIcon = "@mipmap/ic_launcher_round", Theme = "@style/splashscreen", HardwareAccelerated = true, MainLauncher = true, LaunchMode = LaunchMode.SingleTop, ScreenOrientation = ScreenOrientation.Portrait, ConfigurationChanges = ConfigChanges.ScreenSize | ConfigChanges.UiMode | ConfigChanges.Orientation)]
    [IntentFilter(
    new[] { Intent.ActionView },
    Categories = new[] { Intent.CategoryDefault, Intent.CategoryBrowsable },
    DataScheme = "https",
    DataHost = "www.farmshop.example",
    AutoVerify = true)]
    public class MainActivity : FormsAppCompatActivity
    {
        // Set from ApplicationContext in OnCreate, so it is null until the first OnCreate has run.
        public static Context AppContext { get; private set; }

        // Holds the most recently created activity; it is assigned before base.OnCreate so that
        // code running during startup can already reach it.
        public static Activity Instance { get; private set; }

        protected override void OnCreate(Bundle savedInstanceState)
        {
            // Android only accepts window feature requests before any content is set, so this must
            // come before base.OnCreate.
            Window.RequestFeature(WindowFeatures.ActionBar);

            Instance = this;

            // FormsAppCompatActivity reads these layout resources while it is created, so they
            // have to be set before base.OnCreate.
            TabLayoutResource = EldeVia.Droid.Resource.Layout.Tabbar;
            ToolbarResource = EldeVia.Droid.Resource.Layout.Toolbar;

            base.OnCreate(savedInstanceState);

            //Initializing User Dialogs
            Acr.UserDialogs.UserDialogs.Init(this);

            AppContext = ApplicationContext;

            //Find out whether our Android device has Play Services.
            Settings.IsPlayServicesAvailable = IsPlayServicesAvailable();

            // The Play Services check just above may already have created the notification channel
            // or called Finish before Firebase is initialized here.
            FirebaseApp.InitializeApp(this);

            //GoogleClientManager Plugin Init
            GoogleClientManager.Initialize(this);

            //FacebookClientManager Plugin Init
            FacebookClientManager.Initialize(this);

            XfxControls.Init();

            Xamarin.Essentials.Platform.Init(this, savedInstanceState);

            Stormlion.PhotoBrowser.Droid.Platform.Init(this);

            CrossCurrentActivity.Current.Init(this, savedInstanceState);

            CachedImageRenderer.Init(true);

            ImageCircleRenderer.Init();

            HtmlLabelRenderer.Initialize();

            PullToRefreshLayoutRenderer.Init();

            Calendar.Init();

            AndroidAppLinks.Init(this);

            // Runs before Forms.Init and LoadApplication, so when no App has been loaded yet there
            // is no navigation page and a notification URL ends up in Settings.NavigationRequest.
            // CheckIntent is async void and is not awaited here.
            CheckIntent(Intent);

            //Popup Init
            Popup.Init(this);

            // Forms flags must be set before Forms.Init; this flag turns on the experimental
            // RadioButton control.
            Forms.SetFlags("RadioButton_Experimental");
            Forms.Init(this, savedInstanceState);

            // Passing AndroidInitializer makes the platform services it registers available to the
            // shared App and its view models.
            LoadApplication(new App(new AndroidInitializer()));

            // A new DroidThemeService is created here rather than resolving the singleton
            // registered in the container. The shared theme resources and the native side are both
            // set to Light, whatever theme the device is using.
            var droidThemeService = new DroidThemeService();
            ThemeManager.LoadTheme(EldeVia.Services.Themes.Theme.Light);
            droidThemeService.ForceTheme(EldeVia.Services.Themes.Theme.Light);
            Settings.Model = GetDroidModel.DeviceHardware.GetModel("Unknown");

            // Uses PrismApplicationBase.Current, which exists only after LoadApplication. Pan
            // moves the page up when the soft keyboard opens instead of resizing it.
            Xamarin.Forms.PlatformConfiguration.AndroidSpecific.Application.UseWindowSoftInputModeAdjust(
                Prism.PrismApplicationBase.Current.On<Xamarin.Forms.PlatformConfiguration.Android>(), Xamarin.Forms.PlatformConfiguration.AndroidSpecific.WindowSoftInputModeAdjust.Pan);

        }

        // Detaching here stops connectivity changes from reaching the shared handler while the
        // activity is paused. OnStart and OnResume attach it again.
        protected override void OnPause()
        {
            //Remove a previously registered event handler.
            Connectivity.ConnectivityChanged -= Connectivity_ConnectivityChanged;

            base.OnPause();
        }

        // OnResume runs right after this, removes one subscription and adds one, so the handler
        // stays attached exactly once.
        protected override void OnStart()
        {
            //Connectivity Events
            Connectivity.ConnectivityChanged += Connectivity_ConnectivityChanged;

            base.OnStart();
        }

        // If a popup is open, back closes every popup. Otherwise back is swallowed on some modal
        // pages and passed to the base class on the rest.
        public override void OnBackPressed()
        {
            try
            {
                // Popup.SendBackPressed returns true when popups are on the popup stack.
                if (Popup.SendBackPressed())
                {
                    var mainPage = Prism.PrismApplicationBase.Current?.MainPage?.GetNavigationPage();
                    var pageVM = mainPage?.CurrentPage?.BindingContext as BaseViewModel;
                    if (pageVM != null)
                    {
                        Device.BeginInvokeOnMainThread(async () =>
                        {
                            // PopAllAsync closes the whole popup stack, not only the top popup. It
                            // does so through the current page's view model, so nothing is popped
                            // when that page's BindingContext is not a BaseViewModel.
                            await pageVM._popupNavigation.PopAllAsync();
                        });
                    }
                }
                else
                {
                    if (AppExtensions.CheckModalStak(PrismApplicationBase.Current))
                    {
                        // Only the first entry of the modal stack is checked, and only when it is
                        // a TormeLio navigation page.
                        if (PrismApplicationBase.Current.MainPage.Navigation.ModalStack[0] is TormeLio baseNavPage)
                        {
                            if (baseNavPage.CurrentPage is PaymentPage ||
                                baseNavPage.CurrentPage is ContactUsModal ||
                                baseNavPage.CurrentPage is LockPage)
                            {
                                // Returning without calling base makes the hardware back button do
                                // nothing on the payment, contact and lock pages.
                                return;
                            }
                        }
                    }

                    // The base class lets Forms pop the current page, or leave the activity when
                    // nothing is left to pop.
                    base.OnBackPressed();
                }
            }
            catch (Exception e)
            {
                // The exception is logged and not rethrown, so a failure makes that back press do
                // nothing instead of crashing the app.
                var csService = new CrashesService();
                csService.LogError(e, Settings.Username ?? string.Empty, nameof(MainActivity), nameof(OnBackPressed));
            }
        }

        // Calls base first, then hands the result to the matching flow by request code. Unknown
        // codes are ignored.
        protected override void OnActivityResult(int requestCode, Result resultCode, Intent data)
        {
            base.OnActivityResult(requestCode, resultCode, data);

            try
            {
                switch (requestCode)
                {
                    //Google client request code
                    case 9637:
                        GoogleClientManager.OnAuthCompleted(requestCode, resultCode, data);
                        break;

                    //Facebook client request code
                    case 64206:
                        FacebookClientManager.OnActivityResult(requestCode, resultCode, data);
                        break;

                    //Credit card scan request code
                    case 101:
                        // When no data intent comes back, the stored card info and the payment
                        // form are left unchanged.
                        if (data != null)
                        {
                            // The scan result is stored in the shared InfoShareHelper. It is
                            // pushed into the form only if the payment page is currently showing;
                            // otherwise it waits there.
                            InfoShareHelper.Instance.CardInfo = data.GetParcelableExtra(CardIOActivity.ExtraScanResult).JavaCast<CreditCard>();
                            var mainPage = Prism.PrismApplicationBase.Current?.MainPage?.GetNavigationPage();
                            var pageVM = mainPage?.CurrentPage?.BindingContext as PaymentPageViewModel;
                            if (pageVM != null)
                            {
                                pageVM.PopulateFromCamera();
                            }
                        }
                        break;
                }
            }
            catch (Exception e)
            {
                var csService = new CrashesService();
                csService.LogError(e, Settings.Username ?? string.Empty, nameof(MainActivity), nameof(OnActivityResult));
            }
        }

        // async void, so exceptions from the awaited updates are not caught by any caller.
        protected override async void OnResume()
        {
            base.OnResume();

            //Connectivity Events
            Connectivity.ConnectivityChanged -= Connectivity_ConnectivityChanged;
            // Removing the handler before adding it keeps exactly one subscription, whether or not
            // OnStart has just attached it.
            Connectivity.ConnectivityChanged += Connectivity_ConnectivityChanged;

            //Find out whether our Android device has Play Services.
            Settings.IsPlayServicesAvailable = IsPlayServicesAvailable();

            // Logged-in users get the current page refreshed, and device info is updated for those
            // who are not sales reps. A guest sales rep who is on the signup page gets that page's
            // item listing reloaded instead. The update check at the end runs on every path.
            if (!Settings.IsGuest) //check to see if customer is logged in
            {
                Device.BeginInvokeOnMainThread(() => { EldeVia.Extensions.RefreshPageExtensions.RefreshCurrentPage(); });

                if (!Settings.IsSalesRep)
                    await UpdateDeviceInfo.UpdateCustomerDevice();
            }
            else if (Settings.IsSalesRep && PrismApplicationBase.Current?.MainPage?.GetNavigationPage() is NavigationPage page &&
                page.CurrentPage?.BindingContext is SalesSignupPageViewModel vm)
            {
                await vm.OnRefreshItemListing();
            }

            await UpdateDeviceInfo.ChkForUpdates();
        }

        // Because of SingleTop, intents that arrive while this activity is on top come here. The
        // activity's own Intent property is not replaced with the new one.
        protected override void OnNewIntent(Intent intent)
        {
            base.OnNewIntent(intent);

            // Guest intents are ignored, so their notification is not opened and the extras are
            // left as they are.
            if (!Settings.IsGuest) //check to see if customer is logged in and then open page to notification view 
                CheckIntent(intent);
        }

        // Clearing RemotePushN first means an earlier notification is never reported as the
        // current one. Nothing is stored when the URL is blank, or when the title or sent date is
        // missing.
        private async void CheckIntent(Intent intent)
        {
            Settings.RemotePushN = null;

            var crashService = new CrashesService();

            try
            {
                //WITH PUSH NOTIFICATION
                if (intent.Extras != null)
                {
                    // A blank URL returns early, before any extras are cleared.
                    var notificationUrl = intent.Extras.GetString("URL", string.Empty); //Deep Link URL
                    if (string.IsNullOrWhiteSpace(notificationUrl))
                        return;

                    // A notification record is built only when both the title and the sent date
                    // are present; otherwise the URL is ignored.
                    var Title = intent.Extras.GetString("TITLE", string.Empty); //Notification Title
                    var Date = intent.Extras.GetString("SentDate", string.Empty); //Notification Date Sent
                    if (!string.IsNullOrEmpty(Title) && !string.IsNullOrEmpty(Date))
                    {
                        Settings.RemotePushN = new RPNotification
                        {
                            Title = Title,
                            SentDate = Date,
                            UpdateType = "Read",
                            Url = notificationUrl
                        };

                        // Once a navigation page exists, the More tab is refreshed and the URL is
                        // navigated to at once. Otherwise the URL is saved in
                        // Settings.NavigationRequest.
                        var mainPage = App.Current?.MainPage?.GetNavigationPage();
                        if (mainPage != null)
                        {
                            EldeVia.Extensions.RefreshPageExtensions.RefreshRootPage(PRINORATabs.MoreTab);
                            await notificationUrl.CheckNavigation();
                        }
                        else
                        {
                            Settings.NavigationRequest = notificationUrl;
                        }
                    }

                    intent.Extras.Clear();

                    if (Intent.Extras != null)
                        Intent.Extras.Clear();
                }
            }
            catch (NoConnectivityException clex)
            {
                //Log
                crashService.LogError(clex, Settings.Username ?? string.Empty, nameof(MainActivity), nameof(CheckIntent));
            }
            catch (EmptyResultException erex)
            {
                //Log
                crashService.LogError(erex, Settings.Username ?? string.Empty, nameof(MainActivity), nameof(CheckIntent));
            }
            catch (Exception ex)
            {
                //Log
                crashService.LogError(ex, Settings.Username ?? string.Empty, nameof(MainActivity), nameof(CheckIntent));
            }
        }

        // Forwarding to Xamarin.Essentials first lets its pending permission requests complete
        // before the base class handles the result.
        public override void OnRequestPermissionsResult(int requestCode, string[] permissions, [GeneratedEnum] Permission[] grantResults)
        {
            Xamarin.Essentials.Platform.OnRequestPermissionsResult(requestCode, permissions, grantResults);
            base.OnRequestPermissionsResult(requestCode, permissions, grantResults);
        }

        // Returns false without checking anything when there is no internet access, even if Play
        // Services is installed. On success it also creates the notification channel, so every
        // successful call, including the one in each OnResume, runs InitChannel.
        public bool IsPlayServicesAvailable()
        {
            if (Connectivity.NetworkAccess != NetworkAccess.Internet)
                return false;

            int resultCode = GoogleApiAvailability.Instance.IsGooglePlayServicesAvailable(this);
            if (resultCode != ConnectionResult.Success)
            {
                // A problem the user can fix only returns false. Any other failure also finishes
                // the activity.
                if (GoogleApiAvailability.Instance.IsUserResolvableError(resultCode))
                    GoogleApiAvailability.Instance.GetErrorString(resultCode);
                else
                    Finish();
                return false;
            }

            //Start and Initialize Notification Channel
            InitChannel();

            return true;
        }

        public void InitChannel()
        {
            //For Notifications
            var notificationManager = (NotificationManager)GetSystemService(NotificationService);
            // Notification channels exist only from API 26 on, so older devices skip this step.
            if (Android.OS.Build.VERSION.SdkInt >= BuildVersionCodes.O) //FYI: Android version O (Oreo) corresponds to api level 26
            {
                var channelNav = new NotificationChannel(Settings.NOTIFICATION_CANNEL_ID, Settings.NOTIFICATION_CANNEL_Title, NotificationImportance.Max)
                {
                    Description = "In order to recieve push notifications these settings must be enabled!"
                };
                // Creating a channel with an ID that already exists updates that channel rather
                // than adding a second one, so repeated calls leave a single channel.
                notificationManager.CreateNotificationChannel(channelNav); //Creating a notification channel
            }
        }

        // On every trim level, the FFImageLoading memory cache is dropped and a blocking full
        // garbage collection is forced before the base class runs.
        public override void OnTrimMemory([GeneratedEnum] Android.Content.TrimMemory level)
        {
            ImageService.Instance.InvalidateMemoryCache();
            System.GC.Collect(System.GC.MaxGeneration, System.GCCollectionMode.Forced);
            base.OnTrimMemory(level);
        }

        // Same cleanup as OnTrimMemory: drop the image memory cache and force a full collection.
        public override void OnLowMemory()
        {
            ImageService.Instance.InvalidateMemoryCache();
            System.GC.Collect(System.GC.MaxGeneration, System.GCCollectionMode.Forced);
            base.OnLowMemory();
        }

        // Connectivity events are forwarded to the shared PageExtensions handler. Whether it is
        // attached depends on OnStart, OnResume and OnPause.
        void Connectivity_ConnectivityChanged(object sender, ConnectivityChangedEventArgs e)
        {
            EldeVia.Extensions.PageExtensions.Connectivity_ConnectivityChanged(sender, e);
        }
    }
}
