/*
 * Shows categories in a popup and passes the view model's callback on to the caller's handler,
 * which is attached on each appearance and detached on disappearing only when Unsubscirbe is set.
 */
using System;
using System.Collections.Generic;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Rg.Plugins.Popup.Pages;
using Rg.Plugins.Popup.Animations;
using Rg.Plugins.Popup.Enums;
using EldeVia.ViewModels;
using EldeVia.Models;

namespace EldeVia.Views.ItemListing
{
	[XamlCompilation(XamlCompilationOptions.Compile)]
	public partial class CategoriesView : PopupPage
	{
		private readonly EventHandler<object> CallbackEvent;
		public CategoriesView (IList<PRINORACategory> ca, int id, EventHandler<object> callbackEvent)
		{
			// This must run first, because the casts below rely on the BindingContext it sets up.
			InitializeComponent ();
			((CategoriesViewModel)BindingContext).Id = id;
			// Null or empty input becomes a one-item placeholder list, so the view always has a
			// row to show.
			if(ca == null || ca.Count < 1)
			{
				ca = new List<PRINORACategory>() { new PRINORACategory() { Name = "No Categories Available" } };
			}
			((CategoriesViewModel)BindingContext).CA = ca;
			CallbackEvent = callbackEvent;
		}
		protected override void OnAppearing()
		{
			base.OnAppearing();
			((CategoriesViewModel)BindingContext).CallbackEvent += CallbackEvent;
		}
		protected override void OnDisappearing()
		{
			base.OnDisappearing();
			// While this flag is false, the handler stays attached, and the next appearance
			// attaches it again.
			if (((CategoriesViewModel)BindingContext).Unsubscirbe)
			{
				((CategoriesViewModel)BindingContext).CallbackEvent -= CallbackEvent;
			}
		}
	}
}
