/*
 * Builds Polly policy stacks for three kinds of network calls: app API calls returning ReturnItem,
 * raw Google Places HTTP responses, and parsed Google place details. Each stack puts retry
 * outermost, then a result fallback, then a pessimistic per-attempt timeout innermost. A timed-out
 * attempt or a connection-level failure is retried after a one-second wait, up to
 * Settings.PollyRetryCount times. An unwanted result is turned into an EmptyResultException by the
 * fallback, and because retry does not handle that exception, it leaves the stack at once.
 */
using Polly;
using Polly.Fallback;
using Polly.Timeout;
using Prism;
using EldeVia.Exceptions;
using Xamarin.Forms;
using System;
using System.Net.Http;
using EldeVia.Extensions;
using EldeVia.Models;
using System.Net;
using EldeVia.Services.Analytics;
using EldeVia.Services.Crashes;

namespace EldeVia.Utils
{
    public static class PollyPolicy
    {
        // asychronous policy for receiving model
        public static IAsyncPolicy<ReturnItem<T>> GetDefaultPolicy<T>()
        {

            // A result flagged by CheckStatusCode is not returned; the fallback throws
            // EmptyResultException instead.
            var fallbackPolicy = Policy<ReturnItem<T>>
     .HandleResult(r => PrismApplicationBase.Current.CheckStatusCode(r))
     .FallbackAsync(cancellationToken => { throw (new EmptyResultException());  });          

            // Captured by both the timeout and the retry callback, so each retry lengthens the
            // next attempt's limit: 5 s, then 10 s, then 15 s. The counter lives in the returned
            // policy, so reusing that instance starts from the grown value.
            int timeoutValue = 5;
            var timeoutPolicy =
     Policy.TimeoutAsync(r => TimeSpan.FromSeconds(timeoutValue), TimeoutStrategy.Pessimistic);

            // WebExceptions are retried only for connection or name-resolution failures; other
            // exceptions pass straight out.
            var retryPolicy = Policy
     .Handle<WebException>(ex => ex.Message.Contains("ConnectFailure") || ex.Message.Contains("NameResolution"))
     .Or<TimeoutRejectedException>()
     .Or<HttpRequestException>()
     .WaitAndRetryAsync(Settings.PollyRetryCount, retryAttempt => TimeSpan.FromSeconds(1), (exception, timeSpan) => { timeoutValue += 5; });

            var policyWrap = retryPolicy
     .WrapAsync(fallbackPolicy)
.WrapAsync(timeoutPolicy);


            return policyWrap;


        }

        public static IAsyncPolicy<HttpResponseMessage> GetGooglePlacesPolicy<T>()
        {
            Polly.Fallback.AsyncFallbackPolicy<HttpResponseMessage> fallbackPolicy = Policy<HttpResponseMessage>
         .HandleResult(r => !r.IsSuccessStatusCode)
         .FallbackAsync(cancellationToken => { throw (new EmptyResultException()); });            

            // Fixed one-second limit per attempt; the retry callback here leaves it unchanged.
            int timeoutValue = 1;
            var timeoutPolicy = Policy.TimeoutAsync(r => TimeSpan.FromSeconds(timeoutValue), TimeoutStrategy.Pessimistic);

            var retryPolicy = Policy
             .Handle<WebException>(ex => ex.Message.Contains("ConnectFailure") || ex.Message.Contains("NameResolution"))
             .Or<TimeoutRejectedException>()
             .Or<HttpRequestException>()
             .WaitAndRetryAsync(Settings.PollyRetryCount, retryAttempt => TimeSpan.FromSeconds(1), (exception, timeSpan) => { });

            var policyWrap = retryPolicy
             .WrapAsync(fallbackPolicy)
            .WrapAsync(timeoutPolicy);

            return policyWrap;
        }

        public static IAsyncPolicy<GooglePlaceResponse> GetGoogleDetailsPolicy<T>()
        {
            var fallbackPolicy = Policy<GooglePlaceResponse>
     .HandleResult(r => r.Status != "OK")
     .FallbackAsync(cancellationToken => { throw (new EmptyResultException()); });

            int timeoutValue = 1;
            var timeoutPolicy = 
     Policy.TimeoutAsync(r => TimeSpan.FromSeconds(timeoutValue),
     TimeoutStrategy.Pessimistic);

            var retryPolicy = Policy
     .Handle<WebException>(ex => ex.Message.Contains("ConnectFailure") || ex.Message.Contains("NameResolution"))
     .Or<TimeoutRejectedException>()
     .Or<HttpRequestException>()
     .WaitAndRetryAsync(Settings.PollyRetryCount, retryAttempt => TimeSpan.FromSeconds(1), (exception, timeSpan) => { });

            var policyWrap = retryPolicy
     .WrapAsync(fallbackPolicy)
.WrapAsync(timeoutPolicy);

            return policyWrap;


        }
    }
}
