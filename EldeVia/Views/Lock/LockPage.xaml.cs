/*
 * Shows a title, message and optional confirm and cancel buttons, passing the view type to the
 * page's view model, and fades the page in at once on appearing and out over one second on
 * leaving.
 */
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace EldeVia.Views.Lock
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class LockPage : ContentPage
    {
        public LockPage(string viewType, string title, string msg, bool showBtn = true, bool showCancel = true)
        {
            // Must run first, because it creates the named labels and buttons that the following
            // lines set.
            InitializeComponent();

            (this.BindingContext as ViewModels.LockPageViewModel).ViewType = viewType;
            titleLbl.Text = title;
            msgLbl.Text = msg;
            btn.IsVisible = showBtn;
            cancelBtn.IsVisible = showCancel;

        }

        protected override void OnAppearing()
        {
            this.FadeTo(1, 0);
            base.OnAppearing();
        }

        protected override void OnDisappearing()
        {
            this.FadeTo(0, 1000, Easing.SinOut);
        }
    }
}
