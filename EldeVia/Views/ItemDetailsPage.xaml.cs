/*
 * Code-behind for an item details page that sets up the item templates for images, related
 * products and reviews, moves focus between a quantity picker and a quantity entry, and restores
 * the scroll position when the page comes back. A scroll request from ScrollToRelatedProducts only
 * takes effect if it arrives after OnDisappearing and before OnAppearing. OnDisappearing clears
 * the request and records the related products position, and OnAppearing scrolls to that position.
 * Scrolling and error logging run on the main thread through Device.BeginInvokeOnMainThread.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using EldeVia.Components.PelteDex;
using EldeVia.Components.PRINORAPicker;
using EldeVia.Extensions;
using EldeVia.Services.Analytics;
using EldeVia.Services.Crashes;
using EldeVia.ViewModels;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace EldeVia.Views
{
    public partial class ItemDetailsPage : ContentPage
    {
        /// <summary>
        /// Vertical position of relatedProd, recorded in OnDisappearing and read by OnAppearing.
        /// </summary>
        double y;

        /// <summary>
        /// Set only by ScrollToRelatedProducts and cleared on every disappearance, so a request
        /// made while the page is visible is lost at the next OnDisappearing.
        /// </summary>
        public bool _scroll;

        public ItemDetailsPage()
        {
            InitializeComponent();
            images.ItemTemplate = new DataTemplate(LoadImageTemplate);
            BindableLayout.SetItemTemplate(relatedProd, new DataTemplate(LoadRelatedItemTemplate));
            // Reviews are drawn into the footer layout, and footer.Y is where
            // Handle_ScrollDownToReview scrolls to.
            BindableLayout.SetItemTemplate(footer, new DataTemplate(new ReviewItemTemplate().LoadDataTemplate));

			qty.Unfocused += Qty_Unfocused;
			qty.Focused += Qty_Focused;
			qtyEntry.TextChanged += QtyEntry_TextChanged;

            // Horizontal is the default, and the iOS check below may switch it to vertical.
            RatingLayout.Orientation = StackOrientation.Horizontal;

			// this hack will avoid the 'quite' half and half weirdness on smaller ios devices. b.c apple said so.
            try
            {
                if (Device.RuntimePlatform.Equals("iOS"))
                {
                      Device.BeginInvokeOnMainThread(() => {
                            // DeviceDisplay reports width in pixels, so this compares the physical
                            // screen width and not layout units. Any exception is swallowed and
                            // the layout stays horizontal.
                            if (DeviceDisplay.MainDisplayInfo.Width < 745)
                            {
                                RatingLayout.Orientation = StackOrientation.Vertical;
                            }
                        });
                }
            }
            catch { }
        }

        void QtyEntry_TextChanged(object sender, TextChangedEventArgs e)
        {
            // Acts only when the text is exactly one non-blank character. A lone "0" is cleared so
            // the quantity cannot start with zero, while "10" has two characters and is kept.
            if (!string.IsNullOrWhiteSpace(e.NewTextValue) && e.NewTextValue.Count() is var characterCount && characterCount <= 1)
            {
                if (e.NewTextValue[0].Equals('0'))
                {
                    qtyEntry.Text = string.Empty;
                }
            }
        }

        void Frq_Tapped(object sender, EventArgs e)
        {
            try
            {
                // qty is checked first, so when both controls are visible only qty is unfocused.
                if (qty.IsVisible)
                {
                    qty.Unfocus();
                }
                else if (qtyEntry.IsVisible)
                {
                    qtyEntry.Unfocus();
                }
            }
            catch (Exception ex)
            {
                CrashesService crashesService = new CrashesService();

                crashesService.LogError(ex, EldeVia.Settings.Username ?? string.Empty,
                                        nameof(ItemDetailsPage),
                                        nameof(Frq_Tapped));
            }
        }

        void Connectivity_ConnectivityChanged(object sender, ConnectivityChangedEventArgs e)
        {
            ((BaseConnectedVM)BindingContext).HasInternetConnection = e.NetworkAccess == NetworkAccess.Internet;
        }

        protected override void OnDisappearing()
        {
            // Queued to the main thread, so the reset to the top runs after the rest of this
            // method.
            Device.BeginInvokeOnMainThread(async () =>
             {
                 try
                 {
                     await scroll.ScrollToAsync(0, 0, false);
                 }
                 catch (Exception ex)
                 {
                     CrashesService crashesService = new CrashesService();
                     crashesService.LogError(ex, EldeVia.Settings.Username ?? string.Empty,
                                             nameof(ItemDetailsPage),
                                             "ScrollTopItemDetailsPage");
                 }
             });

            qty.Cancel();
            qtyEntry.Cancel();
            _scroll = false;
            // Recorded while the layout is still in place, for use by OnAppearing.
            y = relatedProd.Y;

            base.OnDisappearing();
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();

            if (_scroll)
            {
                Device.BeginInvokeOnMainThread(async () =>
                 {
                     try
                     {
                         // The 10-unit offset leaves a margin above the section. For example,
                         // relatedProd.Y of 800 scrolls to 790.
                         await scroll.ScrollToAsync(0, (y - 10), false);
                     }
                     catch (Exception ex)
                     {
                         CrashesService crashesService = new CrashesService();
                         crashesService.LogError(ex, EldeVia.Settings.Username ?? string.Empty,
                                                 nameof(ItemDetailsPage),
                                                 "ScrollTopItemDetailsPage");
                     }
                 });
            }
        }

        public void ScrollToRelatedProducts()
        {
            _scroll = true;
        }

		void Qty_Focused(object sender, FocusEventArgs e)
		{
			// Clearing Canceled here lets the next unfocus move focus on to qtyEntry unless the
			// picker is canceled first.
			qty.Canceled = false;
		}

		async void Qty_Unfocused(object sender, FocusEventArgs e)
		{
			try
			{
                // Focus moves on only when the entry is shown and the picker was not canceled.
                if(qtyEntry.IsVisible && !qty.Canceled)
				{
					// don't touch this delay... this delay is necessary on the droid to show the keyboard.
					await Task.Delay(500);
                    qtyEntry.Focus();
				}
			}
			catch (Exception ex)
			{
				CrashesService crashesService = new CrashesService();

				crashesService.LogError(ex, EldeVia.Settings.Username ?? string.Empty,
										nameof(ItemDetailsPage),
										nameof(Qty_Unfocused));
			}
		}

		void Handle_Navigating(object sender, WebNavigatingEventArgs e)
        {
            // The web view never navigates itself; the URL goes to the ExecuteNavigation extension
            // instead.
            e.Cancel = true;
            (sender as View).ExecuteNavigation(e.Url);
        }

        void Handle_ScrollDownToReview(object sender, EventArgs args)
        {
            // Blank review text does nothing. Any text other than "No reviews" (case-insensitive)
            // scrolls to the reviews, and "No reviews" starts adding a review.
            if (!string.IsNullOrWhiteSpace(reviews.Text))
            {
                if (!reviews.Text.Equals("No reviews", StringComparison.InvariantCultureIgnoreCase))
                {
                    Device.BeginInvokeOnMainThread(async () =>
                         {
                             try
                             {
                                 // Animated, unlike the other scrolls in this page.
                                 await scroll.ScrollToAsync(0, footer.Y, true);
                             }
                             catch (Exception ex)
                             {
                                 CrashesService crashesService = new CrashesService();
                                 crashesService.LogError(ex, EldeVia.Settings.Username ?? string.Empty,
                                                         nameof(ItemDetailsPage),
                                                         nameof(Handle_ScrollDownToReview));
                             }
                         });
                }
                else
                {
                    // No reviews yet.
                    var itemDetailsPageViewModel = BindingContext as ItemDetailsPageViewModel;

                    if (itemDetailsPageViewModel != null)
                    {
                        // navigate to the add reviews page.
                        if (itemDetailsPageViewModel.AddReviewCommand.CanExecute(null))
                        {
                            // Runs only if the command allows it, and only when the binding
                            // context is an ItemDetailsPageViewModel.
                            itemDetailsPageViewModel.AddReviewCommand.Execute(null);
                        }
                    }
                }
            }
        }

        void ScrollToTop()
        {
            try
            {
                Device.BeginInvokeOnMainThread(async () =>
                 {
                     // Jumps to the top on the main thread without animation.
                     await scroll.ScrollToAsync(0, 0, false);
                 });
            }
            catch (Exception ex)
            {
				CrashesService crashesService = new CrashesService();
				crashesService.LogError(ex, EldeVia.Settings.Username ?? string.Empty,
					                    nameof(ItemDetailsPage),
					                    "ScrollTopItemDetailsPage");
            }
        }

		void qtyEntry_Focused(object sender, FocusEventArgs e)
		{
			if (sender is ExtendedEntry extendedEntry)
			{
				// Empties both the entry and the view model's TypedQty when the entry gains focus,
				// so the user types a new quantity from scratch.
				extendedEntry.Text = string.Empty;
                if(BindingContext is ItemDetailsPageViewModel itemDetailsPageViewModel)
                {
                    itemDetailsPageViewModel.TypedQty = string.Empty;
                }
			}
		}
	}
}
