/*
 * Mirrors the nested shape of address lookup and place suggestion responses. Each response has a
 * status string and either a list of results or a list of predictions. A result has address parts,
 * a formatted address, geometry, a place id and a plus code. A prediction has a description,
 * matched substrings, structured text and terms. RootObject can hold both lists at once. Northeast
 * and Southwest carry the same fields as Location, and a Viewport pairs them as its two corners.
 */
using System.Collections.Generic;
using System.Collections.ObjectModel;

namespace ZenreVo.Models
{
	public class MapAddressesModel
	{
		/// <summary>
		/// Results are held in an ObservableCollection here, unlike the List in RootObject, so a
		/// bound view sees items that are added or removed.
		/// </summary>
		public ObservableCollection<Result> results { get; set; }
		public string status { get; set; }
	}

	public class AddressComponent
	{
		/// <summary>
		/// Property names keep lower-case, underscore spelling, so a name-matching deserializer
		/// needs the incoming keys spelled the same way.
		/// </summary>
		public string long_name { get; set; }
		public string short_name { get; set; }
		public List<string> types { get; set; }
	}

	public class Location
	{
		public double lat { get; set; }
		public double lng { get; set; }
	}

	public class Northeast
	{
		public double lat { get; set; }
		public double lng { get; set; }
	}

	public class Southwest
	{
		public double lat { get; set; }
		public double lng { get; set; }
	}

	public class Viewport
	{
		public Northeast northeast { get; set; }
		public Southwest southwest { get; set; }
	}

	public class Geometry
	{
		public Location location { get; set; }
		public string location_type { get; set; }
		public Viewport viewport { get; set; }
	}

	public class PlusCode
	{
		public string compound_code { get; set; }
		public string global_code { get; set; }
	}

	public class Result
	{
		public List<AddressComponent> address_components { get; set; }
		public string formatted_address { get; set; }
		public Geometry geometry { get; set; }
		public string place_id { get; set; }
		public PlusCode plus_code { get; set; }
		public List<string> types { get; set; }
	}

	public class RootObject
	{
		public List<Prediction> predictions { get; set; }
		public List<Result> results { get; set; }
		public string status { get; set; }
	}

	public class MapListOfSuggestionModel
	{
		public List<Prediction> predictions { get; set; }
		public string status { get; set; }
	}

	/// <summary>
	/// MatchedSubstring and MainTextMatchedSubstring have identical fields: an integer length and
	/// offset.
	/// </summary>
	public class MatchedSubstring
	{
		public int length { get; set; }
		public int offset { get; set; }
	}

	public class MainTextMatchedSubstring
	{
		public int length { get; set; }
		public int offset { get; set; }
	}

	public class StructuredFormatting
	{
		public string main_text { get; set; }
		public List<MainTextMatchedSubstring> main_text_matched_substrings { get; set; }
		public string secondary_text { get; set; }
	}

	public class Term
	{
		public int offset { get; set; }
		public string value { get; set; }
	}

	public class Prediction
	{
		public string description { get; set; }
		public string id { get; set; }
		public List<MatchedSubstring> matched_substrings { get; set; }
		public string place_id { get; set; }
		public string reference { get; set; }
		public StructuredFormatting structured_formatting { get; set; }
		public List<Term> terms { get; set; }
		public List<string> types { get; set; }
    }
}
