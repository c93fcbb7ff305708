/*
 * Code-behind for a Xamarin.Forms page whose layout comes from XAML.
 */
using Xamarin.Forms;

namespace EldeVia.Views.Reviews
{
	public partial class AddReviewPage : ContentPage
	{
		public AddReviewPage()
		{
			// Builds the controls declared in the page's XAML markup.
			InitializeComponent();
		}
	}
}
