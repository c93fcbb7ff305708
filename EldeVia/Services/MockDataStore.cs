/*
 * Wraps a Refit-generated HTTP client for the IDataServices interface and implements that same
 * interface, so callers get the same methods with input guards, policy execution and error logging
 * added. Every method follows one path. It first checks that its NST header is non-blank, and also
 * its Token header and body where the method has them; a few methods skip the token check and a
 * few add a guest check. When a check fails it returns null without sending a request. Otherwise
 * it runs the matching client call inside the policy from PollyPolicy.GetDefaultPolicy, and a
 * Refit ApiException is logged through the crash service and turned into null, so callers see null
 * both for rejected input and for API errors.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using EldeVia.Models;
using System.Threading;
using EldeVia.Utils;
using Refit;
using EldeVia.Services.Crashes;
using EldeVia.Services.Api;

namespace EldeVia.Services
{
    /// <summary>
    /// Keeps no per-call state: its two readonly collaborators are set once in the constructor and
    /// shared by every call on the instance, and each public method resolves to either a ReturnItem
    /// of the requested model or null.
    /// </summary>
    public class MockDataStore : IDataServices
    {
        /// <summary>
        /// The Refit client that actually sends each request; every wrapper method below forwards
        /// its arguments, unchanged and in the same order, to the client method of the same name.
        /// </summary>
        readonly IDataServices _listingService;
        /// <summary>
        /// Receives each ApiException caught below, together with the username, the class label and
        /// a per-method label, just before the method gives up and returns null.
        /// </summary>
        readonly ICrashesService _crashesService;
        /// <summary>
        /// Builds both collaborators itself instead of taking them as parameters, so every new
        /// instance creates its own generated HTTP client and its own crash service.
        /// </summary>
        public MockDataStore()
        {
            // RestService.For generates the IDataServices implementation with Settings.API as its
            // base address, read once at construction; changing that setting later does not
            // redirect requests made through this instance's client.
            _listingService = RestService.For<IDataServices>(Settings.API);
            // Used only inside the catch blocks; a successful or guard-rejected call never touches
            // it.
            _crashesService = new CrashesService();
        }
        /// <summary>
        /// Requires a non-blank nst and token and a non-null data dictionary; an empty dictionary
        /// still passes and is sent. The caller's cancellation token is handed to ExecuteAsync,
        /// which passes it into the lambda as cat so the Refit call can observe it.
        /// </summary>
        public async Task<ReturnItem<SalesResponse>> GetSalesRepInfo_GS([Header("NST")] string nst, [Header("Token")] string token, [Body(BodySerializationMethod.Serialized)] Dictionary<string, string> data, CancellationToken cancellationToken = default(CancellationToken))
        {
            try
            {
                // IsNullOrWhiteSpace rejects null, "" and whitespace-only text alike, so a token
                // of "   " ends at the null return below and the server is never contacted.
                if (!string.IsNullOrWhiteSpace(token) && !string.IsNullOrWhiteSpace(nst) && data != null)
                {
#pragma warning disable 1998
                    // Uses Polly's ExecuteAsync overload that takes a Func<CancellationToken,
                    // Task<T>> plus a token; the awaited client result is returned directly,
                    // without inspecting the ReturnItem.
                    return await PollyPolicy.GetDefaultPolicy<SalesResponse>().ExecuteAsync(async cat => await _listingService.GetSalesRepInfo_GS(nst, token, data, cat), cancellationToken);
#pragma warning restore 1998
                }
                // Reached only when a guard fails; the caller cannot tell this null apart from the
                // one returned after an ApiException.
                return null;

            }
            catch (ApiException e)
            {
                // Refit raises ApiException when the server answers with a non-success status; the
                // ?? string.Empty fallback keeps LogError from receiving a null username when
                // nobody is signed in.
                _crashesService.LogError(e, Settings.Username ?? string.Empty, "MockDataStore", "GetSalesRepInfo_GS");

                // The exception is not rethrown, so a failed request reaches callers only as null.
                // Exceptions of other types, such as cancellation or transport failures, are not
                // caught here and propagate to the caller.
                return null;
            }
        }

        /// <summary>
        /// Sends no body, so only the two header values are validated; the caller's cancellation
        /// token reaches the request through the policy exactly as in GetSalesRepInfo_GS.
        /// </summary>
        public async Task<ReturnItem<Confirmation>> GetConfirmation_GS([Header("NST")] string nst, [Header("Token")] string token, CancellationToken cancellationToken = default(CancellationToken))
        {
            try
            {
                if (!string.IsNullOrWhiteSpace(token) && !string.IsNullOrWhiteSpace(nst))
                {
#pragma warning disable 1998
                    return await PollyPolicy.GetDefaultPolicy<Confirmation>().ExecuteAsync(async cat => await _listingService.GetConfirmation_GS(nst, token, cat), cancellationToken);
#pragma warning restore 1998
                }
                // Returned for a blank nst or token, before any policy or client work happens.
                return null;

            }
            catch (ApiException e)
            {
                // Same log shape as every other method: the exception, the username or empty text,
                // the class label and a method label.
                _crashesService.LogError(e, Settings.Username ?? string.Empty, "MockDataStore", "GetConfirmation_GS");

                return null;
            }
        }

        /// <summary>
        /// Takes no cancellation token, so it uses the parameterless ExecuteAsync overload; once
        /// the request is under way the caller has no way to cancel it.
        /// </summary>
        public async Task<ReturnItem<NavigationParam>> GetNavigation([Header("NST")] string nst, [Header("Token")] string token, [Body(BodySerializationMethod.Serialized)]Dictionary<string, string> data)
        {
            try
            {
                if (!string.IsNullOrWhiteSpace(token) && !string.IsNullOrWhiteSpace(nst) && data != null)
                {
#pragma warning disable 1998
                    // The lambda captures nst, token and data from the method, so whatever the
                    // policy does, each execution of the lambda sends those same values.
                    return await PollyPolicy.GetDefaultPolicy<NavigationParam>().ExecuteAsync(async () => await _listingService.GetNavigation(nst, token, data));
#pragma warning restore 1998
                }
                return null;

            }
            catch (ApiException e)
            {
                _crashesService.LogError(e, Settings.Username ?? string.Empty, "MockDataStore", "GetNavigation");

                return null;
            }
        }

        /// <summary>
        /// A non-null ReturnItem&lt;Dummy&gt; here only tells the caller that the guards passed and
        /// no ApiException occurred; the Dummy payload carries no data this code reads.
        /// </summary>
        public async Task<ReturnItem<Dummy>> UpdateCustomerDevice([Header("NST")] string nst, [Header("Token")] string token, [Body(BodySerializationMethod.Serialized)]Dictionary<string, string> data)
        {
            try
            {
                if (!string.IsNullOrWhiteSpace(token) && !string.IsNullOrWhiteSpace(nst) && data != null)
                {
                    return await PollyPolicy.GetDefaultPolicy<Dummy>().ExecuteAsync(async () => await _listingService.UpdateCustomerDevice(nst, token, data));
                }
                // A null data dictionary lands here even when both headers are valid.
                return null;

            }
            catch (ApiException e)
            {
                _crashesService.LogError(e, Settings.Username ?? string.Empty, "MockDataStore", "UpdateCustomerDevice");

                return null;
            }
        }

        /// <summary>
        /// Header and body guards match GetNavigation; the result type is ReturnItem&lt;Update&gt;,
        /// and null again covers both rejected input and a server error.
        /// </summary>
        public async Task<ReturnItem<Update>> CheckForUpdates([Header("NST")] string nst, [Header("Token")] string token, [Body(BodySerializationMethod.Serialized)]Dictionary<string, string> data)
        {
            try
            {
                if (!string.IsNullOrWhiteSpace(token) && !string.IsNullOrWhiteSpace(nst) && data != null)
                {
                    // The generic argument given to GetDefaultPolicy matches the model in this
                    // method's return type, so the policy and the awaited client call agree on
                    // ReturnItem<Update>.
                    return await PollyPolicy.GetDefaultPolicy<Update>().ExecuteAsync(async () => await _listingService.CheckForUpdates(nst, token, data));
                }
                return null;

            }
            catch (ApiException e)
            {
                _crashesService.LogError(e, Settings.Username ?? string.Empty, "MockDataStore", "CheckForUpdates");

                return null;
            }
        }

        /// <summary>
        /// The body is a RequestItems object rather than a dictionary; only the reference is
        /// checked for null, not any of its contents, before it is serialized and sent.
        /// </summary>
        public async Task<ReturnItem<DataListing>> GetItems([Header("NST")] string nst, [Header("Token")] string token, [Body(BodySerializationMethod.Serialized)]RequestItems data)
        {
            try
            {
                if (!string.IsNullOrWhiteSpace(token) && !string.IsNullOrWhiteSpace(nst) && data != null)
                {
                    // Refit serializes data with the client's configured content serializer
                    // because of the Serialized body method declared on the interface.
                    return await PollyPolicy.GetDefaultPolicy<DataListing>().ExecuteAsync(async () => await _listingService.GetItems(nst, token, data));
                }
                return null;

            }
            catch (ApiException e)
            {
                _crashesService.LogError(e, Settings.Username ?? string.Empty, "MockDataStore", "GetItems");

                return null;
            }
        }

        /// <summary>
        /// Shares the RequestItems body with GetItems but asks the client for a DataRecentListing,
        /// under a policy typed for that model.
        /// </summary>
        public async Task<ReturnItem<DataRecentListing>> GetRecentItems([Header("NST")] string nst, [Header("Token")] string token, [Body(BodySerializationMethod.Serialized)]RequestItems data)
        {
            try
            {
                if (!string.IsNullOrWhiteSpace(token) && !string.IsNullOrWhiteSpace(nst) && data != null)
                {
                    // Like the other parameterless-policy calls, this one awaits inside the
                    // lambda, so the exception, if any, surfaces at the outer await inside the try
                    // block and is caught below.
                    return await PollyPolicy.GetDefaultPolicy<DataRecentListing>().ExecuteAsync(async () => await _listingService.GetRecentItems(nst, token, data));
                }
                return null;

            }
            catch (ApiException e)
            {
                _crashesService.LogError(e, Settings.Username ?? string.Empty, "MockDataStore", "GetRecentItems");

                return null;
            }
        }

        /// <summary>
        /// Dictionary body with string values; an empty dictionary is non-null and is sent, while a
        /// null one is rejected without a request.
        /// </summary>
        public async Task<ReturnItem<PRINORASlider>> GetSlider([Header("NST")] string nst, [Header("Token")] string token, [Body(BodySerializationMethod.Serialized)]Dictionary<string, string> data)
        {
            try
            {
                if (!string.IsNullOrWhiteSpace(token) && !string.IsNullOrWhiteSpace(nst) && data != null)
                {
                    return await PollyPolicy.GetDefaultPolicy<PRINORASlider>().ExecuteAsync(async () => await _listingService.GetSlider(nst, token, data));
                }
                return null;

            }
            catch (ApiException e)
            {
                _crashesService.LogError(e, Settings.Username ?? string.Empty, "MockDataStore", "GetSlider");

                return null;
            }
        }

        /// <summary>
        /// The body's values are int?, so individual entries may carry null values; the guard looks
        /// only at the dictionary reference.
        /// </summary>
        public async Task<ReturnItem<ItemDetails>> GetItemDetails([Header("NST")] string nst, [Header("Token")] string token, [Body(BodySerializationMethod.Serialized)]Dictionary<string, int?> data)
        {
            try
            {
                if (!string.IsNullOrWhiteSpace(token) && !string.IsNullOrWhiteSpace(nst) && data != null)
                {
                    // The returned ReturnItem<ItemDetails> is exactly what the client produced;
                    // nothing here checks whether the item was found.
                    return await PollyPolicy.GetDefaultPolicy<ItemDetails>().ExecuteAsync(async () => await _listingService.GetItemDetails(nst, token, data));
                }
                return null;

            }
            catch (ApiException e)
            {
                _crashesService.LogError(e, Settings.Username ?? string.Empty, "MockDataStore", "GetItemDetails");

                return null;
            }
        }

        /// <summary>
        /// Same int? dictionary body and ItemDetails result as GetItemDetails, but forwarded to the
        /// client's GetItemDetails_GS method.
        /// </summary>
        public async Task<ReturnItem<ItemDetails>> GetItemDetails_GS([Header("NST")] string nst, [Header("Token")] string token, [Body(BodySerializationMethod.Serialized)]Dictionary<string, int?> data)
        {
            try
            {
                if (!string.IsNullOrWhiteSpace(token) && !string.IsNullOrWhiteSpace(nst) && data != null)
                {
                    return await PollyPolicy.GetDefaultPolicy<ItemDetails>().ExecuteAsync(async () => await _listingService.GetItemDetails_GS(nst, token, data));
                }
                return null;

            }
            catch (ApiException e)
            {
                // The label written to the crash log matches this method's name, which is how log
                // entries are told apart.
                _crashesService.LogError(e, Settings.Username ?? string.Empty, "MockDataStore", "GetItemDetails_GS");

                return null;
            }
        }

        /// <summary>
        /// Builds nothing itself: nst, token and the string dictionary are passed straight to the
        /// client's GetMenu under a MenuItem-typed policy.
        /// </summary>
        public async Task<ReturnItem<MenuItem>> GetMenu([Header("NST")] string nst, [Header("Token")] string token, [Body(BodySerializationMethod.Serialized)]Dictionary<string, string> data)
        {
            try
            {
                if (!string.IsNullOrWhiteSpace(token) && !string.IsNullOrWhiteSpace(nst) && data != null)
                {
                    return await PollyPolicy.GetDefaultPolicy<MenuItem>().ExecuteAsync(async () => await _listingService.GetMenu(nst, token, data));
                }
                return null;

            }
            catch (ApiException e)
            {
                _crashesService.LogError(e, Settings.Username ?? string.Empty, "MockDataStore", "GetMenu");

                return null;
            }
        }

        /// <summary>
        /// Header-only call with a cancellation token whose default is CancellationToken.None;
        /// callers that omit it get a request that cannot be cancelled.
        /// </summary>
        public async Task<ReturnItem<LoginOptions>> GetLoginOptions([Header("NST")] string nst, [Header("Token")] string token, CancellationToken cancellationToken = default(CancellationToken))
        {
            try
            {
                if (!string.IsNullOrWhiteSpace(token) && !string.IsNullOrWhiteSpace(nst))
                {
                    // The lambda body continues onto the next line; it still receives the
                    // policy-supplied token as cat and passes it on as the client call's last
                    // argument.
                    return await PollyPolicy.GetDefaultPolicy<LoginOptions>().ExecuteAsync(async cat =>
#pragma warning disable 1998
                        await _listingService.GetLoginOptions(nst, token, cat), cancellationToken);
#pragma warning restore 1998
                }
                return null;

            }
            catch (ApiException e)
            {
               // Logged and converted to null like the other methods.
               _crashesService.LogError(e, Settings.Username ?? string.Empty, "MockDataStore", "GetLoginOptions");

                return null;
            }
        }

        /// <summary>
        /// Returns ReturnItem&lt;TileItem&gt;; the guard order is token, then nst, then data, and
        /// short-circuiting means later checks are skipped once one fails.
        /// </summary>
        public async Task<ReturnItem<TileItem>> GetTiles([Header("NST")] string nst, [Header("Token")] string token, [Body(BodySerializationMethod.Serialized)]Dictionary<string, string> data)
        {
            try
            {
                if (!string.IsNullOrWhiteSpace(token) && !string.IsNullOrWhiteSpace(nst) && data != null)
                {
                    return await PollyPolicy.GetDefaultPolicy<TileItem>().ExecuteAsync(async () => await _listingService.GetTiles(nst, token, data));
                }
                return null;

            }
            catch (ApiException e)
            {
                _crashesService.LogError(e, Settings.Username ?? string.Empty, "MockDataStore", "GetTiles");

                return null;
            }
        }

        /// <summary>
        /// Header-only request: with no body there is nothing to null-check beyond the two strings,
        /// and no cancellation token is accepted.
        /// </summary>
        public async Task<ReturnItem<DataCategory>> GetCategories([Header("NST")] string nst, [Header("Token")] string token)
        {
            try
            {
                if (!string.IsNullOrWhiteSpace(token) && !string.IsNullOrWhiteSpace(nst))
                {
                    // Executes through a policy typed for DataCategory; the awaited ReturnItem is
                    // handed back untouched.
                    return await PollyPolicy.GetDefaultPolicy<DataCategory>().ExecuteAsync(async () => await _listingService.GetCategories(nst, token));
                }
                return null;

            }
            catch (ApiException e)
            {
                _crashesService.LogError(e, Settings.Username ?? string.Empty, "MockDataStore", "GetCategories");

                return null;
            }
        }

        /// <summary>
        /// Reads the cart using only the two header values; a blank token returns null without
        /// contacting the server.
        /// </summary>
        public async Task<ReturnItem<CartItems>> GetCart([Header("NST")] string nst, [Header("Token")] string token)
        {
            try
            {
                if (!string.IsNullOrWhiteSpace(token) && !string.IsNullOrWhiteSpace(nst))
                {
                    // Any ApiException thrown inside this lambda escapes ExecuteAsync and is
                    // caught by the catch clause of this method.
                    return await PollyPolicy.GetDefaultPolicy<CartItems>().ExecuteAsync(async () => await _listingService.GetCart(nst, token));
                }
                return null;

            }
            catch (ApiException e)
            {
                _crashesService.LogError(e, Settings.Username ?? string.Empty, "MockDataStore", "GetCart");

                return null;
            }
        }

        /// <summary>
        /// Same header-only shape and CartItems result as GetCart, routed to the client's
        /// GetCart_GS method.
        /// </summary>
        public async Task<ReturnItem<CartItems>> GetCart_GS([Header("NST")] string nst, [Header("Token")] string token)
        {
            try
            {
                if (!string.IsNullOrWhiteSpace(token) && !string.IsNullOrWhiteSpace(nst))
                {
                    return await PollyPolicy.GetDefaultPolicy<CartItems>().ExecuteAsync(async () => await _listingService.GetCart_GS(nst, token));
                }
                return null;

            }
            catch (ApiException e)
            {
                _crashesService.LogError(e, Settings.Username ?? string.Empty, "MockDataStore", "GetCart_GS");

                return null;
            }
        }

        /// <summary>
        /// Sends a string dictionary and returns ReturnItem&lt;UpdateCartConfirmation&gt;; the
        /// wrapper does not look at the dictionary's keys or values.
        /// </summary>
        public async Task<ReturnItem<UpdateCartConfirmation>> UpdateCart([Header("NST")] string nst, [Header("Token")] string token, [Body(BodySerializationMethod.Serialized)]Dictionary<string, string> data)
        {
            try
            {
                if (!string.IsNullOrWhiteSpace(token) && !string.IsNullOrWhiteSpace(nst) && data != null)
                {
                    // The policy is typed for UpdateCartConfirmation so its result type lines up
                    // with this method's declared return.
                    return await PollyPolicy.GetDefaultPolicy<UpdateCartConfirmation>().ExecuteAsync(async () => await _listingService.UpdateCart(nst, token, data));
                }
                return null;

            }
            catch (ApiException e)
            {
                _crashesService.LogError(e, Settings.Username ?? string.Empty, "MockDataStore", "UpdateCart");

                return null;
            }
        }

        /// <summary>
        /// Mirrors UpdateCart, including its result type, but calls UpdateCart_GS on the client.
        /// </summary>
        public async Task<ReturnItem<UpdateCartConfirmation>> UpdateCart_GS([Header("NST")] string nst, [Header("Token")] string token, [Body(BodySerializationMethod.Serialized)]Dictionary<string, string> data)
        {
            try
            {
                if (!string.IsNullOrWhiteSpace(token) && !string.IsNullOrWhiteSpace(nst) && data != null)
                {
                    return await PollyPolicy.GetDefaultPolicy<UpdateCartConfirmation>().ExecuteAsync(async () => await _listingService.UpdateCart_GS(nst, token, data));
                }
                return null;

            }
            catch (ApiException e)
            {
                _crashesService.LogError(e, Settings.Username ?? string.Empty, "MockDataStore", "UpdateCart_GS");

                return null;
            }
        }

        /// <summary>
        /// Header-only fetch; unlike UpdatePushNotifications it does not consult Settings.IsGuest,
        /// so guest sessions may still call it.
        /// </summary>
        public async Task<ReturnItem<PushNotification>> GetPushNotifications([Header("NST")] string nst, [Header("Token")] string token)
        {
            try
            {
                if (!string.IsNullOrWhiteSpace(token) && !string.IsNullOrWhiteSpace(nst))
                {
                    // The result is whatever the client returned for the PushNotification model.
                    return await PollyPolicy.GetDefaultPolicy<PushNotification>().ExecuteAsync(async () => await _listingService.GetPushNotifications(nst, token));
                }
                return null;

            }
            catch (ApiException e)
            {
                _crashesService.LogError(e, Settings.Username ?? string.Empty, "MockDataStore", "GetPushNotifications");

                return null;
            }
        }

        /// <summary>
        /// Adds a guest check in front of the usual guards: with Settings.IsGuest true it returns
        /// null at once, whatever the headers and body hold. The body is an RPNotification object,
        /// checked only for null.
        /// </summary>
        public async Task<ReturnItem<Dummy>> UpdatePushNotifications([Header("NST")] string nst, [Header("Token")] string token, [Body(BodySerializationMethod.Serialized)]RPNotification data)
        {
            try
            {
                // IsGuest is evaluated first, so for a guest none of the string checks run.
                if (!Settings.IsGuest && !string.IsNullOrWhiteSpace(token) && !string.IsNullOrWhiteSpace(nst) && data != null)
                {
                    return await PollyPolicy.GetDefaultPolicy<Dummy>().ExecuteAsync(async () => await _listingService.UpdatePushNotifications(nst, token, data));
                }
                return null;

            }
            catch (ApiException e)
            {
                _crashesService.LogError(e, Settings.Username ?? string.Empty, "MockDataStore", "UpdatePushNotifications");

                return null;
            }
        }

        /// <summary>
        /// Needs no token: only nst and data are validated. The Content-Type value ct is forwarded
        /// as given, so a null or blank ct is not rejected here.
        /// </summary>
        public async Task<ReturnItem<User>> ForgotPassword([Header("NST")] string nst, [Header("Content-Type")] string ct, [Body(BodySerializationMethod.Serialized)]Dictionary<string, string> data, CancellationToken cancellationToken = default(CancellationToken))
        {
            try
            {
                if (!string.IsNullOrWhiteSpace(nst) && data != null)
                {
#pragma warning disable 1998
                    // Passes ct through to the client as the Content-Type header argument, and the
                    // caller's cancellation token through the policy as cat.
                    return await PollyPolicy.GetDefaultPolicy<User>().ExecuteAsync(async cat => await _listingService.ForgotPassword(nst, ct, data, cat), cancellationToken);
#pragma warning restore 1998
                }
                return null;

            }
            catch (ApiException e)
            {
                _crashesService.LogError(e, Settings.Username ?? string.Empty, "MockDataStore", "ForgotPassword");

                return null;
            }
        }

        /// <summary>
        /// Unlike ForgotPassword this one also requires a non-blank token; ct is still forwarded
        /// unchecked.
        /// </summary>
        public async Task<ReturnItem<User>> UpdateEmail([Header("NST")] string nst, [Header("Token")] string token, [Header("Content-Type")] string ct, [Body(BodySerializationMethod.Serialized)]Dictionary<string, string> data, CancellationToken cancellationToken = default(CancellationToken))
        {
            try
            {
                // Checks nst before token here; because the conditions are joined with &&, their
                // order does not change the outcome.
                if (!string.IsNullOrWhiteSpace(nst) && !string.IsNullOrWhiteSpace(token) &&  data != null)
                {
#pragma warning disable 1998
                    return await PollyPolicy.GetDefaultPolicy<User>().ExecuteAsync(async cat => await _listingService.UpdateEmail(nst, token, ct, data, cat), cancellationToken);
#pragma warning restore 1998
                }
                return null;

            }
            catch (ApiException e)
            {
                _crashesService.LogError(e, Settings.Username ?? string.Empty, "MockDataStore", "UpdateEmail");

                return null;
            }
        }

        /// <summary>
        /// Token-free like LogIn: nst and data are checked, while ct and the DeviceId value di are
        /// forwarded without validation.
        /// </summary>
        public async Task<ReturnItem<User>> ResetPassword([Header("NST")] string nst, [Header("Content-Type")] string ct, [Header("DeviceId")] string di, [Body(BodySerializationMethod.Serialized)]Dictionary<string, string> data, CancellationToken cancellationToken = default(CancellationToken))
        {
            try
            {
                if (!string.IsNullOrWhiteSpace(nst) && data != null)
                {
#pragma warning disable 1998
                    // Both ct and di reach the client in the same positions they have in this
                    // method's signature.
                    return await PollyPolicy.GetDefaultPolicy<User>().ExecuteAsync(async cat => await _listingService.ResetPassword(nst, ct, di, data, cat), cancellationToken);
#pragma warning restore 1998
                }
                return null;

            }
            catch (ApiException e)
            {
                _crashesService.LogError(e, Settings.Username ?? string.Empty, "MockDataStore", "LogIn");

                return null;
            }
        }

        /// <summary>
        /// Sign-in call that needs no session token; for a non-blank nst and non-null data it sends
        /// ct, di and the dictionary and returns ReturnItem&lt;User&gt;.
        /// </summary>
        public async Task<ReturnItem<User>> LogIn([Header("NST")] string nst, [Header("Content-Type")] string ct, [Header("DeviceId")] string di, [Body(BodySerializationMethod.Serialized)]Dictionary<string, string> data, CancellationToken cancellationToken = default(CancellationToken))
        {
            try
            {
                if (!string.IsNullOrWhiteSpace(nst) && data != null)
                {
#pragma warning disable 1998
                    // A rejected sign-in that the server reports with a non-success status ends as
                    // ApiException and therefore as a null result, not as an exception to the
                    // caller.
                    return await PollyPolicy.GetDefaultPolicy<User>().ExecuteAsync(async cat => await _listingService.LogIn(nst, ct, di, data, cat), cancellationToken);
#pragma warning restore 1998
                }
                return null;

            }
            catch (ApiException e)
            {
                _crashesService.LogError(e, Settings.Username ?? string.Empty, "MockDataStore", "LogIn");

                return null;
            }
        }

        /// <summary>
        /// Same guards and header set as LogIn, forwarded to the client's SocialLogIn with the
        /// caller's cancellation token.
        /// </summary>
        public async Task<ReturnItem<User>> SocialLogIn([Header("NST")] string nst, [Header("Content-Type")] string ct, [Header("DeviceId")] string di, [Body(BodySerializationMethod.Serialized)]Dictionary<string, string> data, CancellationToken cancellationToken = default(CancellationToken))
        {
            try
            {
                if (!string.IsNullOrWhiteSpace(nst) && data != null)
                {
#pragma warning disable 1998
                    return await PollyPolicy.GetDefaultPolicy<User>().ExecuteAsync(async cat => await _listingService.SocialLogIn(nst, ct, di, data, cat), cancellationToken);
#pragma warning restore 1998
                }
                return null;

            }
            catch (ApiException e)
            {
                _crashesService.LogError(e, Settings.Username ?? string.Empty, "MockDataStore", "LogIn");

                return null;
            }
        }

        /// <summary>
        /// Registration without a token: only nst and the data dictionary are required, and ct goes
        /// through as supplied.
        /// </summary>
        public async Task<ReturnItem<User>> Register([Header("NST")] string nst, [Header("Content-Type")] string ct, [Body(BodySerializationMethod.Serialized)]Dictionary<string, string> data, CancellationToken cancellationToken = default(CancellationToken))
        {
            try
            {
                if (!string.IsNullOrWhiteSpace(nst) && data != null)
                {
#pragma warning disable 1998
                    // The User result comes straight from the client; no field of the ReturnItem
                    // is inspected before it is returned.
                    return await PollyPolicy.GetDefaultPolicy<User>().ExecuteAsync(async cat => await _listingService.Register(nst, ct, data, cat), cancellationToken);
#pragma warning restore 1998
                }
                return null;

            }
            catch (ApiException e)
            {
                _crashesService.LogError(e, Settings.Username ?? string.Empty, "MockDataStore", "Register");

                return null;
            }
        }

        /// <summary>
        /// Same token-free guards as Register, calling SocialRegister on the client instead.
        /// </summary>
        public async Task<ReturnItem<User>> SocialRegister([Header("NST")] string nst, [Header("Content-Type")] string ct, [Body(BodySerializationMethod.Serialized)]Dictionary<string, string> data, CancellationToken cancellationToken = default(CancellationToken))
        {
            try
            {
                if (!string.IsNullOrWhiteSpace(nst) && data != null)
                {
#pragma warning disable 1998
                    return await PollyPolicy.GetDefaultPolicy<User>().ExecuteAsync(async cat => await _listingService.SocialRegister(nst, ct, data, cat), cancellationToken);
#pragma warning restore 1998
                }
                return null;

            }
            catch (ApiException e)
            {
                _crashesService.LogError(e, Settings.Username ?? string.Empty, "MockDataStore", "Register");

                return null;
            }
        }

        /// <summary>
        /// Returns ReturnItem&lt;User&gt; and, like Register, requires only nst and a non-null
        /// dictionary; no token is checked.
        /// </summary>
        public async Task<ReturnItem<User>> CheckZipcode([Header("NST")] string nst, [Header("Content-Type")] string ct, [Body(BodySerializationMethod.Serialized)]Dictionary<string, string> data, CancellationToken cancellationToken = default(CancellationToken))
        {
            try
            {
                if (!string.IsNullOrWhiteSpace(nst) && data != null)
                {
#pragma warning disable 1998
                    return await PollyPolicy.GetDefaultPolicy<User>().ExecuteAsync(async cat => await _listingService.CheckZipcode(nst, ct, data, cat), cancellationToken);
#pragma warning restore 1998
                }
                return null;

            }
            catch (ApiException e)
            {
                _crashesService.LogError(e, Settings.Username ?? string.Empty, "MockDataStore", "Register");

                return null;
            }
        }

        /// <summary>
        /// Needs a non-blank token as well as nst and data; ct is forwarded unchecked, and the
        /// cancellation token is threaded through the policy.
        /// </summary>
        public async Task<ReturnItem<User>> UpdatePaymentInfo([Header("NST")] string nst, [Header("Token")] string token, [Header("Content-Type")] string ct, [Body(BodySerializationMethod.Serialized)]Dictionary<string, string> data, CancellationToken cancellationToken = default(CancellationToken))
        {
            try
            {
                if (!string.IsNullOrWhiteSpace(token) && !string.IsNullOrWhiteSpace(nst) && data != null)
                {
#pragma warning disable 1998
                    // The argument order here is nst, token, ct, data, then cat, matching the
                    // client's UpdatePaymentInfo.
                    return await PollyPolicy.GetDefaultPolicy<User>().ExecuteAsync(async cat => await _listingService.UpdatePaymentInfo(nst, token, ct, data, cat), cancellationToken);
#pragma warning restore 1998
                }
                return null;

            }
            catch (ApiException e)
            {
                _crashesService.LogError(e, Settings.Username ?? string.Empty, "MockDataStore", "UpdatePaymentInfo");

                return null;
            }
        }

        /// <summary>
        /// Header-only request for a ContactUs model; blank headers give null without a request.
        /// </summary>
        public async Task<ReturnItem<ContactUs>> GetContactUs([Header("NST")] string nst, [Header("Token")] string token)
        {
            try
            {
                if (!string.IsNullOrWhiteSpace(token) && !string.IsNullOrWhiteSpace(nst))
                {
                    return await PollyPolicy.GetDefaultPolicy<ContactUs>().ExecuteAsync(async () => await _listingService.GetContactUs(nst, token));
                }
                return null;

            }
            catch (ApiException e)
            {
                _crashesService.LogError(e, Settings.Username ?? string.Empty, "MockDataStore", "GetContactUs");

                return null;
            }
        }

        /// <summary>
        /// Header-only, no cancellation token; the PaymentInfo result is passed back as the client
        /// returned it.
        /// </summary>
        public async Task<ReturnItem<PaymentInfo>> GetPaymentInfo([Header("NST")] string nst, [Header("Token")] string token)
        {
            try
            {
                if (!string.IsNullOrWhiteSpace(token) && !string.IsNullOrWhiteSpace(nst))
                {
                    return await PollyPolicy.GetDefaultPolicy<PaymentInfo>().ExecuteAsync(async () => await _listingService.GetPaymentInfo(nst, token));
                }
                return null;

            }
            catch (ApiException e)
            {
                _crashesService.LogError(e, Settings.Username ?? string.Empty, "MockDataStore", "GetPaymentInfo");

                return null;
            }
        }


        /// <summary>
        /// Unlike most token-taking methods, cancellationToken has no default value, so every
        /// caller must supply one; CancellationToken.None gives a call that cannot be cancelled.
        /// </summary>
        public async Task<ReturnItem<CustomerInfo>> GetCustomerInfo([Header("NST")] string nst, [Header("Token")] string token, CancellationToken cancellationToken)
        {
            try
            {
                if (!string.IsNullOrWhiteSpace(token) && !string.IsNullOrWhiteSpace(nst))
                {
#pragma warning disable 1998
                    // The supplied token flows through ExecuteAsync into the lambda as cat and on
                    // into the client call.
                    return await PollyPolicy.GetDefaultPolicy<CustomerInfo>().ExecuteAsync(async cat => await _listingService.GetCustomerInfo(nst, token, cat), cancellationToken);
#pragma warning restore 1998
                }
                return null;

            }
            catch (ApiException e)
            {
                _crashesService.LogError(e, Settings.Username ?? string.Empty, "MockDataStore", "GetCustomerInfo");

                return null;
            }
        }

        /// <summary>
        /// Also demands an explicit cancellation token, and additionally a non-null data dictionary
        /// before anything is sent.
        /// </summary>
        public async Task<ReturnItem<CustomerInfo>> UpdateCustomerInfo([Header("NST")] string nst, [Header("Token")] string token, [Body(BodySerializationMethod.Serialized)]Dictionary<string, string> data, CancellationToken cancellationToken)
        {
            try
            {
                if (!string.IsNullOrWhiteSpace(token) && !string.IsNullOrWhiteSpace(nst) && data != null)
                {
#pragma warning disable 1998
                    // Returns the client's ReturnItem<CustomerInfo>, the same model type that
                    // GetCustomerInfo reads.
                    return await PollyPolicy.GetDefaultPolicy<CustomerInfo>().ExecuteAsync(async cat => await _listingService.UpdateCustomerInfo(nst, token, data, cat), cancellationToken);
#pragma warning restore 1998
                }
                return null;

            }
            catch (ApiException e)
            {
                _crashesService.LogError(e, Settings.Username ?? string.Empty, "MockDataStore", "UpdateCustomerInfo");

                return null;
            }
        }

        /// <summary>
        /// Sends a string dictionary to the client's GetOrderHistory; an empty but non-null
        /// dictionary passes the guard.
        /// </summary>
        public async Task<ReturnItem<OrderHistory>> GetOrderHistory([Header("NST")] string nst, [Header("Token")] string token, [Body(BodySerializationMethod.Serialized)]Dictionary<string, string> data)
        {
            try
            {
                if (!string.IsNullOrWhiteSpace(token) && !string.IsNullOrWhiteSpace(nst) && data != null)
                {
                    return await PollyPolicy.GetDefaultPolicy<OrderHistory>().ExecuteAsync(async () => await _listingService.GetOrderHistory(nst, token, data));
                }
                return null;

            }
            catch (ApiException e)
            {
                _crashesService.LogError(e, Settings.Username ?? string.Empty, "MockDataStore", "GetOrderHistory");

                return null;
            }
        }

        /// <summary>
        /// Same guards as GetOrderHistory but returns an OrderHistoryDetails model from the client
        /// call of that name.
        /// </summary>
        public async Task<ReturnItem<OrderHistoryDetails>> GetOrderHistoryDetails([Header("NST")] string nst, [Header("Token")] string token, [Body(BodySerializationMethod.Serialized)]Dictionary<string, string> data)
        {
            try
            {
                if (!string.IsNullOrWhiteSpace(token) && !string.IsNullOrWhiteSpace(nst) && data != null)
                {
                    return await PollyPolicy.GetDefaultPolicy<OrderHistoryDetails>().ExecuteAsync(async () => await _listingService.GetOrderHistoryDetails(nst, token, data));
                }
                return null;

            }
            catch (ApiException e)
            {
                _crashesService.LogError(e, Settings.Username ?? string.Empty, "MockDataStore", "GetOrderHistoryDetails");

                return null;
            }
        }

        /// <summary>
        /// Header-only call whose result is ReturnItem&lt;Dummy&gt;, so only null versus non-null
        /// carries meaning in this code.
        /// </summary>
        public async Task<ReturnItem<Dummy>> GetCustomerStatus([Header("NST")] string nst, [Header("Token")] string token)
        {
            try
            {
                if (!string.IsNullOrWhiteSpace(token) && !string.IsNullOrWhiteSpace(nst))
                {
                    return await PollyPolicy.GetDefaultPolicy<Dummy>().ExecuteAsync(async () => await _listingService.GetCustomerStatus(nst, token));
                }
                return null;

            }
            catch (ApiException e)
            {
                _crashesService.LogError(e, Settings.Username ?? string.Empty, "MockDataStore", "GetCustomerStatus");

                return null;
            }
        }

        /// <summary>
        /// Header-only fetch of SkipItem data; blank nst or token returns null without a request.
        /// </summary>
        public async Task<ReturnItem<SkipItem>> GetDeliverySkips([Header("NST")] string nst, [Header("Token")] string token)
        {
            try
            {
                if (!string.IsNullOrWhiteSpace(token) && !string.IsNullOrWhiteSpace(nst))
                {
                    return await PollyPolicy.GetDefaultPolicy<SkipItem>().ExecuteAsync(async () => await _listingService.GetDeliverySkips(nst, token));
                }
                return null;

            }
            catch (ApiException e)
            {
                _crashesService.LogError(e, Settings.Username ?? string.Empty, "MockDataStore", "GetDeliverySkips");

                return null;
            }
        }

        /// <summary>
        /// Write counterpart to GetDeliverySkips: needs both headers and a non-null dictionary, and
        /// returns ReturnItem&lt;Dummy&gt;.
        /// </summary>
        public async Task<ReturnItem<Dummy>> UpdateDeliverySkips([Header("NST")] string nst, [Header("Token")] string token, [Body(BodySerializationMethod.Serialized)]Dictionary<string, string> data)
        {
            try
            {
                if (!string.IsNullOrWhiteSpace(token) && !string.IsNullOrWhiteSpace(nst) && data != null)
                {
                    return await PollyPolicy.GetDefaultPolicy<Dummy>().ExecuteAsync(async () => await _listingService.UpdateDeliverySkips(nst, token, data));
                }
                return null;

            }
            catch (ApiException e)
            {
                _crashesService.LogError(e, Settings.Username ?? string.Empty, "MockDataStore", "UpdateDeliverySkips");

                return null;
            }
        }

        /// <summary>
        /// Takes an optional cancellation token and hands it through the policy to the client,
        /// unlike the other Dummy-returning update calls without a token parameter.
        /// </summary>
        public async Task<ReturnItem<Dummy>> UpdateDeliveryInfo_GS([Header("NST")] string nst, [Header("Token")] string token, [Body(BodySerializationMethod.Serialized)]Dictionary<string, string> data, CancellationToken cancellationToken = default(CancellationToken))
        {
            try
            {
                if (!string.IsNullOrWhiteSpace(token) && !string.IsNullOrWhiteSpace(nst) && data != null)
                {
#pragma warning disable 1998
                    // cat is the token the policy passes in, which comes from the caller's
                    // cancellationToken.
                    return await PollyPolicy.GetDefaultPolicy<Dummy>().ExecuteAsync(async cat => await _listingService.UpdateDeliveryInfo_GS(nst, token, data, cat), cancellationToken);
#pragma warning restore 1998
                }
                return null;

            }
            catch (ApiException e)
            {
                _crashesService.LogError(e, Settings.Username ?? string.Empty, "MockDataStore", "UpdateDeliveryInfo_GS");

                return null;
            }
        }

        /// <summary>
        /// Header-only; despite the delivery wording in the name, its result type is
        /// ReturnItem&lt;CustomerInfo&gt;.
        /// </summary>
        public async Task<ReturnItem<CustomerInfo>> GetDeliveryInfo_GS([Header("NST")] string nst, [Header("Token")] string token)
        {
            try
            {
                if (!string.IsNullOrWhiteSpace(token) && !string.IsNullOrWhiteSpace(nst))
                {
                    return await PollyPolicy.GetDefaultPolicy<CustomerInfo>().ExecuteAsync(async () => await _listingService.GetDeliveryInfo_GS(nst, token));
                }
                return null;

            }
            catch (ApiException e)
            {
                _crashesService.LogError(e, Settings.Username ?? string.Empty, "MockDataStore", "GetDeliveryInfo_GS");

                return null;
            }
        }

        /// <summary>
        /// Sends only the two headers and returns ReturnItem&lt;Dummy&gt;; there is no body to
        /// validate.
        /// </summary>
        public async Task<ReturnItem<Dummy>> UpdateConfirm_GS([Header("NST")] string nst, [Header("Token")] string token)
        {
            try
            {
                if (!string.IsNullOrWhiteSpace(token) && !string.IsNullOrWhiteSpace(nst))
                {
                    return await PollyPolicy.GetDefaultPolicy<Dummy>().ExecuteAsync(async () => await _listingService.UpdateConfirm_GS(nst, token));
                }
                return null;

            }
            catch (ApiException e)
            {
                _crashesService.LogError(e, Settings.Username ?? string.Empty, "MockDataStore", "UpdateConfirm_GS");

                return null;
            }
        }

        /// <summary>
        /// Same header-only, Dummy-returning shape as UpdateConfirm_GS, calling
        /// UpdateCartCheckout_GS on the client.
        /// </summary>
        public async Task<ReturnItem<Dummy>> UpdateCartCheckout_GS([Header("NST")] string nst, [Header("Token")] string token)
        {
            try
            {
                if (!string.IsNullOrWhiteSpace(token) && !string.IsNullOrWhiteSpace(nst))
                {
                    return await PollyPolicy.GetDefaultPolicy<Dummy>().ExecuteAsync(async () => await _listingService.UpdateCartCheckout_GS(nst, token));
                }
                return null;

            }
            catch (ApiException e)
            {
                _crashesService.LogError(e, Settings.Username ?? string.Empty, "MockDataStore", "UpdateCartCheckout_GS");

                return null;
            }
        }

        /// <summary>
        /// Header-only call; null means either a blank header or an ApiException from the client.
        /// </summary>
        public async Task<ReturnItem<Dummy>> ValidateConfirm_GS([Header("NST")] string nst, [Header("Token")] string token)
        {
            try
            {
                if (!string.IsNullOrWhiteSpace(token) && !string.IsNullOrWhiteSpace(nst))
                {
                    return await PollyPolicy.GetDefaultPolicy<Dummy>().ExecuteAsync(async () => await _listingService.ValidateConfirm_GS(nst, token));
                }
                return null;

            }
            catch (ApiException e)
            {
                _crashesService.LogError(e, Settings.Username ?? string.Empty, "MockDataStore", "ValidateConfirm_GS");

                return null;
            }
        }

        /// <summary>
        /// Header-only read whose result model is Notification; it is the read side of
        /// UpdateCustomerSettings.
        /// </summary>
        public async Task<ReturnItem<Notification>> GetCustomerSettings([Header("NST")] string nst, [Header("Token")] string token)
        {
            try
            {
                if (!string.IsNullOrWhiteSpace(token) && !string.IsNullOrWhiteSpace(nst))
                {
                    return await PollyPolicy.GetDefaultPolicy<Notification>().ExecuteAsync(async () => await _listingService.GetCustomerSettings(nst, token));
                }
                return null;

            }
            catch (ApiException e)
            {
                _crashesService.LogError(e, Settings.Username ?? string.Empty, "MockDataStore", "GetCustomerSettings");

                return null;
            }
        }

        /// <summary>
        /// The body is a Dictionary&lt;string, bool&gt;; only the reference is null-checked, so an
        /// empty dictionary is still sent.
        /// </summary>
        public async Task<ReturnItem<Dummy>> UpdateCustomerSettings([Header("NST")] string nst, [Header("Token")] string token, [Body(BodySerializationMethod.Serialized)]Dictionary<string, bool> data)
        {
            try
            {
                if (!string.IsNullOrWhiteSpace(token) && !string.IsNullOrWhiteSpace(nst) && data != null)
                {
                    return await PollyPolicy.GetDefaultPolicy<Dummy>().ExecuteAsync(async () => await _listingService.UpdateCustomerSettings(nst, token, data));
                }
                return null;

            }
            catch (ApiException e)
            {
                _crashesService.LogError(e, Settings.Username ?? string.Empty, "MockDataStore", "UpdateCustomerSettings");

                return null;
            }
        }

        /// <summary>
        /// Sends a string dictionary and returns ReturnItem&lt;Dummy&gt;; the wrapper does not
        /// inspect the dictionary's contents.
        /// </summary>
        public async Task<ReturnItem<Dummy>> UpdateCartCoupon([Header("NST")] string nst, [Header("Token")] string token, [Body(BodySerializationMethod.Serialized)]Dictionary<string, string> data)
        {
            try
            {
                if (!string.IsNullOrWhiteSpace(token) && !string.IsNullOrWhiteSpace(nst) && data != null)
                {
                    return await PollyPolicy.GetDefaultPolicy<Dummy>().ExecuteAsync(async () => await _listingService.UpdateCartCoupon(nst, token, data));
                }
                return null;

            }
            catch (ApiException e)
            {
                _crashesService.LogError(e, Settings.Username ?? string.Empty, "MockDataStore", "UpdateCartCoupon");

                return null;
            }
        }

        /// <summary>
        /// Same guards and Dummy result as UpdateCartCoupon, routed to the client's
        /// UpdateProductReview.
        /// </summary>
        public async Task<ReturnItem<Dummy>> UpdateProductReview([Header("NST")] string nst, [Header("Token")] string token, [Body(BodySerializationMethod.Serialized)]Dictionary<string, string> data)
        {
            try
            {
                if (!string.IsNullOrWhiteSpace(token) && !string.IsNullOrWhiteSpace(nst) && data != null)
                {
                    return await PollyPolicy.GetDefaultPolicy<Dummy>().ExecuteAsync(async () => await _listingService.UpdateProductReview(nst, token, data));
                }
                return null;

            }
            catch (ApiException e)
            {
                _crashesService.LogError(e, Settings.Username ?? string.Empty, "MockDataStore", "UpdateProductReview");

                return null;
            }
        }

        /// <summary>
        /// Header-only read of a ProductReviewModel; no body and no cancellation token.
        /// </summary>
        public async Task<ReturnItem<ProductReviewModel>> GetProductReviews([Header("NST")] string nst, [Header("Token")] string token)
        {
            try
            {
                if (!string.IsNullOrWhiteSpace(token) && !string.IsNullOrWhiteSpace(nst))
                {
                    return await PollyPolicy.GetDefaultPolicy<ProductReviewModel>().ExecuteAsync(async () => await _listingService.GetProductReviews(nst, token));
                }
                return null;

            }
            catch (ApiException e)
            {
                _crashesService.LogError(e, Settings.Username ?? string.Empty, "MockDataStore", "GetProductReviews");

                return null;
            }
        }

        /// <summary>
        /// Header-only read returning ReturnItem&lt;ReferAFriend&gt;, or null for blank headers or
        /// an ApiException.
        /// </summary>
        public async Task<ReturnItem<ReferAFriend>> GetReferAFriend([Header("NST")] string nst, [Header("Token")] string token)
        {
            try
            {
                if (!string.IsNullOrWhiteSpace(token) && !string.IsNullOrWhiteSpace(nst))
                {
                    return await PollyPolicy.GetDefaultPolicy<ReferAFriend>().ExecuteAsync(async () => await _listingService.GetReferAFriend(nst, token));
                }
                return null;

            }
            catch (ApiException e)
            {
                _crashesService.LogError(e, Settings.Username ?? string.Empty, "MockDataStore", "GetReferAFriend");

                return null;
            }
        }

        /// <summary>
        /// Needs both headers and a non-null dictionary; returns ReturnItem&lt;Dummy&gt; from the
        /// client's UpdateSalesRepInfo_GS.
        /// </summary>
        public async Task<ReturnItem<Dummy>> UpdateSalesRepInfo_GS([Header("NST")] string nst, [Header("Token")] string token, [Body(BodySerializationMethod.Serialized)]Dictionary<string, string> data)
        {
            try
            {
                if (!string.IsNullOrWhiteSpace(token) && !string.IsNullOrWhiteSpace(nst) && data != null)
                {
                    return await PollyPolicy.GetDefaultPolicy<Dummy>().ExecuteAsync(async () => await _listingService.UpdateSalesRepInfo_GS(nst, token, data));
                }
                return null;

            }
            catch (ApiException e)
            {
                _crashesService.LogError(e, Settings.Username ?? string.Empty, "MockDataStore", "UpdateSalesRepInfo_GS");

                return null;
            }
        }

        /// <summary>
        /// Needs both headers and a non-null dictionary, and threads the optional cancellation
        /// token through the policy into the client call.
        /// </summary>
        public async Task<ReturnItem<Dummy>> UnlinkSocialAccounts([Header("NST")] string nst, [Header("Token")] string token, [Body(BodySerializationMethod.Serialized)]Dictionary<string, string> data, CancellationToken cancellationToken = default(CancellationToken))
        {
            try
            {
                if (!string.IsNullOrWhiteSpace(token) && !string.IsNullOrWhiteSpace(nst) && data != null)
                {
#pragma warning disable 1998
                    return await PollyPolicy.GetDefaultPolicy<Dummy>().ExecuteAsync(async cat => await _listingService.UnlinkSocialAccounts(nst, token, data, cat), cancellationToken);
#pragma warning restore 1998
                }
                return null;

            }
            catch (ApiException e)
            {
                // The exception, username fallback and class label are logged the same way as in
                // the other methods before null is returned.
                _crashesService.LogError(e, Settings.Username ?? string.Empty, "MockDataStore", "UpdateConfirm_GS");

                return null;
            }
        }

        /// <summary>
        /// Guest sessions get null immediately; otherwise both headers and a non-null SurveyRequest
        /// are required before the request is sent.
        /// </summary>
        public async Task<ReturnItem<Survey>> GetSurvey([Header("NST")] string nst, [Header("Token")] string token, [Body(BodySerializationMethod.Serialized)]SurveyRequest data)
        {
            try
            {
                // Settings.IsGuest is read at call time, so the same instance can allow or refuse
                // this call as the session changes.
                if (!Settings.IsGuest && !string.IsNullOrWhiteSpace(token) && !string.IsNullOrWhiteSpace(nst) && data != null)
                {
                    return await PollyPolicy.GetDefaultPolicy<Survey>().ExecuteAsync(async () => await _listingService.GetSurvey(nst, token, data));
                }
                return null;

            }
            catch (ApiException e)
            {
                _crashesService.LogError(e, Settings.Username ?? string.Empty, "MockDataStore", "GetSurvey");

                return null;
            }
        }

        /// <summary>
        /// Shares GetSurvey's guest check; a non-null SurveyResult and both headers are needed
        /// before the results are sent, and a non-null ReturnItem&lt;Dummy&gt; signals success.
        /// </summary>
        public async Task<ReturnItem<Dummy>> UpdateSurveyResults([Header("NST")] string nst, [Header("Token")] string token, [Body(BodySerializationMethod.Serialized)]SurveyResult data)
        {
            try
            {
                if (!Settings.IsGuest && !string.IsNullOrWhiteSpace(token) && !string.IsNullOrWhiteSpace(nst) && data != null)
                {
                    // With a cancellation token absent, the parameterless ExecuteAsync overload
                    // runs this call to completion once started.
                    return await PollyPolicy.GetDefaultPolicy<Dummy>().ExecuteAsync(async () => await _listingService.UpdateSurveyResults(nst, token, data));
                }
                return null;

            }
            catch (ApiException e)
            {
                _crashesService.LogError(e, Settings.Username ?? string.Empty, "MockDataStore", "UpdateSurveyResults");

                return null;
            }
        }
    }
}
