/*
 * Newtonsoft.Json shapes for a Google Place details response. The address parts are not separate
 * JSON fields. StreetNumber, StreetName, City, State and ZipCode each look up one component type
 * in the deserialized address_components list and return that component's short name, or an empty
 * string when none matches.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;

namespace EldeVia.Models
{
	public class GooglePlaceResponse
	{
		[JsonProperty("result")]
		public GooglePlace Result { get; set; }

		[JsonProperty("status")]
		public string Status { get; set; }

	}

	public class GooglePlace
	{

		[JsonProperty("formatted_address")]
		public string FullAddress { get; set; }

		/// <summary>
		/// The place's "name" field is the value exposed as the street address.
		/// </summary>
		[JsonProperty("name")]
		public string StreetAddress { get; set; }

		[JsonProperty("place_id")]
		public string PlaceId { get; set; }

		[JsonProperty("adr_address")]
		public string HtmlAddress { get; set; }

		[JsonIgnore]
		public string StreetNumber
		{
			get
			{
				return GetMyValue("street_number");
			}
		}

		[JsonIgnore]
		public string StreetName
		{
			get
			{
				return GetMyValue("route");
			}
		}

		[JsonIgnore]
		public string City
		{
			get
			{
				return GetMyValue("locality");
			}
		}

		[JsonIgnore]
		public string State
		{
			get
			{
				return GetMyValue("administrative_area_level_1");
			}
		}

		[JsonIgnore]
		public string ZipCode
		{
			get
			{
				return GetMyValue("postal_code");
			}
		}

		/// <summary>
		/// Scans the components in list order and returns the short name of the first one whose
		/// types contain the exact, case-sensitive tag. A missing list or no match yields an empty
		/// string.
		/// </summary>
		private string GetMyValue(string _type)
		{
			if (AddressComponents != null)
			{
				foreach (var component in AddressComponents)
				{
					if (component.Types != null)
					{
						foreach (var type in component.Types)
						{
							if(!string.IsNullOrWhiteSpace(type) && type.Equals(_type))
							{
								return component.ShortName;
							}
						}
					}
				}
				return string.Empty;
			}
			return string.Empty;
		}

		[JsonProperty("address_components")]
		public List<AddressComponent> AddressComponents { get; set; }


		public class AddressComponent
		{
			[JsonProperty("long_name")]
			public string LongName { get; set; }

			[JsonProperty("short_name")]
			public string ShortName { get; set; }

			[JsonProperty("types")]
			public List<string> Types { get; set; }
		}
	}
}
