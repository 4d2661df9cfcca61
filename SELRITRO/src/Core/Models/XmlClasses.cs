/*
 * Plain data classes that System.Xml.Serialization maps onto XML documents. XmlRoot names the
 * expected root element, XmlAttribute and XmlElement bind members to attributes and child
 * elements, and members without attributes fall back to their own property names. Several types
 * share a root name ("result", "edlogin_list"), so the type handed to the serializer decides which
 * attributes are read, and unmatched attributes are skipped. The Consumed flags carry XmlIgnore,
 * so they never come from or go into XML and start false after a parse.
 */
using System;
using System.Collections.Generic;
using System.Xml.Serialization;

namespace SELRITRO.Core.Models
{
    /// <summary>
    /// The favoriteAdded attribute is parsed as an int, so non-numeric text makes deserialization
    /// fail and a missing attribute leaves Id at 0.
    /// </summary>
    [XmlRoot("result")]
    public class AddFavoriteResponse
    {
		private int _id;

		[XmlAttribute("favoriteAdded")]
		public int Id
		{
			get { return _id; }
			set { _id = value; }
		}
	}

	/// <summary>
	/// Every attribute stays a raw string, so expiration dates and error codes are not parsed or
	/// checked here, and the success and error attributes can sit on the same "result" element.
	/// </summary>
	[XmlRoot("result")]
    public class AndroidLicenseResopnse
    {
		private string _licenseRecordId;
		private string _licenseState;
		private string _licenseExpiration;
		private string _error_text;
		private string _error_code;

		[XmlAttribute("licenseRecordId")]
		public string LicenseRecordId
		{
			get { return _licenseRecordId; }
			set { _licenseRecordId = value; }
		}

		[XmlAttribute("licenseState")]
		public string LicenseState
		{
			get { return _licenseState; }
			set { _licenseState = value; }
		}

		[XmlAttribute("licenseExpiration")]
		public string LicenseExpiration
		{
			get { return _licenseExpiration; }
			set { _licenseExpiration = value; }
		}

		[XmlAttribute("error_text")]
		public string ErrorText
		{
			get { return _error_text; }
			set { _error_text = value; }
		}

		[XmlAttribute("error_code")]
		public string ErrorCode
		{
			get { return _error_code; }
			set { _error_code = value; }
		}

		/// <summary>
		/// Writes all five values on one line, and null values print as empty text, for example
		/// "[LicenseRecordId=, LicenseState=...]".
		/// </summary>
		public override string ToString() {
			return string.Format(@"[LicenseRecordId={0}, LicenseState={1}, LicenseExpiration={2}, ErrorText={3}, ErrorCode={4}]",LicenseRecordId, LicenseState, LicenseExpiration, ErrorText, ErrorCode);
		}
    }

    /// <summary>
    /// The list carries XmlElement, so each "feed" child of the root becomes one Story directly,
    /// with no wrapper element between them.
    /// </summary>
    [XmlRoot("bookmark_list")]
    public class Bookmarks
    {
		private List<Story> _stories;

		[XmlElement("feed")]
		public List<Story> Stories
		{
			get { return _stories; }
			set { _stories = value; }
		}
	}

	/// <summary>
	/// Country is the only value read from XML, and Consumed is in-memory state only.
	/// </summary>
	public class CountryItem
	{
		private string _country;
		private bool _consumed;

		[XmlAttribute("country")]
		public string Country
		{
			get { return _country; }
			set { _country = value; }
		}

		[XmlIgnore]
		public bool Consumed
		{
			get { return _consumed; }
			set { _consumed = value; }
		}
	}

	/// <summary>
	/// Reads the same "loginOption" elements as RegionResponse and SchoolResponse, but binds only
	/// the country attribute, so the three types differ only in which attributes each item keeps.
	/// </summary>
	[XmlRoot("edlogin_list")]
    public class CountryResponse
    {
		private List<CountryItem> _countries;

		[XmlElement("loginOption")]
		public List<CountryItem> Countries
		{
			get { return _countries; }
			set { _countries = value; }
		}
	}

	[XmlRoot("deviceBookmark")]
    public class DeviceBookmark
	{
		private int _id;

		[XmlAttribute("id")]
		public int Id
		{
			get { return _id; }
			set { _id = value; }
		}
    }


	/// <summary>
	/// Has no XML mapping attributes, so a serializer would use the class and property names as
	/// element names.
	/// </summary>
	public class GroupedStationList
	{
		private List<StationGroup> _groups;

		public List<StationGroup> Groups
		{
			get { return _groups; }
			set { _groups = value; }
		}
	}

	/// <summary>
	/// Same attributes and string handling as AndroidLicenseResopnse, but with no ToString
	/// override.
	/// </summary>
	[XmlRoot("result")]
    public class IOSLicenseResponse
    {
		private string _licenseRecordId;
		private string _licenseState;
		private string _licenseExpiration;
		private string _error_text;
		private string _error_code;

		[XmlAttribute("licenseRecordId")]
		public string LicenseRecordId
		{
			get { return _licenseRecordId; }
			set { _licenseRecordId = value; }
		}

		[XmlAttribute("licenseState")]
		public string LicenseState
		{
			get { return _licenseState; }
			set { _licenseState = value; }
		}

		[XmlAttribute("licenseExpiration")]
		public string LicenseExpiration
		{
			get { return _licenseExpiration; }
			set { _licenseExpiration = value; }
		}

		[XmlAttribute("error_text")]
		public string ErrorText
		{
			get { return _error_text; }
			set { _error_text = value; }
		}

		[XmlAttribute("error_code")]
		public string ErrorCode
		{
			get { return _error_code; }
			set { _error_code = value; }
		}
	}

	/// <summary>
	/// One "station" child fills Station, and each repeated "feed" child adds a Story to Stories.
	/// </summary>
	[XmlRoot("playlist")]
	public class PlayList
	{
		private int _id;
		private string _name;
		private Station _station;
		private List<Story> _stories;

		[XmlAttribute("id")]
		public int Id
		{
			get { return _id; }
			set { _id = value; }
		}

		[XmlAttribute("name")]
		public string Name
		{
			get { return _name; }
			set { _name = value; }
		}

		[XmlElement("station")]
		public Station Station
		{
			get { return _station; }
			set { _station = value; }
		}

		[XmlElement("feed")]
		public List<Story> Stories
		{
			get { return _stories; }
			set { _stories = value; }
		}
	}

	public class Product
	{
		private string _id;

		[XmlAttribute("id")]
		public string Id
		{
			get { return _id; }
			set { _id = value; }
		}
	}

	/// <summary>
	/// Each platform element holds its own repeated "product" children, so one document yields
	/// three separate ProductList objects, and a platform whose element is missing leaves its
	/// property null.
	/// </summary>
	[XmlRoot("products")]
	public class Products
	{
		private ProductList _android;
		private ProductList _amazon;
		private ProductList _ios;

		[XmlElement("android_product_id")]
		public ProductList Android
		{
			get { return _android; }
			set { _android = value; }
		}

		[XmlElement("amazon_product_id")]
		public ProductList Amazon
		{
			get { return _amazon; }
			set { _amazon = value; }
		}

		[XmlElement("iOS_product_ids")]
		public ProductList iOS
		{
			get { return _ios; }
			set { _ios = value; }
		}
	}

	public class ProductList
	{
		private List<Product> _products;

		[XmlElement("product")]
		public List<Product> Products
		{
			get { return _products; }
			set { _products = value; }
		}
	}

    /// <summary>
    /// No XmlRoot is declared, so the root and the Count and Average elements are matched by class
    /// and property name.
    /// </summary>
    public class RatingResponse
    {
		private int _count;
		private int _average;

		public int Count
		{
			get { return _count; }
			set { _count = value; }
		}

		public int Average
		{
			get { return _average; }
			set { _average = value; }
		}

		/// <summary>
		/// The property is get-only, so XmlSerializer does not write or read it, and dividing by
		/// 10.0f keeps the fraction that integer division would drop.
		/// </summary>
		public float AverageRating
		{
			get
			{
				// Average arrives scaled by ten, so 47 gives 4.7.
				return _average / 10.0f;
			}
		}
    }

	[XmlRoot("recent_feed_list")]
	public class RecentStories
	{
		private List<Story> _stories;

		[XmlElement("feed")]
		public List<Story> Stories
		{
			get { return _stories; }
			set { _stories = value; }
		}
	}

	public class RegionItem
	{
		private string _country;
		private string _stateOrProvince;
		private bool _consumed;

		[XmlAttribute("country")]
		public string Country
		{
			get { return _country; }
			set { _country = value; }
		}

		/// <summary>
		/// Bound to the geographicRegion attribute despite its property name.
		/// </summary>
		[XmlAttribute("geographicRegion")]
		public string StateOrProvince
		{
			get { return _stateOrProvince; }
			set { _stateOrProvince = value; }
		}

		[XmlIgnore]
		public bool Consumed
		{
			get { return _consumed; }
			set { _consumed = value; }
		}
	}

	[XmlRoot("edlogin_list")]
    public class RegionResponse
    {
		private List<RegionItem> _regions;

		[XmlElement("loginOption")]
		public List<RegionItem> Regions
		{
			get { return _regions; }
			set { _regions = value; }
		}
	}

	/// <summary>
	/// Mirrors AddFavoriteResponse but reads favoriteRemoved; a missing attribute also leaves Id at
	/// 0.
	/// </summary>
	[XmlRoot("result")]
    public class RemoveFavoriteResponse
    {
		private int _id;

		[XmlAttribute("favoriteRemoved")]
		public int Id
		{
			get { return _id; }
			set { _id = value; }
		}
	}

	public class SchoolItem
	{
		private string _country;
		private string _stateOrProvince;
		private string _area;
		private string _school;
		private string _domainPart;
		private bool _consumed;

		[XmlAttribute("country")]
		public string Country
		{
			get { return _country; }
			set { _country = value; }
		}

		[XmlAttribute("geographicRegion")]
		public string StateOrProvince
		{
			get { return _stateOrProvince; }
			set { _stateOrProvince = value; }
		}

		[XmlAttribute("area")]
		public string Area
		{
			get { return _area; }
			set { _area = value; }
		}

		[XmlAttribute("school")]
		public string School
		{
			get { return _school; }
			set { _school = value; }
		}

		[XmlAttribute("domainPart")]
		public string DomainPart
		{
			get { return _domainPart; }
			set { _domainPart = value; }
		}

		internal string Email(string id) {
			if (!DomainPart.StartsWith("@"))
				return string.Format("{0}@{1}", id, DomainPart);
			else
				return string.Format("{0}{1}", id, DomainPart);
		}

		[XmlIgnore]
		public bool Consumed
		{
			get { return _consumed; }
			set { _consumed = value; }
		}
	}

	[XmlRoot("edlogin_list")]
    public class SchoolResponse
    {
		private List<SchoolItem> _schools;

		[XmlElement("loginOption")]
		public List<SchoolItem> Schools
		{
			get { return _schools; }
			set { _schools = value; }
		}
	}

	[XmlRoot("attributeValues")]
	public class SearchAttributes
	{
		private List<SearchAttribute> _attributes;

		[XmlElement("attribute")]
		public List<SearchAttribute> Attributes
		{
			get { return _attributes; }
			set { _attributes = value; }
		}
	}
	
	/// <summary>
	/// Name comes from a single "name" child, and each repeated "value" child appends one string to
	/// Values.
	/// </summary>
	public class SearchAttribute
	{
		private string _name;
		private List<string> _values;

		[XmlElement("name")]
		public string Name
		{
			get { return _name; }
			set { _name = value; }
		}

		[XmlElement("value")]
		public List<string> Values
		{
			get { return _values; }
			set { _values = value; }
		}
	}

	/// <summary>
	/// Results and Stories come from sibling elements, so the reported total and the number of feed
	/// entries read are separate values.
	/// </summary>
	[XmlRoot("search")]
	public class SearchResponse
	{
		private SearchResults _results;
		private List<Story> _stories;

		[XmlElement("results")]
		public SearchResults Results
		{
			get { return _results; }
			set { _results = value; }
		}

		[XmlElement("feed")]
		public List<Story> Stories
		{
			get { return _stories; }
			set { _stories = value; }
		}
	}

	public class SearchResults
	{
		private int _count;

		/// <summary>
		/// The total attribute is parsed as an int, and a missing attribute leaves Count at 0.
		/// </summary>
		[XmlAttribute("total")]
		public int Count
		{
			get { return _count; }
			set { _count = value; }
		}
	}

	[XmlRoot("result")]
    public class StartupResponse
    {
		private bool _startupOK;

		/// <summary>
		/// Parsed as an XML Schema boolean, so "true", "false", "1" and "0" are accepted and other
		/// text makes deserialization fail.
		/// </summary>
		[XmlAttribute("startupOK")]
		public bool StartupOk
		{
			get { return _startupOK; }
			set { _startupOK = value; }
		}
	}

	/// <summary>
	/// Id, Count and Group are int attributes, so each one is 0 when absent and any non-numeric
	/// text fails the parse.
	/// </summary>
	public class Station
	{
		private int _id;
		private string _name;
		private string _shortName;
		private string _subtitle;
		private int _count;
		private int _group;
		private bool _consumed;

		[XmlAttribute("id")]
		public int Id
		{
			get { return _id; }
			set { _id = value; }
		}

		[XmlAttribute("name")]
		public string Name
		{
			get { return _name; }
			set { _name = value; }
		}

		[XmlAttribute("shortName")]
		public string ShortName
		{
			get { return _shortName; }
			set { _shortName = value; }
		}

		[XmlAttribute("subtitle")]
		public string SubTitle
		{
			get { return _subtitle; }
			set { _subtitle = value; }
		}

		[XmlAttribute("count")]
		public int Count
		{
			get { return _count; }
			set { _count = value; }
		}

		[XmlAttribute("group")]
		public int Group
		{
			get { return _group; }
			set { _group = value; }
		}

		[XmlIgnore]
		public bool Consumed
		{
			get { return _consumed; }
			set { _consumed = value; }
		}
	}

	[XmlRoot("group")]
	public class StationGroup
	{
		private int _groupId;
		private string _groupName;
		private bool _consumed;
		private List<Station> _stations;

		[XmlAttribute("id")]
		public int Id
		{
			get { return _groupId; }
			set { _groupId = value; }
		}

		/// <summary>
		/// The group name is read from the description attribute.
		/// </summary>
		[XmlAttribute("description")]
		public string Name
		{
			get { return _groupName; }
			set { _groupName = value; }
		}

		[XmlIgnore]
		public bool Consumed
		{
			get { return _consumed; }
			set { _consumed = value; }
		}

		/// <summary>
		/// Without XmlElement this list is mapped as a "Stations" wrapper element containing
		/// "Station" children, unlike the other lists in this file, which read bare repeated
		/// children.
		/// </summary>
		public List<Station> Stations
		{
			get { return _stations; }
			set { _stations = value; }
		}

	}

	public class FlatStationGroup
	{
		private List<FlatStationGroup> _groups;
		private List<Station> _stations;

		/// <summary>
		/// Has no access modifier, so it is private, XmlSerializer skips it, and code outside the
		/// class cannot reach it.
		/// </summary>
		List<FlatStationGroup> Groups
		{
			get { return _groups; }
			set { _groups = value; }
		}

		public List<Station> Stations
		{
			get { return _stations; }
			set { _stations = value; }
		}
	}

	/// <summary>
	/// Each "station" child of "station_list" becomes one Station in Stations.
	/// </summary>
	[XmlRoot("station_list")]
	public class StationList
	{
		private List<Station> _stations;

		[XmlElement("station")]
		public List<Station> Stations 
		{
			get { return _stations; }
			set { _stations = value; }
		}
	}
}
