/*
 * Resource dictionary for the dark Alp theme, loaded from its XAML.
 */
using Xamarin.Forms;

namespace EldeVia.Themes
{
	public partial class AlpDarkTheme : ResourceDictionary
	{
		public AlpDarkTheme()
		{
			InitializeComponent();
		}
	}
}
