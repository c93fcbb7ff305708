/*
 * Handles taps on a per-item quantity control. Each handler reads the tapped view's Item from its
 * BindingContext, walks up the element tree to the BaseItemListingViewModel, and hands quantity
 * changes, timers and navigation to it. Every handler queues its work with
 * Device.BeginInvokeOnMainThread, so it returns before that work runs, and exceptions inside are
 * logged through CrashesService with the current username. Quick add and change-quantity share the
 * same checks: a locked order shows an alert, and an item whose quick add is disabled offers the
 * delivery-skip screen.
 */
using EldeVia.Services.Crashes;
using EldeVia.ViewModels;
using System;
using Prism;
using Xamarin.Forms;
using Xamarin.Forms.PlatformConfiguration;
using EldeVia.Models;

namespace EldeVia.Components
{
    
    public partial class QuickAddControl : ContentView
    {
        public QuickAddControl()
        {
            InitializeComponent();
        }
		
		/// <summary>
		/// Adds one unit when the item has none yet, then toggles the edit-quantity option.
		/// </summary>
		public void OnQuickAddTapped(object sender, EventArgs args)
		{
			Device.BeginInvokeOnMainThread(async () =>
			{
				try
				{
					var model = (sender as View).BindingContext as Item;
					if (model != null)
					{
                        var vm = GetParentViewModel(sender as View);

                        // TappedAway runs before the lock check, so it happens even when the tap
                        // is then refused.
                        if (vm != null) vm.TappedAway();

                        if (vm != null && vm.CustomerOrderIsLocked)
                        {
                            await App.Current.MainPage.DisplayAlert("Warning", vm.CustomerOrderLockedMsg, "Close");
                            return;
                        }

                        if (vm != null && !model.ShowQuickAddEnabled)
                        {
                            // The two-button DisplayAlert returns true for the accept button "OK",
                            // so only choosing "Manage Delivery Skips" falls through to
                            // navigation.
                            if (await App.Current.MainPage.DisplayAlert("Warning", "Your next delivery is skipped.", "OK", "Manage Delivery Skips"))
                            {
                                return;
                            }

                            await vm.NavigateToManageDeliverySkips();
                            return;
                        }


                        // The increment and toggle are queued as a second main-thread action with
                        // their own try/catch, so the outer lambda has already finished when they
                        // run and their failures are logged here rather than by the outer handler.
                        Device.BeginInvokeOnMainThread(async () =>
                        {
                            try
                            {

                            // add item into quick
                            if (Convert.ToInt32(model.QtyInND) == 0)
                            {
                                // Only a zero quantity triggers the increment: QtyInND of 0
                                // becomes one unit, while 2 is left as is and the tap just toggles
                                // the edit option.
                                if (vm != null) await vm.IncrementItemQuantity(model);
                            }

                            model.ShowEditQtyOption = !model.ShowEditQtyOption;

                            }
                            catch (Exception innerEx)
                            {
                                var innerSbc = new CrashesService();
                                innerSbc.LogError(innerEx, Settings.Username ?? string.Empty, "QuickAddControl", "OnQuickAddTapped");
                            }

                        });


                    }
				}
				catch (Exception ex)
				{
                    var sbc = new CrashesService();
					sbc.LogError(ex, Settings.Username ?? string.Empty, "QuickAddControl", "OnQuickAddTapped");
					if (Settings.VerboseEnabled) { }
				}
			});
		}

		
		public void OnChangeQtyTapped(object sender, EventArgs args)
		{
            // Taps are ignored while Status contains either phrase; string Contains is
            // case-sensitive, so other casings do not block.
            if(!string.IsNullOrWhiteSpace(Settings.Status))
            {
                if (Settings.Status.Contains("Unservicable") || Settings.Status.Contains("Get Started"))
                {
                    return;
                }
            }

			Device.BeginInvokeOnMainThread(async () =>
			{
				try
				{
					var model = (sender as View).BindingContext as Item;
					if (model != null)
					{
						var vm = GetParentViewModel(sender as View);

                        if(vm != null) vm.TappedAway();

                        if (vm != null && vm.CustomerOrderIsLocked)
                        {
                            await App.Current.MainPage.DisplayAlert("Warning", vm.CustomerOrderLockedMsg, "Close");
                            return;
                        }

                        // A skipped delivery blocks opening the editor, with the same choice of
                        // closing or managing skips as quick add.
                        if (!model.ShowQuickAddEnabled)
                        {
                            if(await App.Current.MainPage.DisplayAlert("Warning", "Your next delivery is skipped.", "OK", "Manage Delivery Skips"))
                            {
                                return;
                            }

                            await vm.NavigateToManageDeliverySkips();
                            return;
                        }

						model.ShowEditQtyOption = !model.ShowEditQtyOption;

						// The view model starts a timer for this item each time the edit option is
						// toggled, in either direction.
						vm.StartTimerForItem(model);
					}
				}
				catch(Exception ex)
				{
                    var sbc = new CrashesService();
					sbc.LogError(ex, Settings.Username ?? string.Empty, "QuickAddControl", "");
					if (Settings.VerboseEnabled) { }
				}
			});
		}
		
		
		public void OnIncrementTapped(object sender, EventArgs args)
		{
			Device.BeginInvokeOnMainThread(async () =>
			{
				try
				{
					var model = (sender as View).BindingContext as Item;
					if (model != null)
					{
						var vm = GetParentViewModel(sender as View);

                        if (vm != null)
                        {
                            await vm.IncrementItemQuantity(model);
                        }
					}
				}
				catch (Exception ex)
				{
                    var sbc = new CrashesService();
					sbc.LogError(ex, Settings.Username ?? string.Empty, "QuickAddControl", "");
					if (Settings.VerboseEnabled) { }
				}

			});
		}


		public void OnDecrementTapped(object sender, EventArgs args)
		{
			Device.BeginInvokeOnMainThread(async () =>
			{
				try
				{
					var model = (sender as View).BindingContext as Item;
					if (model != null)
					{
						// At zero the view model is not asked to decrement, so this handler does
						// nothing for an empty item.
						if (Convert.ToInt32(model.QtyInND) == 0)
						{
							return;
						}

						var vm = GetParentViewModel(sender as View);

                        if (vm != null)
                        {
                            await vm.DecrementItemQuantity(model);
                        }
					}
				}
				catch (Exception ex)
				{
                    var sbc = new CrashesService();
					sbc.LogError(ex, Settings.Username ?? string.Empty, "QuickAddControl", "");
					if (Settings.VerboseEnabled) { }
				}
			});

		}

		
		/// <summary>
		/// Checks the element's own BindingContext first, then recurses to its Parent, so the
		/// nearest element bound to a listing view model wins; a button whose context is an Item
		/// climbs past the item cell to the page bound to the view model.
		/// </summary>
		BaseItemListingViewModel GetParentViewModel(Element v)
		{
			if(v.BindingContext is BaseItemListingViewModel)
				return v.BindingContext as BaseItemListingViewModel;

			return GetParentViewModel(v.Parent);
		}
        
    }

}
