/*
 * Code-behind that loads the compiled XAML resources of the Prinora light theme.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace EldeVia.Themes {
  [XamlCompilation (XamlCompilationOptions.Compile)]
  public partial class PrinoraLightTheme : ResourceDictionary {
    public PrinoraLightTheme()
    {
      InitializeComponent();
    }
  }
}
