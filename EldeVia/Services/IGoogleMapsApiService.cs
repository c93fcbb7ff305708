/*
 * Declares Refit GET calls for Google place details and place autocomplete, each returning the
 * parsed response.
 */
using System;
using System.Threading.Tasks;
using Refit;
using EldeVia.Models;

namespace EldeVia.Services 
{
  public interface IGoogleMapsApiService 
  {
    /// <summary>
    /// Refit fills the {placeId} and {ApiKey} placeholders in the query from the matching
    /// arguments; ct defaults to a JSON Content-Type header.
    /// </summary>
    [Get("/details/json?placeid={placeId}&key={ApiKey}")]
    Task<GooglePlaceResponse> GetPlaceDetails(string placeId, string ApiKey, [Header("Content-Type")] string ct="application/json");

    [Get("/autocomplete/json?input={text}&key={ApiKey}")]
    Task<GooglePlaceAutoCompleteResult> GetPlaces(string text, string ApiKey);
  }
}
