/*
 * Loads the login options page from its XAML at runtime and binds each named control to a field,
 * so the rest of the class can reach the new-email and password-confirmation inputs, their labels,
 * the success message area and the two action buttons.
 */
using Prism.Mvvm;
using Prism.Navigation;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace EldeVia.Views.Account
{
    public partial class LoginOptionsPage : ContentPage
    {
        /// <summary>
        /// The page's initialization goes straight to runtime XAML loading, with no precompiled
        /// alternative.
        /// </summary>
        private void InitializeComponent() => __InitComponentRuntime();

        [global::System.CodeDom.Compiler.GeneratedCodeAttribute ("Xamarin.Forms.Build.Tasks.XamlG", "2.0.0.0")]
        private void __InitComponentRuntime ()
        {
            // This must run before the lookups below, because names can only be found once the
            // XAML tree has been built on this page.
            global::Xamarin.Forms.Xaml.Extensions.LoadFromXaml (this, typeof(global::EldeVia.Views.Account.LoginOptionsPage));
            NewEmailLbl = global::Xamarin.Forms.NameScopeExtensions.FindByName<global::Xamarin.Forms.Label> (this, "NewEmailLbl");
            // The requested type must match the control type declared for this name in the XAML.
            NewEmailEntry = global::Xamarin.Forms.NameScopeExtensions.FindByName<global::EldeVia.Components.PelteDex.CustomEntry> (this, "NewEmailEntry");
            ConfPassLbl = global::Xamarin.Forms.NameScopeExtensions.FindByName<global::Xamarin.Forms.Label> (this, "ConfPassLbl");
            ConfPassEntry = global::Xamarin.Forms.NameScopeExtensions.FindByName<global::EldeVia.Components.PelteDex.CustomEntry> (this, "ConfPassEntry");
            chgEmailSuccessMsgLayout = global::Xamarin.Forms.NameScopeExtensions.FindByName<global::Xamarin.Forms.StackLayout> (this, "chgEmailSuccessMsgLayout");
            chgEmailSuccessMsg = global::Xamarin.Forms.NameScopeExtensions.FindByName<global::Xamarin.Forms.Label> (this, "chgEmailSuccessMsg");
            chgEmailBtn = global::Xamarin.Forms.NameScopeExtensions.FindByName<global::Xamarin.Forms.Button> (this, "chgEmailBtn");
            setPss = global::Xamarin.Forms.NameScopeExtensions.FindByName<global::Xamarin.Forms.Button> (this, "setPss");
        }
    }
}
