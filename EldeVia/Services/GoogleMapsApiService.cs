/*
 * Looks up addresses through the service at Settings.PlacesAPI. GetPlaces calls the autocomplete
 * endpoint with a hand-built HttpClient request. GetPlaceDetails forwards to a Refit proxy of the
 * same interface that this class implements. Both run the remote call through a policy from
 * PollyPolicy. When an ApiException is caught, both log it through the crash service under the
 * current username and return null instead of throwing.
 */
using System;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Threading.Tasks;
using Newtonsoft.Json;
using Refit;
using EldeVia.Models;
using EldeVia.Services.Crashes;
using EldeVia.Utils;

namespace EldeVia.Services {
  public class GoogleMapsApiService : IGoogleMapsApiService {
    IGoogleMapsApiService _placesApi;
    readonly ICrashesService _crashesService;

    public GoogleMapsApiService()
    {
      // The Refit proxy is built once per service instance, and GetPlaceDetails reuses it on every
      // call.
      _placesApi = RestService.For<IGoogleMapsApiService>(Settings.PlacesAPI);
      _crashesService = new CrashesService();
    }

    HttpClient CreateClient()
    {
      // Each GetPlaces call creates a new client, and its using block disposes it; the relative
      // autocomplete path resolves against Settings.PlacesAPI.
      var httpClient = new HttpClient { BaseAddress = new Uri(Settings.PlacesAPI) };
      httpClient.DefaultRequestHeaders.Accept.Clear();
      httpClient.DefaultRequestHeaders.Accept.Add(new MediaTypeWithQualityHeaderValue("application/json"));
      return httpClient;
    }

    public async Task<GooglePlaceAutoCompleteResult> GetPlaces(string text, string ApiKey)
    {
      GooglePlaceAutoCompleteResult results = null;

      using (HttpClient httpClient = CreateClient()) {
        try {
          // The search centre depends on Settings.IsPRINORA; together with radius and
          // strictbounds, it limits suggestions to an area around this point.
          string location = Settings.IsPRINORA ? "47.364880,-122.236138" : "45.479682,-122.740075";
          var response = await PollyPolicy.GetGooglePlacesPolicy<HttpResponseMessage>()
            .ExecuteAsync(async () => {
              return await httpClient.GetAsync(
                  "autocomplete/json?" + "input=" + Uri.EscapeDataString(text) + "&key=" + ApiKey + "&location=" + location + "&radius=160934" + "&strictbounds" + "&types=address")
                .ConfigureAwait(false);
            });

          if (response != null && response.IsSuccessStatusCode) {
            var json = await response.Content.ReadAsStringAsync().ConfigureAwait(false);
            // A failed status, an empty body or the literal text ERROR leaves results null.
            if (!string.IsNullOrWhiteSpace(json) && json != "ERROR")
              results = await Task.Run(() => {
                //Perform deserialization logic on a background thread
                return JsonConvert.DeserializeObject<GooglePlaceAutoCompleteResult>(json);
              }).ConfigureAwait(false);
          }
        }
        catch (ApiException apiException) {
          _crashesService.LogError(apiException, Settings.Username ?? string.Empty, nameof(GoogleMapsApiService), nameof(GetPlaces));
          return null;
        }
      }

      return results;
    }

    public async Task<GooglePlaceResponse> GetPlaceDetails(string placeId, string ApiKey, [Header("Content-Type")] string ct = "application/json")
    {
      GooglePlaceResponse result = null;

      try {
        result = await PollyPolicy.GetGoogleDetailsPolicy<GooglePlaceResponse>()
          .ExecuteAsync(async () => {
            return await _placesApi.GetPlaceDetails(placeId, ApiKey, ct);
          });
      }
      catch (ApiException apiException) {
        _crashesService.LogError(apiException, Settings.Username ?? string.Empty, nameof(GoogleMapsApiService), nameof(GetPlaceDetails));
        return null;
      }

      return result;
    }
  }
}
