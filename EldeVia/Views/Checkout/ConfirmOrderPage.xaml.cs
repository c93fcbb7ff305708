/*
 * Code-behind for a checkout confirmation page that lists order items and has an expandable coupon
 * section. When the expandable view adds its secondary child, the page finds an entry and button
 * in it by name and keeps them in fields. It wires the button to the view model's coupon command,
 * then scrolls to the totals section and focuses the entry. Taps, completion and loss of focus
 * open or close the section. Collapsing while text is present runs the coupon command first. The
 * entry and button fields stay null until a child is added, so each handler checks the entry
 * before using it.
 */
using System;
using System.Threading.Tasks;
using Expandable;
using Plugin.DeviceInfo;
using EldeVia.Extensions;
using EldeVia.Models;
using EldeVia.Services.Crashes;
using EldeVia.ViewModels;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace EldeVia.Views.Checkout
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ConfirmOrderPage : ContentPage
    {
        /// <summary>
        /// Coupon text entry found by the name "entry" in the expandable's child; null until
        /// Exp_ChildAdded finds it.
        /// </summary>
        Entry element;

        /// <summary>
        /// Apply button found by the name "btn"; its Command is set to the view model's
        /// ApplyCouponCommand when found.
        /// </summary>
        Button elementBtn;

        double _y;

        public ConfirmOrderPage()
        {
            InitializeComponent();
            // Order items are built in code through CreateOrderItemView rather than a XAML
            // template.
            BindableLayout.SetItemTemplate(orderList, new DataTemplate(CreateOrderItemView));
            exp.SecondaryViewTemplate = new DataTemplate(LoadCouponTemplate);
            exp.ChildAdded += Exp_ChildAdded;
            exp.Tapped += Exp_Tapped;
            exp.PropertyChanging += Exp_PropertyChanging;
            // Whenever the error view becomes visible, focus returns to the coupon entry so the
            // user can correct the code.
            err.PropertyChanged += (s2, e2) =>
            {
                if (e2.PropertyName.Equals("IsVisible") && err.IsVisible)
                {
                    if (element != null)
                        element.Focus();
                }
            };
        }

        /// <summary>
        /// PropertyChanging fires before the value changes, so IsExpanded still holds the old value
        /// here. True means the section is about to collapse, and any typed coupon is applied
        /// first. Exceptions are swallowed so a failing command cannot break the collapse.
        /// </summary>
        void Exp_PropertyChanging(object sender, PropertyChangingEventArgs e)
        {
            try
            {
                if (e.PropertyName.Equals("IsExpanded"))
                {
                    if (sender is ExpandableView ev)
                    {
                        if (ev.IsExpanded && element != null)
                        {
                            if (!string.IsNullOrWhiteSpace(element.Text))
                            {
                                if (elementBtn.Command != null && elementBtn.Command.CanExecute(null))
                                {
                                    elementBtn.Command.Execute(null);
                                }
                            }
                        }
                    }
                }
            }
            catch
            {
                // skip 
            }
        }

        /// <summary>
        /// Cancels the web view's own navigation and passes the URL to the ExecuteNavigation
        /// extension instead.
        /// </summary>
        void Handle_Navigating(object sender, WebNavigatingEventArgs e)
        {
            e.Cancel = true;
            (sender as View).ExecuteNavigation(e.Url);
        }

        void Exp_Tapped()
        {
            if (exp.IsExpanded)
            {

                if (element != null)
                {

                    // The short delay lets the tap finish before focus is dropped; the Unfocused
                    // handler then collapses and clears the section.
                    Device.BeginInvokeOnMainThread(async () =>
                    {
                        await Task.Delay(100);
                        element.Unfocus();
                    });
                    return;
                }

            }
            else
            {
                if (element != null && exp.IsTouchToExpandEnabled)
                {
                    Device.BeginInvokeOnMainThread(async () =>
                    {
                        try
                        {
                            await scroll.ScrollToAsync(0, totalSection.Y, false);
                            // The version string must parse as a whole integer. Android values
                            // such as "9" or "10" get the delay before focusing, while other
                            // values skip it.
                            if (Device.RuntimePlatform.Equals(Device.Android) &&
                                int.TryParse(CrossDeviceInfo.Current.Version, out int osVersion) && osVersion >= 9)
                            {
                                await Task.Delay(100);
                            }
                            element.Focus();
                        }
                        catch (Exception ex)
                        {
                            var crashesService = new CrashesService();
                            crashesService.LogError(ex, Settings.Username ?? string.Empty, "CartPage", "ScrollTopCartPage");
                        }
                    });

                }
                // Sent on every tap while collapsed, even when no entry has been found yet.
                MessagingCenter.Send(this as object, "TappedAway");
            }
        }

        void Exp_ChildAdded(object sender, ElementEventArgs e)
        {
            if (e != null)
            {
                // Both controls must be found for any wiring to happen; if either is missing, the
                // fields still change but nothing is attached.
                element = e.Element.FindByName("entry") as Entry;
                elementBtn = e.Element.FindByName("btn") as Button;

                if (element != null && elementBtn != null)
                {
                    element.Completed += (sender1, e1) =>
                    {
                        if (string.IsNullOrWhiteSpace(element.Text))
                        {
                            exp.IsExpanded = false;
                            elementBtn.BackgroundColor = Color.Black;
                            return;
                        }
                        if (elementBtn.Command != null && elementBtn.Command.CanExecute(null))
                        {
                            elementBtn.Command.Execute(null);
                        }
                    };
                    // IsExpanded is set to false before the text is cleared. The PropertyChanging
                    // handler therefore still sees the text and applies the coupon before it is
                    // erased.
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

                    // Assumes BindingContext is already a ConfirmOrderPageViewModel when the child
                    // is added; any other context throws here.
                    elementBtn.Command = ((ConfirmOrderPageViewModel)BindingContext).ApplyCouponCommand;
                    Device.BeginInvokeOnMainThread(async () =>
                    {
                        try
                        {
                            // The scroll is started without waiting, so the entry is focused
                            // alongside it. Awaiting it afterwards lets a scroll failure reach the
                            // catch block.
                            var t = scroll.ScrollToAsync(0, totalSection.Y, false);
                            if (Device.RuntimePlatform.Equals(Device.Android) &&
                                int.TryParse(CrossDeviceInfo.Current.Version, out int osVersion) && osVersion >= 9)
                            {
                                await Task.Delay(100);
                            }
                            element.Focus();
                            await t;
                        }
                        catch (Exception ex)
                        {
                            var crashesService = new CrashesService();
                            crashesService.LogError(ex, Settings.Username ?? string.Empty, "ConfirmOrderPage", "ScrollTopCartPage");
                        }
                    });
                }
            }
        }
    }
}
