/*
 * Turns app actions into analytics calls. Each extension method on IAnalyticsService either builds
 * a Dictionary<string, object> of event parameters and passes it to LogEvent, or sets the user id
 * and user properties. Product data goes through GetList and ItemToDictionary, which map each
 * BaseItem to one item entry, so cart, detail and checkout events share the same item shape. Cart
 * and checkout events read their totals and items from the first CartItems entry only. Every
 * public method wraps its work in try/catch and hands any exception to a new CrashesService with
 * the current Settings.Username, so an analytics failure does not reach the calling code. The only
 * state shared between calls is the read-only static fields.
 */
using System.Collections.Generic;
using System.Linq;
using System;
using EldeVia.Services.Analytics;
using EldeVia.Models;
using System.Text.RegularExpressions;
using EldeVia.Services.Crashes;

namespace EldeVia.Extensions
{
    public static class AnalyticsExtensions
    {
        /// <summary>
        /// Currency code attached to cart, item-detail and checkout events; view_item carries it
        /// even when no value key is added.
        /// </summary>
        static readonly string USD = "USD";
        /// <summary>
        /// Shared values for the action_type and element_style parameters of click events, so
        /// events built by different methods use the same wording.
        /// </summary>
        static readonly string Clicked = "Clicked";
        static readonly string Button = "Button";
        static readonly string Link = "Link";
        /// <summary>
        /// Matches runs of whitespace, which callers replace with nothing: "Active Member" is sent
        /// as "ActiveMember". It is built once and reused by every call.
        /// </summary>
        static readonly Regex regexWhitespace = new Regex(@"\s+");

        /// <summary>
        /// Each of the three values is sent only when its argument has non-whitespace text, so a
        /// null or blank argument leaves that field out of this call instead of sending an empty
        /// value.
        /// </summary>
        public static void GA_SetUser(this IAnalyticsService analyticsService, string customerGuid, string customerRegDate, string customerStatus)
        {
            try
            {
                if (!string.IsNullOrWhiteSpace(customerGuid))
                {
                    analyticsService.SetUserId(customerGuid);
                }
                if (!string.IsNullOrWhiteSpace(customerRegDate))
                {
                    analyticsService.SetUserProperty("regDate", customerRegDate);
                }
                if (!string.IsNullOrWhiteSpace(customerStatus))
                {
                    // Whitespace is stripped so one status always produces one property value,
                    // whatever its spacing.
                    analyticsService.SetUserProperty("customerStatus", regexWhitespace.Replace(customerStatus, ""));
                }
            }
            catch (Exception e)
            {
                // Exceptions from the analytics service or the regex are logged here rather than
                // rethrown; a null Settings.Username is replaced by an empty string before
                // logging.
                var crashesService = new CrashesService();
                crashesService.LogError(e, Settings.Username ?? string.Empty, className: "AnalyticsExtensions", methodName: "GA_SetUser");
            }
        }

        /// <summary>
        /// Sets only the customerStatus user property, with the same blank check and whitespace
        /// stripping as GA_SetUser.
        /// </summary>
        public static void GA_SetUserStatus(this IAnalyticsService analyticsService, string customerStatus)
        {
            try
            {
                if (!string.IsNullOrWhiteSpace(customerStatus))
                {
                    analyticsService.SetUserProperty("customerStatus", regexWhitespace.Replace(customerStatus, ""));
                }
            }
            catch (Exception e)
            {
                var crashesService = new CrashesService();
                crashesService.LogError(e, Settings.Username ?? string.Empty, className: "AnalyticsExtensions", methodName: "GA_SetUserStatus");
            }
        }

        /// <summary>
        /// Logs add_to_cart for a single item, so the items list has exactly one entry.
        /// </summary>
        public static void GA_AddToCart(this IAnalyticsService analyticsService, BaseItem item)
        {
            try
            {
                List<Dictionary<string, object>> listItems = GetList(item);

                // Value is the unit price times QtyAnalytics after converting the decimal to
                // double: Price 12.50 with QtyAnalytics 3 gives 37.5, and a null Price gives 0
                // whatever the quantity.
                double itemValue = Decimal.ToDouble(item.Price.GetValueOrDefault()) * item.QtyAnalytics;

                analyticsService.LogEvent("add_to_cart", new Dictionary<string, object>
                {
                    {"currency",USD},
                    {"shipping_frequency",item.Frequency},
                    {"value",itemValue},
                    {"items",listItems}
                });
            }
            catch (Exception e)
            {
                var crashesService = new CrashesService();
                crashesService.LogError(e, Settings.Username ?? string.Empty, className: "AnalyticsExtensions", methodName: "GA_AddToCart");
            }
        }

        /// <summary>
        /// Logs remove_from_cart with the same payload shape as GA_AddToCart.
        /// </summary>
        public static void GA_RemoveFromCart(this IAnalyticsService analyticsService, BaseItem item)
        {
            try
            {
                //the quantity may arrive negative, so make it positive
                item.QtyAnalytics = Math.Abs(item.QtyAnalytics);

                // The absolute value was stored on the item before this call, so the entry's
                // quantity and the value below are both positive: QtyAnalytics -2 at Price 5 gives
                // quantity 2 and value 10.
                List<Dictionary<string, object>> listItems = GetList(item);

                double itemValue = Decimal.ToDouble(item.Price.GetValueOrDefault()) * item.QtyAnalytics;

                analyticsService.LogEvent("remove_from_cart", new Dictionary<string, object>
                {
                    {"currency",USD},
                    {"shipping_frequency",item.Frequency},
                    {"value",itemValue},
                    {"items",listItems}
                });
            }
            catch (Exception e)
            {
                var crashesService = new CrashesService();
                crashesService.LogError(e, Settings.Username ?? string.Empty, className: "AnalyticsExtensions", methodName: "GA_RemoveFromCart");
            }
        }

        /// <summary>
        /// Logs view_cart from the first CartItems entry alone; later entries are ignored. An empty
        /// or null list throws inside the try, the error is logged, and no event is sent.
        /// </summary>
        public static void GA_ViewedCart(this IAnalyticsService analyticsService, IList<CartItems> cartItems)
        {
            try
            {
                // The NextDelivery collection is expanded into one item entry per element through
                // whichever GetList overload its type matches.
                List<Dictionary<string, object>> listItems = GetList(cartItems[0].NextDelivery);

                analyticsService.LogEvent("view_cart", new Dictionary<string, object>
                {
                    {"currency",USD},
                    {"coupon",cartItems[0].AppliedDiscountCode ?? string.Empty},
                    {"shipping",Decimal.ToDouble(cartItems[0].ShippingTotal.GetValueOrDefault())},
                    {"discount",Decimal.ToDouble(cartItems[0].AppliedDiscount.GetValueOrDefault())},
                    {"sub_total",Decimal.ToDouble(cartItems[0].SubTotal.GetValueOrDefault())},
                    {"value",Decimal.ToDouble(cartItems[0].OrderTotal.GetValueOrDefault())},
                    {"items",listItems}
                });
            }
            catch (Exception e)
            {
                var crashesService = new CrashesService();
                crashesService.LogError(e, Settings.Username ?? string.Empty, className: "AnalyticsExtensions", methodName: "GA_ViewedCart");
            }
        }

        /// <summary>
        /// Logs view_item for one product. When Price is null the value key is left out here, and
        /// ItemToDictionary also leaves out the item's price.
        /// </summary>
        public static void GA_ViewedItemDetails(this IAnalyticsService analyticsService, ItemDetails itemDetails)
        {
            try
            {
                List<Dictionary<string, object>> listItems = GetList(itemDetails);

                var dictionary = new Dictionary<string, object>
                {
                    {"currency",USD}
                };

                if (itemDetails.Price.HasValue)
                {
                    dictionary.Add("value", Decimal.ToDouble(itemDetails.Price.GetValueOrDefault()));
                }

                dictionary.Add("items", listItems);

                analyticsService.LogEvent("view_item", dictionary);
            }
            catch (Exception e)
            {
                var crashesService = new CrashesService();
                crashesService.LogError(e, Settings.Username ?? string.Empty, className: "AnalyticsExtensions", methodName: "GA_ViewedItemDetails");
            }
        }

        /// <summary>
        /// Logs select_frequency with the chosen frequency text as element_text.
        /// </summary>
        public static void GA_SelectedFrequency(this IAnalyticsService analyticsService, string frequency)
        {
            try
            {
                Dictionary<string, object> dictionary = new Dictionary<string, object>
                {
                    {"content_type", "selected shipping frequency"},
                    {"action_type", Clicked },
                    {"element_style", Button },
                    {"element_text", frequency }
                };

                analyticsService.LogEvent("select_frequency", dictionary);
            }
            catch (Exception e)
            {
                var crashesService = new CrashesService();
                crashesService.LogError(e, Settings.Username ?? string.Empty, className: "AnalyticsExtensions", methodName: "GA_SelectedFrequency");
            }
        }

        /// <summary>
        /// Logs order_update with a fixed payload. GA_ReviewOrder sends the same event name, and
        /// only content_type tells the two apart.
        /// </summary>
        public static void GA_UpdateOrder(this IAnalyticsService analyticsService)
        {
            try
            {
                Dictionary<string, object> dictionary = new Dictionary<string, object>
                {
                    {"content_type", "update shipping frequency"},
                    {"action_type", Clicked },
                    {"element_style", Button },
                    {"element_text", "update order" }
                };

                analyticsService.LogEvent("order_update", dictionary);
            }
            catch (Exception e)
            {
                var crashesService = new CrashesService();
                crashesService.LogError(e, Settings.Username ?? string.Empty, className: "AnalyticsExtensions", methodName: "GA_UpdateOrder");
            }
        }

        /// <summary>
        /// Logs registration for the zip-code step. GA_Register uses the same event name, and
        /// action_type separates the two; no element_style is sent here.
        /// </summary>
        public static void GA_RegisterZipcode(this IAnalyticsService analyticsService, string zipcode)
        {
            try
            {
                Dictionary<string, object> dictionary = new Dictionary<string, object>
                {
                    {"content_type", "get_started"},
                    {"action_type", "zip code submit" },
                    {"element_text", zipcode }
                };

                analyticsService.LogEvent("registration", dictionary);
            }
            catch (Exception e)
            {
                var crashesService = new CrashesService();
                crashesService.LogError(e, Settings.Username ?? string.Empty, className: "AnalyticsExtensions", methodName: "GA_RegisterZipcode");
            }
        }

        /// <summary>
        /// Logs registration when an account is created, with the sign-up provider as method.
        /// </summary>
        public static void GA_Register(this IAnalyticsService analyticsService, string registerProvider)
        {
            try
            {
                Dictionary<string, object> dictionary = new Dictionary<string, object>
                {
                    {"content_type", "get_started"},
                    {"action_type", "account created" },
                    {"element_style", "form" },
                    {"method", registerProvider }
                };

                analyticsService.LogEvent("registration", dictionary);
            }
            catch (Exception e)
            {
                var crashesService = new CrashesService();
                crashesService.LogError(e, Settings.Username ?? string.Empty, className: "AnalyticsExtensions", methodName: "GA_Register");
            }
        }

        /// <summary>
        /// Logs begin_checkout with the same first-entry payload as GA_ViewedCart.
        /// </summary>
        public static void GA_Checkout_Started(this IAnalyticsService analyticsService, IList<CartItems> cartItems)
        {
            try
            {
                List<Dictionary<string, object>> listItems = GetList(cartItems[0].NextDelivery);

                analyticsService.LogEvent("begin_checkout", new Dictionary<string, object>
                {
                    {"currency",USD},
                    {"coupon",cartItems[0].AppliedDiscountCode ?? string.Empty},
                    {"shipping",Decimal.ToDouble(cartItems[0].ShippingTotal.GetValueOrDefault())},
                    {"discount",Decimal.ToDouble(cartItems[0].AppliedDiscount.GetValueOrDefault())},
                    {"sub_total",Decimal.ToDouble(cartItems[0].SubTotal.GetValueOrDefault())},
                    {"value",Decimal.ToDouble(cartItems[0].OrderTotal.GetValueOrDefault())},
                    {"items",listItems}
                });
            }
            catch (Exception e)
            {
                var crashesService = new CrashesService();
                crashesService.LogError(e, Settings.Username ?? string.Empty, className: "AnalyticsExtensions", methodName: "GA_Checkout_Started");
            }
        }

        /// <summary>
        /// Logs add_shipping_info with the same first-entry payload as begin_checkout.
        /// </summary>
        public static void GA_Checkout_Shipping_Completed(this IAnalyticsService analyticsService, IList<CartItems> cartItems)
        {
            try
            {
                List<Dictionary<string, object>> listItems = GetList(cartItems[0].NextDelivery);

                analyticsService.LogEvent("add_shipping_info", new Dictionary<string, object>
                {
                    {"currency",USD},
                    {"coupon",cartItems[0].AppliedDiscountCode ?? string.Empty},
                    {"shipping",Decimal.ToDouble(cartItems[0].ShippingTotal.GetValueOrDefault())},
                    {"discount",Decimal.ToDouble(cartItems[0].AppliedDiscount.GetValueOrDefault())},
                    {"sub_total",Decimal.ToDouble(cartItems[0].SubTotal.GetValueOrDefault())},
                    {"value",Decimal.ToDouble(cartItems[0].OrderTotal.GetValueOrDefault())},
                    {"items",listItems}
                });
            }
            catch (Exception e)
            {
                var crashesService = new CrashesService();
                crashesService.LogError(e, Settings.Username ?? string.Empty, className: "AnalyticsExtensions", methodName: "GA_Checkout_Shipping_Completed");
            }
        }

        /// <summary>
        /// Logs add_payment_info with the shared checkout payload plus the given card type as
        /// payment_type.
        /// </summary>
        public static void GA_Checkout_Payment_Completed(this IAnalyticsService analyticsService, IList<CartItems> cartItems, string cardType)
        {
            try
            {
                List<Dictionary<string, object>> listItems = GetList(cartItems[0].NextDelivery);

                analyticsService.LogEvent("add_payment_info", new Dictionary<string, object>
                {
                    {"currency",USD},
                    {"coupon",cartItems[0].AppliedDiscountCode ?? string.Empty},
                    {"shipping",Decimal.ToDouble(cartItems[0].ShippingTotal.GetValueOrDefault())},
                    {"discount",Decimal.ToDouble(cartItems[0].AppliedDiscount.GetValueOrDefault())},
                    {"sub_total",Decimal.ToDouble(cartItems[0].SubTotal.GetValueOrDefault())},
                    {"value",Decimal.ToDouble(cartItems[0].OrderTotal.GetValueOrDefault())},
                    {"items",listItems},
                    {"payment_type",cardType}
                });
            }
            catch (Exception e)
            {
                var crashesService = new CrashesService();
                crashesService.LogError(e, Settings.Username ?? string.Empty, className: "AnalyticsExtensions", methodName: "GA_Checkout_Payment_Completed");
            }
        }

        /// <summary>
        /// Logs purchase with the checkout payload plus transaction_id, which is empty when guid is
        /// null. Tax is always sent as 0.
        /// </summary>
        public static void GA_Checkout_Completed(this IAnalyticsService analyticsService, IList<CartItems> cartItems, string guid)
        {
            try
            {
                List<Dictionary<string, object>> listItems = GetList(cartItems[0].NextDelivery);

                analyticsService.LogEvent("purchase", new Dictionary<string, object>
                {
                    {"currency",USD},
                    {"coupon",cartItems[0].AppliedDiscountCode ?? string.Empty},
                    {"shipping",Decimal.ToDouble(cartItems[0].ShippingTotal.GetValueOrDefault())},
                    {"discount",Decimal.ToDouble(cartItems[0].AppliedDiscount.GetValueOrDefault())},
                    {"sub_total",Decimal.ToDouble(cartItems[0].SubTotal.GetValueOrDefault())},
                    {"value",Decimal.ToDouble(cartItems[0].OrderTotal.GetValueOrDefault())},
                    {"items",listItems},
                    {"transaction_id",guid ?? string.Empty},
                    {"tax",0d}
                });
            }
            catch (Exception e)
            {
                var crashesService = new CrashesService();
                crashesService.LogError(e, Settings.Username ?? string.Empty, className: "AnalyticsExtensions", methodName: "GA_Checkout_Completed");
            }
        }

        /// <summary>
        /// Logs login with the provider name as method; a null provider is put in the dictionary as
        /// it is.
        /// </summary>
        public static void GA_LoginType(this IAnalyticsService analyticsService, string loginProvider)
        {
            try
            {
                analyticsService.LogEvent("login", new Dictionary<string, object>
                {
                    { "method",loginProvider }
                });
            }
            catch (Exception e)
            {
                var crashesService = new CrashesService();
                crashesService.LogError(e, Settings.Username ?? string.Empty, className: "AnalyticsExtensions", methodName: "GA_LoginType");
            }
        }

        /// <summary>
        /// Logs select_nav for a primary tab tap, with pageName sent as item_id.
        /// GA_SelectedCategory uses the same event name with a different content_type.
        /// </summary>
        public static void GA_TabNavigation(this IAnalyticsService analyticsService, string tabName, string pageName)
        {
            try
            {
                var dictionary = new Dictionary<string, object>
                {
                    {"content_type","nav - primary"},
                    {"action_type",Clicked},
                    {"element_style",Link},
                    {"element_text",tabName},
                    {"item_id",pageName}
                };

                analyticsService.LogEvent("select_nav", dictionary);
            }
            catch (Exception e)
            {
                var crashesService = new CrashesService();
                crashesService.LogError(e, Settings.Username ?? string.Empty, className: "AnalyticsExtensions", methodName: "GA_TabNavigation");
            }
        }

        /// <summary>
        /// Logs select_user_nav for the account menu, with className sent as item_id.
        /// </summary>
        public static void GA_MenuNavigation(this IAnalyticsService analyticsService, string pageName, string className)
        {
            try
            {
                var dictionary = new Dictionary<string, object>
                {
                    {"content_type","nav - account nav"},
                    {"action_type",Clicked},
                    {"element_style",Link},
                    {"element_text",pageName},
                    {"item_id",className}
                };

                analyticsService.LogEvent("select_user_nav", dictionary);
            }
            catch (Exception e)
            {
                var crashesService = new CrashesService();
                crashesService.LogError(e, Settings.Username ?? string.Empty, className: "AnalyticsExtensions", methodName: "GA_MenuNavigation");
            }
        }

        /// <summary>
        /// Logs select_content with a fixed continue-shopping payload that has no element_text.
        /// </summary>
        public static void GA_ContinueShopping(this IAnalyticsService analyticsService)
        {
            try
            {
                var dictionary = new Dictionary<string, object>
                {
                    {"content_type","continue shopping"},
                    {"action_type",Clicked},
                    {"element_style",Button}
                };

                analyticsService.LogEvent("select_content", dictionary);
            }
            catch (Exception e)
            {
                var crashesService = new CrashesService();
                crashesService.LogError(e, Settings.Username ?? string.Empty, className: "AnalyticsExtensions", methodName: "GA_ContinueShopping");
            }
        }

        /// <summary>
        /// Logs order_update like GA_UpdateOrder, but with content_type "review order update" and
        /// no element_text.
        /// </summary>
        public static void GA_ReviewOrder(this IAnalyticsService analyticsService)
        {
            try
            {
                var dictionary = new Dictionary<string, object>
                {
                    { "content_type","review order update"},
                    {"action_type",Clicked},
                    {"element_style",Button}
                };

                analyticsService.LogEvent("order_update", dictionary);
            }
            catch (Exception e)
            {
                var crashesService = new CrashesService();
                crashesService.LogError(e, Settings.Username ?? string.Empty, className: "AnalyticsExtensions", methodName: "GA_ReviewOrder");
            }
        }

        /// <summary>
        /// Logs related_product with the place the product was shown as element_location and its
        /// name as element_text.
        /// </summary>
        public static void GA_RelatedProduct(this IAnalyticsService analyticsService, string productName, string productLocation)
        {
            try
            {
                var dictionary = new Dictionary<string, object>
                {
                    {"content_type","related product"},
                    {"action_type",Clicked},
                    {"element_style",Link},
                    { "element_location", productLocation },
                    {"element_text",productName}
                };

                analyticsService.LogEvent("related_product", dictionary);
            }
            catch (Exception e)
            {
                var crashesService = new CrashesService();
                crashesService.LogError(e, Settings.Username ?? string.Empty, className: "AnalyticsExtensions", methodName: "GA_RelatedProduct");
            }
        }

        /// <summary>
        /// Logs filter_selection with action_type "selected". GA_DeselectedFilter logs the same
        /// event with "deselected", so the two must stay in step.
        /// </summary>
        public static void GA_SelectedFilter(this IAnalyticsService analyticsService, string filter)
        {
            try
            {
                var dictionary = new Dictionary<string, object>
                {
                    {"content_type","filter"},
                    {"action_type","selected"},
                    {"element_style",Button},
                    {"element_text",filter}
                };

                analyticsService.LogEvent("filter_selection", dictionary);
            }
            catch (Exception e)
            {
                var crashesService = new CrashesService();
                crashesService.LogError(e, Settings.Username ?? string.Empty, className: "AnalyticsExtensions", methodName: "GA_SelectedFilter");
            }
        }

        public static void GA_DeselectedFilter(this IAnalyticsService analyticsService, string filter)
        {
            try
            {
                var dictionary = new Dictionary<string, object>
                {
                    {"content_type","filter"},
                    {"action_type","deselected"},
                    {"element_style",Button},
                    {"element_text",filter}
                };

                analyticsService.LogEvent("filter_selection", dictionary);
            }
            catch (Exception e)
            {
                var crashesService = new CrashesService();
                crashesService.LogError(e, Settings.Username ?? string.Empty, className: "AnalyticsExtensions", methodName: "GA_DeselectedFilter");
            }
        }

        /// <summary>
        /// Logs select_nav for a side-menu category.
        /// </summary>
        public static void GA_SelectedCategory(this IAnalyticsService analyticsService, string path)
        {
            try
            {
                // Whitespace is removed from the path and the result is prefixed, so "Dog Food"
                // becomes "Categories/DogFood". A null path makes Regex.Replace throw; the error
                // is logged and no event is sent.
                var dictionary = new Dictionary<string, object>
                {
                    {"content_type","nav - side nav"},
                    {"action_type",Clicked},
                    {"element_style",Link},
                    {"element_text","Categories/" + regexWhitespace.Replace(path, "")}
                };

                analyticsService.LogEvent("select_nav", dictionary);
            }
            catch (Exception e)
            {
                var crashesService = new CrashesService();
                crashesService.LogError(e, Settings.Username ?? string.Empty, className: "AnalyticsExtensions", methodName: "GA_SelectedCategory");
            }
        }

        /// <summary>
        /// Wraps one item in a one-element list so single-item events use the same items shape as
        /// multi-item events.
        /// </summary>
        private static List<Dictionary<string, object>> GetList(BaseItem item)
        {
            return new List<Dictionary<string, object>>
            {
                ItemToDictionary(item)
            };
        }
        /// <summary>
        /// Casts each element to BaseItem and maps it. Cast throws InvalidCastException for an
        /// element that is not a BaseItem, a null list throws, and a null element fails in
        /// ItemToDictionary. Each of these reaches the caller's catch, so that event is skipped. An
        /// empty list gives an empty items list.
        /// </summary>
        private static List<Dictionary<string, object>> GetList<T>(IList<T> genericItems)
        {
            var items = genericItems.Cast<BaseItem>().ToList();
            var listItems = new List<Dictionary<string, object>>();

            foreach (var item in items)
            {
                listItems.Add(ItemToDictionary(item));
            }

            return listItems;
        }

        /// <summary>
        /// Builds one item entry. item_id and quantity are always present; name, variant (from
        /// SKU), category, brand and price appear only when set, so consumers must treat them as
        /// optional.
        /// </summary>
        private static Dictionary<string, object> ItemToDictionary(BaseItem item)
        {
            var dictionary = new Dictionary<string, object>
            {
                {"item_id",item.ItemId.ToString()}
            };

            if (!string.IsNullOrWhiteSpace(item.Name))
            {
                dictionary.Add("item_name", item.Name);
            }

            if (!string.IsNullOrWhiteSpace(item.SKU))
            {
                dictionary.Add("item_variant", item.SKU);
            }

            // A subcategory is appended only under a category: "Food" plus "Dry" gives "Food/Dry",
            // "Food" alone gives "Food", and a subcategory without a category is dropped.
            if (!string.IsNullOrWhiteSpace(item.SalesCategory))
            {
                string categoryName = item.SalesCategory;
                if (!string.IsNullOrWhiteSpace(item.SalesSubCategory))
                {
                    categoryName += "/" + item.SalesSubCategory;
                }

                dictionary.Add("item_category", categoryName);
            }

            if (!string.IsNullOrWhiteSpace(item.BrandName))
            {
                dictionary.Add("item_brand", item.BrandName);
            }

            if (item.Price.HasValue)
            {
                dictionary.Add("price", Decimal.ToDouble(item.Price.GetValueOrDefault()));
            }

            // Quantity is sent as stored, so any sign correction has to happen before this call,
            // as GA_RemoveFromCart does.
            dictionary.Add("quantity", item.QtyAnalytics);

            return dictionary;
        }
    }
}
