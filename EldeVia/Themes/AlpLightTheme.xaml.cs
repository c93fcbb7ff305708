/*
 * Code-behind that loads the compiled XAML resources of the Alp light theme.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace EldeVia.Themes {
  [XamlCompilation (XamlCompilationOptions.Compile)]
  public partial class AlpLightTheme : ResourceDictionary {
    public AlpLightTheme()
    {
      InitializeComponent();
    }
  }
}
