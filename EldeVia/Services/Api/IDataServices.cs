using System;
using Refit;
using System.Threading;
using System.Collections.Generic;
using System.Threading.Tasks;
using EldeVia.Models;

namespace EldeVia.Services.Api
{
  /// <summary>
  /// Dependency for making API calls
  /// </summary>
  public interface IDataServices
  {

    /// <summary>
    /// Retrieves the sales rep info
    /// </summary>
    /// <param name="nst"></param>
    /// <param name="token"></param>
    /// <param name="data"></param>
    /// <param name="cancellationToken"></param>
    /// <returns></returns>
    [Post("/appmainl?Method=GetSalesRepInfo")]
    Task<ReturnItem<SalesResponse>> GetSalesRepInfo_GS([Header("NST")] string nst, [Header("Token")] string token, [Body(BodySerializationMethod.Json)] Dictionary<string, string> data, CancellationToken cancellationToken = default(CancellationToken));


    /// <summary>
    /// Returns confirmation of order terms
    /// </summary>
    /// <param name="nst"></param>
    /// <param name="token"></param>
    /// <param name="cancellationToken"></param>
    /// <returns></returns>
    [Post("/appmainl?Method=GetConfirmationPage_GS")]
    Task<ReturnItem<Confirmation>> GetConfirmation_GS([Header("NST")] string nst, [Header("Token")] string token, CancellationToken cancellationToken = default(CancellationToken));

    /// <summary>
    /// Returns the navigation to be displayed after log in
    /// </summary>
    /// <param name="nst"></param>
    /// <param name="token"></param>
    /// <param name="data"></param>
    /// <returns></returns>
    [Post("/appmainl?Method=GetNavigation")]
    Task<ReturnItem<NavigationParam>> GetNavigation([Header("NST")] string nst, [Header("Token")] string token, [Body(BodySerializationMethod.Json)] Dictionary<string, string> data);

    /// <summary>
    /// Updates the Customer Device
    /// </summary>
    /// <param name="nst"></param>
    /// <param name="token"></param>
    /// <param name="data"></param>
    /// <returns></returns>
    [Post("/appmainl?Method=UpdateCustomerDevice")]
    Task<ReturnItem<Dummy>> UpdateCustomerDevice([Header("NST")] string nst, [Header("Token")] string token, [Body(BodySerializationMethod.Json)] Dictionary<string, string> data);


    /// <summary>
    /// Checks if there is a new version of the app
    /// </summary>
    /// <param name="nst"></param>
    /// <param name="token"></param>
    /// <param name="data"></param>
    /// <returns></returns>
    [Post("/appmainl?Method=GetAppVersionInfo")]
    Task<ReturnItem<Update>> CheckForUpdates([Header("NST")] string nst, [Header("Token")] string token, [Body(BodySerializationMethod.Json)] Dictionary<string, string> data);
    
    
    /// <summary>
    /// Requests the recovery of a forgotten password
    /// </summary>
    /// <param name="nst"></param>
    /// <param name="ct"></param>
    /// <param name="data"></param>
    /// <param name="cancellationToken"></param>
    /// <returns></returns>
    [Post("/passwordrecovery")]
    Task<ReturnItem<User>> ForgotPassword([Header("NST")] string nst, [Header("Content-Type")] string ct, [Body(BodySerializationMethod.Json)] Dictionary<string, string> data, CancellationToken cancellationToken = default(CancellationToken));

    /// <summary>
    /// Resets the password of the user
    /// </summary>
    /// <param name="nst"></param>
    /// <param name="ct"></param>
    /// <param name="di"></param>
    /// <param name="data"></param>
    /// <param name="cancellationToken"></param>
    /// <returns></returns>
    [Post("/passwordreset")]
    Task<ReturnItem<User>> ResetPassword([Header("NST")] string nst, [Header("Content-Type")] string ct, [Header("DeviceId")] string di, [Body(BodySerializationMethod.Json)] Dictionary<string, string> data, CancellationToken cancellationToken = default(CancellationToken));
    
    
    /// <summary>
    /// Logs in in the app
    /// </summary>
    /// <param name="nst"></param>
    /// <param name="ct"></param>
    /// <param name="di"></param>
    /// <param name="data"></param>
    /// <param name="cancellationToken"></param>
    /// <returns></returns>
    [Post("/login")]
    Task<ReturnItem<User>> LogIn([Header("NST")] string nst, [Header("Content-Type")] string ct, [Header("DeviceId")] string di, [Body(BodySerializationMethod.Json)] Dictionary<string, string> data, CancellationToken cancellationToken = default(CancellationToken));

    
    /// <summary>
    /// Logs in in the app with a social account
    /// </summary>
    /// <param name="nst"></param>
    /// <param name="ct"></param>
    /// <param name="di"></param>
    /// <param name="data"></param>
    /// <param name="cancellationToken"></param>
    /// <returns></returns>
    [Post("/sociallogin")]
    Task<ReturnItem<User>> SocialLogIn([Header("NST")] string nst, [Header("Content-Type")] string ct, [Header("DeviceId")] string di, [Body(BodySerializationMethod.Json)] Dictionary<string, string> data, CancellationToken cancellationToken = default(CancellationToken));
    
    /// <summary>
    /// Registers a new user
    /// </summary>
    /// <param name="nst"></param>
    /// <param name="ct"></param>
    /// <param name="data"></param>
    /// <param name="cancellationToken"></param>
    /// <returns></returns>
    [Post("/createcustomer")]
    Task<ReturnItem<User>> Register([Header("NST")] string nst, [Header("Content-Type")] string ct, [Body(BodySerializationMethod.Json)] Dictionary<string, string> data, CancellationToken cancellationToken = default(CancellationToken));
    
    /// <summary>
    /// Registers a social user
    /// </summary>
    /// <param name="nst"></param>
    /// <param name="ct"></param>
    /// <param name="data"></param>
    /// <param name="cancellationToken"></param>
    /// <returns></returns>
    [Post("/createsocialcustomer")]
    Task<ReturnItem<User>> SocialRegister([Header("NST")] string nst, [Header("Content-Type")] string ct, [Body(BodySerializationMethod.Json)] Dictionary<string, string> data, CancellationToken cancellationToken = default(CancellationToken));
    
    /// <summary>
    /// Updates an existing email for an existing user
    /// </summary>
    /// <param name="nst"></param>
    /// <param name="token"></param>
    /// <param name="ct"></param>
    /// <param name="data"></param>
    /// <param name="cancellationToken"></param>
    /// <returns></returns>
    [Post("/changeemail")]
    Task<ReturnItem<User>> UpdateEmail([Header("NST")] string nst, [Header("Token")] string token, [Header("Content-Type")] string ct, [Body(BodySerializationMethod.Json)] Dictionary<string, string> data, CancellationToken cancellationToken = default(CancellationToken));
    
    /// <summary>
    /// Checks for valid zipcode in registration
    /// </summary>
    /// <param name="nst"></param>
    /// <param name="ct"></param>
    /// <param name="data"></param>
    /// <param name="cancellationToken"></param>
    /// <returns></returns>
    [Post("/checkzipcode")]
    Task<ReturnItem<User>> CheckZipcode([Header("NST")] string nst, [Header("Content-Type")] string ct, [Body(BodySerializationMethod.Json)] Dictionary<string, string> data, CancellationToken cancellationToken = default(CancellationToken));

    /// <summary>
    /// Retrieves the listing of items
    /// </summary>
    /// <param name="nst"></param>
    /// <param name="token"></param>
    /// <param name="data"></param>
    /// <returns></returns>
    [Post("/appmainl?Method=GetItems")]
    Task<ReturnItem<DataListing>> GetItems([Header("NST")] string nst, [Header("Token")] string token,  [Body(BodySerializationMethod.Json)] RequestItems data);

    [Post("/appmainl?Method=GetItems")]
    Task<ReturnItem<DataRecentListing>> GetRecentItems([Header("NST")] string nst, [Header("Token")] string token, [Body(BodySerializationMethod.Json)] RequestItems data);
    
    /// <summary>
    /// Retrieves App slider
    /// </summary>
    /// <param name="nst"></param>
    /// <param name="token"></param>
    /// <param name="data"></param>
    /// <returns></returns>
    [Post("/appmainl?Method=GetSlider")]
    Task<ReturnItem<PRINORASlider>> GetSlider([Header("NST")] string nst, [Header("Token")] string token, [Body(BodySerializationMethod.Json)] Dictionary<string, string> data);
    
    /// <summary>
    /// Retrieves Details for an item
    /// </summary>
    /// <param name="nst"></param>
    /// <param name="token"></param>
    /// <param name="data"></param>
    /// <returns></returns>
    [Post("/appmainl?Method=GetItemDetails")]
    Task<ReturnItem<ItemDetails>> GetItemDetails([Header("NST")] string nst, [Header("Token")] string token, [Body(BodySerializationMethod.Json)] Dictionary<string, int?> data);

    /// <summary>
    /// Retrieves Details for an item
    /// </summary>
    /// <param name="nst"></param>
    /// <param name="token"></param>
    /// <param name="data"></param>
    /// <returns></returns>
    [Post("/appmainl?Method=GetItemDetails_GS")]
    Task<ReturnItem<ItemDetails>> GetItemDetails_GS([Header("NST")] string nst, [Header("Token")] string token, [Body(BodySerializationMethod.Json)] Dictionary<string, int?> data);

    /// <summary>
    /// Returns menu to be displayed after log in
    /// </summary>
    /// <param name="nst"></param>
    /// <param name="token"></param>
    /// <param name="data"></param>
    /// <returns></returns>
    [Post("/appmainl?Method=GetMenu")]
    Task<ReturnItem<MenuItem>> GetMenu([Header("NST")] string nst, [Header("Token")] string token, [Body(BodySerializationMethod.Json)] Dictionary<string, string> data);
    
    /// <summary>
    /// Returns options in tabs to be displayed on first launch screen
    /// </summary>
    /// <param name="nst"></param>
    /// <param name="token"></param>
    /// <param name="cancellationToken"></param>
    /// <returns></returns>
    [Post("/appmainl?Method=GetLoginOptions")]
    Task<ReturnItem<LoginOptions>> GetLoginOptions([Header("NST")] string nst, [Header("Token")] string token, CancellationToken cancellationToken = default(CancellationToken));

    /// <summary>
    /// Returns home tiles
    /// </summary>
    /// <param name="nst"></param>
    /// <param name="token"></param>
    /// <param name="data"></param>
    /// <returns></returns>
    [Post("/appmainl?Method=GetTiles")]
    Task<ReturnItem<TileItem>> GetTiles([Header("NST")] string nst, [Header("Token")] string token, [Body(BodySerializationMethod.Json)] Dictionary<string, string> data);
    
     /// <summary>
    /// Returns the contents of the customer's cart
    /// </summary>
    /// <param name="nst"></param>
    /// <param name="token"></param>
    /// <returns>Dictionary of cart items</returns>
    [Post("/appmainl?Method=GetCart")]
    Task<ReturnItem<CartItems>> GetCart([Header("NST")] string nst, [Header("Token")] string token);

    /// <summary>
    /// Returns the contents of the categories
    /// </summary>
    /// <param name="nst"></param>
    /// <param name="token"></param>
    /// <returns>Dictionary of cat items</returns>
    [Post("/appmainl?Method=GetCategories")]
    Task<ReturnItem<DataCategory>> GetCategories([Header("NST")] string nst, [Header("Token")] string token);

    /// <summary>
    /// Returns the contents of the customer's cart
    /// </summary>
    /// <param name="nst"></param>
    /// <param name="token"></param>
    /// <returns>Dictionary of cart items</returns>
    [Post("/appmainl?Method=GetCart_GS")]
    Task<ReturnItem<CartItems>> GetCart_GS([Header("NST")] string nst, [Header("Token")] string token);
    
    /// <summary>
    /// Updates the cart in the backend
    /// </summary>
    /// <param name="nst"></param>
    /// <param name="token"></param>
    /// <param name="data"></param>
    /// <returns>Confirmation of the cart update</returns>
    [Post("/appmainl?Method=UpdateCart")]
    Task<ReturnItem<UpdateCartConfirmation>> UpdateCart([Header("NST")] string nst, [Header("Token")] string token, [Body(BodySerializationMethod.Json)] Dictionary<string, string> data);

    /// <summary>
    /// Updates the cart in the backend
    /// </summary>
    /// <param name="nst"></param>
    /// <param name="token"></param>
    /// <param name="data"></param>
    /// <returns>Confirmation of the cart update</returns>
    [Post("/appmainl?Method=UpdateCart_GS")]
    Task<ReturnItem<UpdateCartConfirmation>> UpdateCart_GS([Header("NST")] string nst, [Header("Token")] string token, [Body(BodySerializationMethod.Json)] Dictionary<string, string> data);

    
    /// <summary>
    /// Retrieves customer push notification configuration
    /// </summary>
    /// <param name="nst"></param>
    /// <param name="token"></param>
    /// <returns></returns>
    [Post("/appmainl?Method=GetPushNotifications")]
    Task<ReturnItem<PushNotification>> GetPushNotifications([Header("NST")] string nst, [Header("Token")] string token);

    
    /// <summary>
    /// Updates customer push notification configuration
    /// </summary>
    /// <param name="nst"></param>
    /// <param name="token"></param>
    /// <param name="data"></param>
    /// <returns></returns>
    [Post("/appmainl?Method=UpdatePushNotifications")]
    Task<ReturnItem<Dummy>> UpdatePushNotifications([Header("NST")] string nst, [Header("Token")] string token, [Body(BodySerializationMethod.Json)] RPNotification data);
    
    /// <summary>
    /// Updates payment info
    /// </summary>
    /// <param name="nst"></param>
    /// <param name="token"></param>
    /// <param name="ct"></param>
    /// <param name="data"></param>
    /// <param name="cancellationToken"></param>
    /// <returns></returns>
    [Post("/updatepaymentinfo")]
    Task<ReturnItem<User>> UpdatePaymentInfo([Header("NST")] string nst, [Header("Token")] string token, [Header("Content-Type")] string ct, [Body(BodySerializationMethod.Json)] Dictionary<string, string> data, CancellationToken cancellationToken = default(CancellationToken));
    
    /// <summary>
    /// Retrieves customer payment info
    /// </summary>
    /// <param name="nst"></param>
    /// <param name="token"></param>
    /// <returns></returns>
    [Post("/appmainl?Method=GetPaymentInfo")]
    Task<ReturnItem<PaymentInfo>> GetPaymentInfo([Header("NST")] string nst, [Header("Token")] string token);

    /// <summary>
    /// Retrieves Contact us info
    /// </summary>
    /// <param name="nst"></param>
    /// <param name="token"></param>
    /// <returns></returns>
    [Post("/appmainl?Method=GetContactUs")]
    Task<ReturnItem<ContactUs>> GetContactUs([Header("NST")] string nst, [Header("Token")] string token);

    
    /// <summary>
    /// Retrieves customer delivery info
    /// </summary>
    /// <param name="nst"></param>
    /// <param name="token"></param>
    /// <param name="cancellationToken"></param>
    /// <returns></returns>
    [Post("/appmainl?Method=GetCustomerInfo")]
    Task<ReturnItem<CustomerInfo>> GetCustomerInfo([Header("NST")] string nst, [Header("Token")] string token, CancellationToken cancellationToken = default(CancellationToken));

    /// <summary>
    /// Retrieves customer status
    /// </summary>
    /// <param name="nst"></param>
    /// <param name="token"></param>
    /// <returns></returns>
    [Post("/appmainl?Method=GetCustomerStatus")]
    Task<ReturnItem<Dummy>> GetCustomerStatus([Header("NST")] string nst, [Header("Token")] string token);

    /// <summary>
    /// Updates customer info
    /// </summary>
    /// <param name="nst"></param>
    /// <param name="token"></param>
    /// <param name="data"></param>
    /// <param name="cancellationToken"></param>
    /// <returns></returns>
    [Post("/appmainl?Method=UpdateCustomerInfo")]
    Task<ReturnItem<CustomerInfo>> UpdateCustomerInfo([Header("NST")] string nst, [Header("Token")] string token, [Body(BodySerializationMethod.Json)] Dictionary<string, string> data, CancellationToken cancellationToken = default(CancellationToken));

    /// <summary>
    /// Retrieves customer order history
    /// </summary>
    /// <param name="nst"></param>
    /// <param name="token"></param>
    /// <param name="data"></param>
    /// <returns></returns>
    [Post("/appmainl?Method=GetOrderHistory")]
    Task<ReturnItem<OrderHistory>> GetOrderHistory([Header("NST")] string nst, [Header("Token")] string token, [Body(BodySerializationMethod.Json)] Dictionary<string, string> data);

    /// <summary>
    /// Retrieves customer order history details
    /// </summary>
    /// <param name="nst"></param>
    /// <param name="token"></param>
    /// <param name="data"></param>
    /// <returns></returns>
    [Post("/appmainl?Method=GetInvoiceHistoryDetails")]
    Task<ReturnItem<OrderHistoryDetails>> GetOrderHistoryDetails([Header("NST")] string nst, [Header("Token")] string token, [Body(BodySerializationMethod.Json)] Dictionary<string, string> data);

    /// <summary>
    /// Retrieves customer delivery skips
    /// </summary>
    /// <param name="nst"></param>
    /// <param name="token"></param>
    /// <returns></returns>
    [Post("/appmainl?Method=GetDeliverySkips")]
    Task<ReturnItem<SkipItem>> GetDeliverySkips([Header("NST")] string nst, [Header("Token")] string token);

    /// <summary>
    /// Updates customer delivery skips
    /// </summary>
    /// <param name="nst"></param>
    /// <param name="token"></param>
    /// <param name="data"></param>
    /// <returns></returns>
    [Post("/appmainl?Method=UpdateDeliverySkips")]
    Task<ReturnItem<Dummy>> UpdateDeliverySkips([Header("NST")] string nst, [Header("Token")] string token, [Body(BodySerializationMethod.Json)] Dictionary<string, string> data);

    /// <summary>
    /// Updates the customer's delivery info
    /// </summary>
    /// <param name="nst"></param>
    /// <param name="token"></param>
    /// <param name="data"></param>
    /// <param name="cancellationToken"></param>
    /// <returns></returns>
    [Post("/appmainl?Method=UpdateDeliveryInfo_GS")]
    Task<ReturnItem<Dummy>> UpdateDeliveryInfo_GS([Header("NST")] string nst, [Header("Token")] string token, [Body(BodySerializationMethod.Json)] Dictionary<string, string> data, CancellationToken cancellationToken = default(CancellationToken));

    /// <summary>
    /// Returns the customer's delivery info
    /// </summary>
    /// <param name="nst"></param>
    /// <param name="token"></param>
    /// <returns></returns>
    [Post("/appmainl?Method=GetDeliveryInfo_GS")]
    Task<ReturnItem<CustomerInfo>> GetDeliveryInfo_GS([Header("NST")] string nst, [Header("Token")] string token);

    /// <summary>
    /// Updates the order confirmation
    /// </summary>
    /// <param name="nst"></param>
    /// <param name="token"></param>
    /// <returns></returns>
    [Post("/appmainl?Method=UpdateConfirm_GS")]
    Task<ReturnItem<Dummy>> UpdateConfirm_GS([Header("NST")] string nst, [Header("Token")] string token);

    /// <summary>
    /// Checks out the customer's cart
    /// </summary>
    /// <param name="nst"></param>
    /// <param name="token"></param>
    /// <returns></returns>
    [Post("/appmainl?Method=UpdateCartCheckout_GS")]
    Task<ReturnItem<Dummy>> UpdateCartCheckout_GS([Header("NST")] string nst, [Header("Token")] string token);

    /// <summary>
    /// Validates the order confirmation
    /// </summary>
    /// <param name="nst"></param>
    /// <param name="token"></param>
    /// <returns></returns>
    [Post("/appmainl?Method=ValidateConfirm_GS")]
    Task<ReturnItem<Dummy>> ValidateConfirm_GS([Header("NST")] string nst, [Header("Token")] string token);


    [Post("/appmainl?Method=GetCustomerSettings")]
    Task<ReturnItem<Notification>> GetCustomerSettings([Header("NST")] string nst, [Header("Token")] string token);

    [Post("/appmainl?Method=UpdateCustomerSettings")]
    Task<ReturnItem<Dummy>> UpdateCustomerSettings([Header("NST")] string nst, [Header("Token")] string token, [Body(BodySerializationMethod.Json)] Dictionary<string, bool> data);

    [Post("/appmainl?Method=UpdateCartCoupon")]
    Task<ReturnItem<Dummy>> UpdateCartCoupon([Header("NST")] string nst, [Header("Token")] string token, [Body(BodySerializationMethod.Json)] Dictionary<string, string> data);


    #region Product reviews
    [Post("/appmainl?Method=UpdateProductReview")]
    Task<ReturnItem<Dummy>> UpdateProductReview([Header("NST")] string nst, [Header("Token")] string token, [Body(BodySerializationMethod.Json)] Dictionary<string, string> data);

    [Post("/appmainl?Method=GetProductReviews")]
    Task<ReturnItem<ProductReviewModel>> GetProductReviews([Header("NST")] string nst, [Header("Token")] string token);
    #endregion


    [Post("/appmainl?Method=GetReferAFriend")]
    Task<ReturnItem<ReferAFriend>> GetReferAFriend([Header("NST")] string nst, [Header("Token")] string token);

    [Post("/appmainl?Method=UpdateSalesRepInfo_GS")]
    Task<ReturnItem<Dummy>> UpdateSalesRepInfo_GS([Header("NST")] string nst, [Header("Token")] string token, [Body(BodySerializationMethod.Json)] Dictionary<string, string> data);

    #region Social Login Boundaries
    [Post("/appmainl?Method=UpdateUnlinkSocialLogin")]
    Task<ReturnItem<Dummy>> UnlinkSocialAccounts([Header("NST")] string nst, [Header("Token")] string token, [Body(BodySerializationMethod.Json)] Dictionary<string, string> data, CancellationToken cancellationToken = default(CancellationToken));
    #endregion

    #region Survey

    [Post("/appmainl?Method=GetSurvey")]
    Task<ReturnItem<Survey>> GetSurvey([Header("NST")] string nst, [Header("Token")] string token, [Body(BodySerializationMethod.Json)] SurveyRequest data);
    
    [Post("/appmainl?Method=UpdateSurveyResults")]
    Task<ReturnItem<Dummy>> UpdateSurveyResults([Header("NST")] string nst, [Header("Token")] string token,[Body(BodySerializationMethod.Json)] SurveyResult data);
    #endregion
  }
}
