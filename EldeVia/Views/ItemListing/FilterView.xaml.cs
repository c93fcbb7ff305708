/*
 * Shows a popup of filters. The handler passed in is attached to the view model's callback when
 * the page appears and detached when it disappears, so a hidden popup stops notifying the caller.
 */
using Prism.Mvvm;
using Rg.Plugins.Popup.Pages;
using System;
using System.Collections.Generic;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace EldeVia.Views.ItemListing
{
    public partial class FilterView : PopupPage
    {
        /// <summary>
        /// Kept so that the same handler added on appearing can be removed on disappearing.
        /// </summary>
        private readonly EventHandler<object> CallbackEvent;

        public FilterView(IList<Models.Filter> fa, EventHandler<object> callbackEvent)
        {
            InitializeComponent();

            // A null list becomes an empty one, so the view model always receives a list.
            if (fa == null)
            {
                fa = new List<Models.Filter>();
            }

            ((ViewModels.FilterViewModel)BindingContext).FA = fa;
            CallbackEvent = callbackEvent;
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();

            ((ViewModels.FilterViewModel)BindingContext).CallbackEvent += CallbackEvent;
        }

        protected override void OnDisappearing()
        {
            base.OnDisappearing();

            ((ViewModels.FilterViewModel)BindingContext).CallbackEvent -= CallbackEvent;
        }
    }
}
