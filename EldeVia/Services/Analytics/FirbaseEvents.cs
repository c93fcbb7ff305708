/*
 * Holds two static classes of string constants: FirbaseEvents for analytics event names and
 * FirebaseParam for keys of parameters sent with those events. No logic or state is kept; each
 * member is a compile-time const string, written in lowercase and mostly snake_case. Several
 * entries carry Obsolete("deprecated"), so code that uses them still compiles but gets a warning.
 * The two classes don't reference each other, so pairing an event with its parameters is left to
 * callers.
 */
using System;
using System.Collections.Generic;
namespace EldeVia.Services.Analytics
{
  /// <summary>
  /// List of available Events and Parameters for Google Analytics for firebase
  /// </summary>
  public static class FirbaseEvents
  {
    /// <summary>
    /// These are const, so each value is copied into every calling assembly at compile time; after
    /// a string changes, callers in other assemblies keep the old value until they are rebuilt.
    /// </summary>
    public const string AddPaymentInfo = "add_payment_info";
    public const string AddShippingInfo = "add_shipping_info";
    public const string AddToCart = "add_to_cart";
    public const string AddToWishlist = "add_to_wishlist";
    public const string AdImpression = "ad_impression";
    public const string AppOpen = "app_open";
    public const string BeginCheckout = "begin_checkout";
    public const string CampaignDetails = "campaign_details";
    /// <summary>
    /// Obsolete without the error flag: using this member still compiles but gives a warning with
    /// the text deprecated. The other Obsolete members here behave the same way.
    /// </summary>
    [System.Obsolete("deprecated")]
    public const string CheckoutProgress = "checkout_progress";
    public const string EarnVirtualCurrency = "earn_virtual_currency";
    [System.Obsolete("deprecated")]
    public const string EcommercePurchase = "ecommerce_purchase";
    public const string GenerateLead = "generate_lead";
    public const string JoinGroup = "join_group";
    public const string LevelEnd = "level_end";
    public const string LevelStart = "level_start";
    public const string LevelUp = "level_up";
    public const string Login = "login";
    public const string PostScore = "post_score";
    [System.Obsolete("deprecated")]
    public const string PresentOffer = "present_offer";
    public const string Purchase = "purchase";
    [System.Obsolete("deprecated")]
    public const string PurchaseRefund = "purchase_refund";
    public const string Refund = "refund";
    public const string Registration = "registration";
    public const string RemoveFromCart = "remove_from_cart";
    public const string ScreenView = "screen_view";
    public const string Search = "search";
    public const string SelectContent = "select_content";
    public const string SelectFrequency = "select_frequency";
    public const string SelectItem = "select_item";
    public const string SelectPromotion = "select_promotion";
    [System.Obsolete("deprecated")]
    public const string SetCheckoutOption = "set_checkout_option";
    public const string Share = "share";
    public const string SignUp = "sign_up";
    public const string SpendVirtualCurrency = "spend_virtual_currency";
    public const string TutorialBegin = "tutorial_begin";
    public const string TutorialComplete = "tutorial_complete";
    public const string UnlockAchievement = "unlock_achievement";
    public const string ViewCart = "view_cart";
    public const string ViewItem = "view_item";
    public const string ViewItemList = "view_item_list";
    public const string ViewPromotion = "view_promotion";
    public const string ViewSearchResults = "view_search_results";
    
    /// <summary>
    /// These last five names use the same lowercase form as the ones above. Each string is sent
    /// exactly as written, so renaming a value changes the event name that gets recorded, even if
    /// the member name stays the same.
    /// </summary>
    public const string SelectNavigation = "select_nav";
    public const string SelectUserNavigation = "select_user_nav";
    public const string FilterSelection = "filter_selection";
    public const string RelatedProduct = "related_product";
    public const string OrderUpdate = "order_update";
  }

  /// <summary>
  /// Parameter keys as plain strings. Nothing in code ties a key to a particular event, so any key
  /// can be paired with any event name.
  /// </summary>
  public static class FirebaseParam
  {
    public const string AchievementId = "achievement_id";
    public const string Aclid = "aclid";
    public const string ActionType = "action_type";
    public const string AdFormat = "ad_format";
    public const string AdPlatform = "ad_platform";
    public const string AdSource = "ad_source";
    public const string AdUnitName = "ad_unit_name";
    public const string Affiliation = "affiliation";
    public const string Campaign = "campaign";
    public const string Character = "character";
    /// <summary>
    /// CheckoutOption and CheckoutStep are both marked Obsolete: each use gives a warning but still
    /// compiles.
    /// </summary>
    [System.Obsolete("deprecated")]
    public const string CheckoutOption = "checkout_option";
    [System.Obsolete("deprecated")]
    public const string CheckoutStep = "checkout_step";
    public const string Content = "content";
    public const string ContentType = "content_type";
    public const string Coupon = "coupon";
    public const string Cp1 = "cp1";
    public const string CreativeName = "creative_name";
    public const string CreativeSlot = "creative_slot";
    public const string Currency = "currency";
    public const string Destination = "destination";
    public const string Discount = "discount";
    public const string ElementLocation = "element_location";
    public const string ElementStyle = "element_style";
    public const string ElementText = "element_text";
    public const string EndDate = "end_date";
    public const string ExtendSession = "extend_session";
    public const string FlightNumber = "flight_number";
    public const string GroupId = "group_id";
    public const string Index = "index";
    public const string Items = "items";
    public const string ItemBrand = "item_brand";
    public const string ItemCategory = "item_category";
    /// <summary>
    /// The numbered keys run from ItemCategory2 to ItemCategory5 and have no underscore before the
    /// digit, while the first one is just item_category.
    /// </summary>
    public const string ItemCategory2 = "item_category2";
    public const string ItemCategory3 = "item_category3";
    public const string ItemCategory4 = "item_category4";
    public const string ItemCategory5 = "item_category5";
    public const string ItemId = "item_id";
    [System.Obsolete("deprecated")]
    public const string ItemList = "item_list";
    public const string ItemListId = "item_list_id";
    public const string ItemListName = "item_list_name";
    [System.Obsolete("deprecated")]
    public const string ItemLocationId = "item_location_id";
    public const string ItemName = "item_name";
    public const string ItemVariant = "item_variant";
    public const string Level = "level";
    public const string LevelName = "level_name";
    public const string Location = "location";
    public const string LocationId = "location_id";
    public const string Medium = "medium";
    public const string Method = "method";
    public const string NumberOfNights = "number_of_nights";
    public const string NumberOfPassengers = "number_of_passengers";
    public const string NumberOfRooms = "number_of_rooms";
    public const string Origin = "origin";
    public const string PaymentType = "payment_type";
    public const string Price = "price";
    /// <summary>
    /// Unlike its neighbours, this value has no underscore between its words, so anything that
    /// reads it must look for originalprice exactly.
    /// </summary>
    public const string OriginalPrice = "originalprice";
    public const string PromotionId = "promotion_id";
    public const string PromotionName = "promotion_name";
    public const string Quantity = "quantity";
    public const string Score = "score";
    public const string ScreenClass = "screen_class";
    public const string ScreenName = "screen_name";
    public const string SearchTerm = "search_term";
    public const string Shipping = "shipping";
    public const string ShippingFrequency = "shipping_frequency";
    public const string ShippingTier = "shipping_tier";
    [System.Obsolete("deprecated")]
    public const string SignUpMethod = "sign_up_method";
    public const string Source = "source";
    public const string StartDate = "start_date";
    public const string SubTotal = "sub_total";
    public const string Success = "success";
    /// <summary>
    /// The value is lowercase sku even though the member name is in capitals; only the string value
    /// is sent, not the member name.
    /// </summary>
    public const string SKU = "sku";
    public const string Tax = "tax";
    public const string Term = "term";
    public const string TransactionId = "transaction_id";
    public const string TravelClass = "travel_class";
    public const string Value = "value";
    public const string VirtualCurrencyName = "virtual_currency_name";
  }
}
