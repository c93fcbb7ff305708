/*
 * Newtonsoft.Json shapes for a Google Places autocomplete response: a status string and a list of
 * predictions, each with a description, ids, and main and secondary text.
 */
using Newtonsoft.Json;
using System.Collections.Generic;
using Xamarin.Forms;
using System.Windows.Input;

namespace EldeVia.Models
{
	public class GooglePlaceAutoCompletePrediction
	{
		[JsonProperty("description")]
		public string Description { get; set; }
		
		/// <summary>
		/// This is not part of the JSON. It is a UI-only cell color that starts white; SelectedItem
		/// is likewise a command assigned after deserialization.
		/// </summary>
		[JsonIgnore]
		public Color BkCellColor { get; set; } = Color.White;

		[JsonProperty("id")]
		public string Id { get; set; }

		[JsonProperty("place_id")]
		public string PlaceId { get; set; }

		[JsonProperty("reference")]
		public string Reference { get; set; }

		[JsonProperty("structured_formatting")]
		public StructuredFormatting StructuredFormatting { get; set; }

		[JsonIgnore]
		public ICommand SelectedItem { get; set; }
	}

	public class StructuredFormatting
	{
		[JsonProperty("main_text")]
		public string MainText { get; set; }

		[JsonProperty("secondary_text")]
		public string SecondaryText { get; set; }

	}

	public class GooglePlaceAutoCompleteResult
	{

		[JsonProperty("status")]
		public string Status { get; set; }

		[JsonProperty("predictions")]
		public List<GooglePlaceAutoCompletePrediction> AutoCompletePlaces { get; set; }
	}
}
