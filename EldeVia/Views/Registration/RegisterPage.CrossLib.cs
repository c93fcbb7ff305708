/*
 * Routes the registration page's web view navigating events to a shared worker: each event builds
 * a new worker from a service wrapper and container-resolved navigation and analytics services,
 * then passes it this page and the event, typed to RegisterPageModel.
 */
namespace EldeVia.Views.Registration
{
    using CrossLib.IService;
    using CrossLib.Services.Common;
    using CrossLib.Utils;
    using CrossLib.ViewModels.Register;
    using LabelHtml.Forms.Plugin.Abstractions;
    using Xamarin.Forms;
    using Xamarin.Forms.Xaml;

    /// <summary>
    /// Register Page
    /// </summary>
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class RegisterPage
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="RegisterPage"/> class.
        /// </summary>
        public RegisterPage()
        {
            // Loads the compiled XAML layout, which must run before any of the page's controls
            // exist.
            InitializeComponent();
        }

        /// <summary>
        /// Handles the navigating.
        /// </summary>
        /// <param name="sender">Sender.</param>
        /// <param name="e">E.</param>
        public void Handle_Navigating(object sender, WebNavigatingEventArgs e)
        {
            var services = WrapperService.GetServiceWrapper();
            // The container returns each service as an object, which is cast to its interface
            // here.
            var navigationService = (INavigationService)Services.Container.GetService(typeof(INavigationService));
            var analyticsService = (IAnalyticsService)Services.Container.GetService(typeof(IAnalyticsService));

            var navigationWorker = new GenericNavigateWebViewCommandWorker(
                services,
                navigationService,
                analyticsService);

            navigationWorker.Handle_Navigating<RegisterPageModel>(this, sender, e);
        }
    }
}
