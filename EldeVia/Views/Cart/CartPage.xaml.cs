/*
 * Code-behind for a cart page with three item lists and an expandable coupon section. It builds
 * the list item templates and focuses the coupon entry when that section opens, then resets the
 * entry when focus leaves it. Quantity pickers and entries in the lists are coordinated through
 * the recursive CancelAllPickers walk: focusing one cancels the others, and leaving a picker moves
 * focus to the entry beside it. The "TappedAway" message cancels all pickers and is subscribed
 * only while the page is showing, while "Scroll" returns the scroll view to the top. The element
 * field is shared state: it is set when the coupon content is added and read by the tap, error and
 * focus handlers.
 */
using EldeVia.Components.PelteDex;
using EldeVia.Components.PRINORAPicker;
using EldeVia.Extensions;
using EldeVia.Services.Crashes;
using System;
using System.Threading.Tasks;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace EldeVia.Views.Cart
{
    public partial class CartPage : ContentPage
    {
        /// <summary>
        /// Entry named "entry" inside the coupon section's added content; it stays null until
        /// Exp_ChildAdded finds it, and the tap and error handlers check for null before using it.
        /// </summary>
        private Entry element;

        /// <summary>
        /// Guards the "Scroll" subscription in OnAppearing so it is made once for the page's
        /// lifetime rather than on each appearance.
        /// </summary>
        private bool subscribed = false;
        /// <summary>
        /// Set to the coupon button's Y position each time the coupon entry loses focus.
        /// </summary>
        private double _y = 0;

        public CartPage()
        {
            InitializeComponent();
            // Each list item template is given this page as its root; the three lists use
            // different template classes.
            BindableLayout.SetItemTemplate(nextDeliveryList, new DataTemplate(() => new NextDeliveryItemTemplate { root = this }.LoadDataTemplate()));
            BindableLayout.SetItemTemplate(standingOrderList, new DataTemplate(() => new StandingOrderItemTemplate { root = this }.LoadDataTemplate()));
            BindableLayout.SetItemTemplate(PreOrderList, new DataTemplate(() => new CartItemTemplate { root = this }.LoadDataTemplate()));
            // The coupon section's secondary content comes from CreateCouponTemplate;
            // Exp_ChildAdded later looks inside it for controls named "entry" and "btn".
            exp.SecondaryViewTemplate = CreateCouponTemplate();

                exp.ChildAdded += Exp_ChildAdded;
                exp.Tapped += Exp_Tapped;

                // Whenever err becomes visible, focus returns to the coupon entry, if one has been
                // found.
                err.PropertyChanged += (s2, e2) =>
                {
                    if (e2.PropertyName.Equals("IsVisible"))
                    {
                        if (err.IsVisible)
                        {
                            if (element != null)
                            {
                                element.Focus();
                            }
                        }
                    }
                };

        }


        /// <summary>
        /// Cancels the web view's own navigation and hands the URL to ExecuteNavigation instead, so
        /// the link does not load inside the view.
        /// </summary>
        private void Handle_Navigating(object sender, WebNavigatingEventArgs e)
        {
            e.Cancel = true;
            (sender as View).ExecuteNavigation(e.Url);
        }

        /// <summary>
        /// Reads IsExpanded as it is at tap time. If expanded, the entry is unfocused after a 100
        /// ms delay; otherwise the page scrolls to the totals section and focuses the entry, but
        /// only when touch-to-expand is enabled.
        /// </summary>
        private void Exp_Tapped()
        {
            if (exp.IsExpanded)
            {
                if (element != null)
                {
                    Device.BeginInvokeOnMainThread(async () =>
                    {
                        await Task.Delay(100);
                        element.Unfocus();
                    });
                }
            }
            else
            {
                if (element != null && exp.IsTouchToExpandEnabled)
                {
                    Device.BeginInvokeOnMainThread(async() =>
                    {
                        try
                        {
                            await scroll.ScrollToAsync(0, totalSection.Y, false);

                            // The Android version is read with int.TryParse, so a plain "10" gives
                            // 10 and adds the 100 ms wait before focusing, while "8.1" fails to
                            // parse and skips the wait.
                            if (Device.RuntimePlatform.Equals("Android"))
                            {
                                if (int.TryParse(Plugin.DeviceInfo.CrossDeviceInfo.Current.Version, out int osVersion)
                                    && osVersion >= 9)
                                {
                                    await Task.Delay(100);
                                }
                            }

                            element.Focus();
                        }
                        catch (Exception ex)
                        {
                            CrashesService crashes = new CrashesService();
                            crashes.LogError(ex, Settings.Username ?? string.Empty, nameof(CartPage), "ScrollTopCartPage");
                            if (Settings.VerboseEnabled)
                            {
                            }
                        }
                    });
                }

                // Sent on every tap that finds the section not expanded; this page's own
                // "TappedAway" handler then cancels all list pickers, but only while the page is
                // showing.
                MessagingCenter.Send(this as object, "TappedAway");
            }
        }

        /// <summary>
        /// Runs when content is added to exp. It looks up "entry" and "btn" in that content and
        /// wires handlers only when both are found, then scrolls to the totals section and focuses
        /// the entry; each newly found entry gets its own handlers.
        /// </summary>
        private void Exp_ChildAdded(object sender, Xamarin.Forms.ElementEventArgs e)
        {
            if (e != null)
            {
                element = e.Element.FindByName("entry") as Entry;
                if (element != null)
                {
                    var elementBtn = e.Element.FindByName("btn") as Button;
                    if (elementBtn != null)
                    {
                        // Pressing return with blank text collapses the section and resets the
                        // button colour to black; with text it runs the button's command with a
                        // null parameter.
                        element.Completed += (sender1, e1) =>
                            {
                                if (string.IsNullOrWhiteSpace(element.Text))
                                {
                                    exp.IsExpanded = false;
                                    elementBtn.BackgroundColor = Color.Black;
                                }
                                else
                                {
                                    elementBtn.Command.Execute(null);
                                }
                            };

                        // Losing focus always collapses the section, clears the typed text and
                        // resets the button colour, posted to the main thread.
                        element.Unfocused += (sender1, e1) =>
                            {
                                Device.BeginInvokeOnMainThread(() =>
                                {
                                    exp.IsExpanded = false;
                                    element.Text = string.Empty;
                                    elementBtn.BackgroundColor = Color.Black;
                                    _y = elementBtn.Y;
                                });
                            };

                        Xamarin.Forms.Device.BeginInvokeOnMainThread(async () =>
                        {
                            try
                            {
                                await scroll.ScrollToAsync(0, totalSection.Y, false);

                                // Same Android 9-or-later parse and 100 ms wait as in Exp_Tapped.
                                if (Device.RuntimePlatform.Equals("Android"))
                                {
                                    if (int.TryParse(Plugin.DeviceInfo.CrossDeviceInfo.Current.Version, out int osVersion)
                                        && osVersion >= 9)
                                    {
                                        await Task.Delay(100);
                                    }
                                }

                                element.Focus();
                            }
                            catch (Exception ex)
                            {
                                CrashesService crashes = new CrashesService();
                                crashes.LogError(ex, Settings.Username ?? string.Empty, nameof(CartPage), "ScrollTopCartPage");
                                if (Settings.VerboseEnabled)
                                {
                                }
                            }
                        });
                    }
                }
            }
        }

        /// <summary>
        /// A plain click cancels every picker and entry in all three lists, with no exception.
        /// </summary>
        void Qty_Clicked(object sender, EventArgs e)
        {
            CancelAllPickers(nextDeliveryList);
            CancelAllPickers(standingOrderList);
            CancelAllPickers(PreOrderList);
        }

        /// <summary>
        /// A picker gaining focus clears its Canceled flag and cancels every other control. An
        /// entry gaining focus finds its picker as the first child of the same StackLayout.
        /// </summary>
        void Qty_Focused(object sender, FocusEventArgs e)
        {
            try
            {
                var picker = sender as PRINORAPicker;
                if (picker != null)
                {
                    picker.Canceled = false;
                    CancelAllPickers(nextDeliveryList, sender);
                    CancelAllPickers(standingOrderList, sender);
                    CancelAllPickers(PreOrderList, sender);
                }
                else
                {
                    var entry = sender as Entry;
                    if (entry != null)
                    {
                        var stack = entry.Parent as StackLayout;
                        if (stack != null)
                        {
                            var p = stack.Children[0] as Picker;

                            // Only when the entry already holds text are the other controls
                            // cancelled, sparing both this entry and its picker; the entry is then
                            // cleared either way, so refocusing it starts empty.
                            if (entry != null && !string.IsNullOrWhiteSpace(entry.Text))
                            {
                                CancelAllPickers(nextDeliveryList, sender, p);
                                CancelAllPickers(standingOrderList, sender, p);
                                CancelAllPickers(PreOrderList, sender, p);
                            }

                            entry.Text = string.Empty;
                        }
                    }
                }

                
            }
            catch (Exception ex)
            {
                CrashesService crashes = new CrashesService();
                crashes.LogError(ex, Settings.Username ?? string.Empty, nameof(CartPage), nameof(Qty_Unfocused));
            }
        }

        /// <summary>
        /// When a picker loses focus, the Entry at index 1 of the same StackLayout is treated as
        /// its quantity entry.
        /// </summary>
        async void Qty_Unfocused(object sender, FocusEventArgs e)
        {
            try
            {
                var prinoraPicker = sender as PRINORAPicker;
                if (prinoraPicker != null)
                {
                    var s = prinoraPicker.Parent as StackLayout;
                    if (s != null)
                    {
                        var qtyEntry = s.Children[1] as Entry;
                        if (qtyEntry != null)
                        {
                            if (Xamarin.Forms.Device.RuntimePlatform == "Android")
                            {
                                // On Android the entry's Qty_Focused handler is removed here, so
                                // the focus given below neither clears its text nor cancels other
                                // controls.
                                qtyEntry.Focused -= Qty_Focused;
                            }

                            // Canceled was reset to false in Qty_Focused; if it is still false and
                            // the entry is visible, focus moves to the entry after 500 ms.
                            if (qtyEntry.IsVisible && !prinoraPicker.Canceled)
                            {
                                await Task.Delay(500);
                                qtyEntry.Focus();
                            }
                        }
                    }
                }
            }
            catch(Exception ex)
            {
                CrashesService crashes = new CrashesService();
                crashes.LogError(ex, Settings.Username ?? string.Empty, nameof(CartPage), nameof(Qty_Unfocused));
            }
        }


        protected override void OnAppearing()
        {
            base.OnAppearing();
            if (!subscribed)
            {
                subscribed = true;

                MessagingCenter.Subscribe<object>(this, "Scroll", (service) =>
                {

                    // Reacts only when the sender is a CartPage; any other sender is ignored.
                    if (service is CartPage)
                    {
                        Device.BeginInvokeOnMainThread(async () =>
                        {
                            try
                            {
                                await scroll.ScrollToAsync(0, 0, false);
                            }
                            catch (Exception ex)
                            {
                                CrashesService crashes = new CrashesService();
                                crashes.LogError(ex, Settings.Username ?? string.Empty, nameof(CartPage), "ScrollTopCartPage");
                            }
                        });
                    }
                });
            }

            // Subscribed on each appearance and removed in OnDisappearing, so taps elsewhere
            // cancel the lists' pickers only while this page is showing.
            MessagingCenter.Subscribe<object>(this, "TappedAway", (sender) =>
            {
                Device.BeginInvokeOnMainThread(() =>
                {
                    CancelAllPickers(nextDeliveryList);
                    CancelAllPickers(standingOrderList);
                    CancelAllPickers(PreOrderList);
                });
            });
        }

        protected override void OnDisappearing()
        {
            base.OnDisappearing();

            // On leaving, every picker and entry in the three lists is cancelled on the main
            // thread, with no exception passed.
            Device.BeginInvokeOnMainThread(()=>
            {
                CancelAllPickers(nextDeliveryList);
                CancelAllPickers(standingOrderList);
                CancelAllPickers(PreOrderList);
            });

            MessagingCenter.Unsubscribe<object>(this, "TappedAway");
        }


        /// <summary>
        /// Walks the element tree depth-first: pickers and ExtendedEntry controls are cancelled,
        /// and any other Layout has its children visited. With no except, everything found is
        /// cancelled.
        /// </summary>
        void CancelAllPickers(Element parent, object except = null, object except2 = null)
        {
            if (parent is PRINORAPicker)
            {
                var sbp = parent as PRINORAPicker;

                if (except != null)
                {
                    if (sbp != except && sbp != except2)
                    {
                        // On Android a picker whose selected item reads "more", in any letter
                        // case, is left as it is; other platforms cancel it.
                        if (Xamarin.Forms.Device.RuntimePlatform == "Android")
                        {
                            if (sbp.SelectedItem.ToString().ToLower() != "more")
                            {
                                sbp.Cancel();
                            }
                        }
                        else
                        {
                            sbp.Cancel();
                        }
                    }
                }
                else
                {
                    sbp.Cancel();
                }
            }
            else if (parent is ExtendedEntry)
            {
                var ee = parent as ExtendedEntry;
                if (except != null)
                {
                    // An entry other than except is cancelled only when visible, and on Android
                    // only when it is also empty, so typed quantities are kept.
                    if (ee != except && ee.IsVisible)
                    {
                        if (Xamarin.Forms.Device.RuntimePlatform == "Android")
                        {
                            if (string.IsNullOrEmpty(ee.Text))
                            {
                                ee.Cancel();
                            }
                        }
                        else
                        {
                            ee.Cancel();
                        }
                    }
                }
                else
                {
                    ee.Cancel();
                }
            }
            else if (parent is Layout)
            {
                // The recursion passes except along, so that exclusion holds at every depth.
                foreach (View e in (parent as Layout<View>).Children)
                {
                    CancelAllPickers(e, except);
                }
            }
        }
    }
}
