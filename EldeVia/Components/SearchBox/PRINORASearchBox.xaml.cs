/*
 * Wraps a search bar from markup and clears its text each time the search button is pressed.
 */
using System;
using Prism;
using Prism.Ioc;
using EldeVia.ViewModels;
using Xamarin.Forms;

namespace EldeVia.Components.SearchBox
{
    public partial class PRINORASearchBox : ContentView
    {
        public PRINORASearchBox()
        {
            InitializeComponent();

            // Must follow InitializeComponent, which creates SearchBar from the markup.
            SearchBar.SearchButtonPressed += SearchBar_SearchButtonPressed;
        }

        private void SearchBar_SearchButtonPressed(object sender, EventArgs e)
        {
            SearchBar.Text = string.Empty;
        }
    }
}
