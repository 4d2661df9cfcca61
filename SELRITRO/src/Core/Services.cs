/*
 * Wraps the app's HTTP backend: each public method builds a query path, and one of three private
 * helpers sends it to the base URL with device headers. GetResponseString returns raw text or
 * null. GetResponse<T> turns that text into T with XmlSerializer and falls back to a fresh T.
 * ExecuteUrl reports only whether the server answered 200. Static state (_udid, _userId) is shared
 * by all instances: most calls record the last user id, and EmailException uses it together with
 * UDID when it reports parse failures. Encrypt and Decrypt implement a reversible keyed
 * two-digits-per-character encoding of passwords, with the device id as key.
 */
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Mail;
using System.Net.NetworkInformation;
using System.Text;
using System.Threading.Tasks;
using System.Xml;
using System.Xml.Linq;
using System.Xml.Serialization;
using Android.OS;
using Newtonsoft.Json;
using SELRITRO.Core.Models;

namespace SELRITRO.Core
{
	public class Services
	{
		/// <summary>
		/// Sent as the version query parameter by most calls.
		/// </summary>
		private const string PVersion = "4.1.1";
		private const string BaseUrl = "http://app.welvevia.example";
		/// <summary>
		/// Sent as the mode query parameter and used as the default platform in GetProductIds; its
		/// value steers that method to the iOS product list.
		/// </summary>
		private static readonly string Mode = "iPhone";
		/// <summary>
		/// Caps both the password and the key at 64 characters in Encrypt and Decrypt, and doubles
		/// as the wrap-around modulus for indexes into Digits64, which also has 64 entries.
		/// </summary>
		private const int MaxPassword = 64;

		/// <summary>
		/// Output alphabet for Encrypt: index 0..63 maps to one character, and FindInDigits64 maps
		/// back.
		/// </summary>
		private static readonly char[] Digits64 =
				("ABCDEFGHIJKLMNOPQRSTUVWXYZabcdefghijklmnopqrstuvwxyz0123456789-_")
						.ToCharArray();

		public Droid.WelveVia App;
		/// <summary>
		/// Static, so the value recorded by whichever instance ran last is what EmailException
		/// reports; -1 means no call has recorded a user yet.
		/// </summary>
		private static int _userId = -1;
		/// <summary>
		/// Static and overwritten by every constructor, so creating a new Services changes the
		/// device id seen by all existing instances.
		/// </summary>
		private static string _udid;
		/// <summary>
		/// Culture name and region joined with an underscore, e.g. culture "en-US" with region "US"
		/// gives "en-US_US".
		/// </summary>
		private readonly string _locale = string.Format("{0}_{1}", CultureInfo.CurrentCulture.Name, RegionInfo.CurrentRegion.Name);
		private string _timezone;

		/// <summary>
		/// Clears any device id set earlier, so UDID falls back to the MAC address.
		/// </summary>
		public Services()
		{
			_udid = null;
		}

		public Services(string udid)
		{
			_udid = udid;
		}

		/// <summary>
		/// An explicit id from the constructor wins; null or empty falls back to the MAC address,
		/// which is recomputed on each read.
		/// </summary>
		public static string UDID
		{
			get
			{
				return String.IsNullOrEmpty(_udid) ? GetDeviceMacAddress() : _udid;
			}
		}

		/// <summary>
		/// Takes the first Ethernet or Wi-Fi adapter in enumeration order and formats its bytes as
		/// hyphenated hex, e.g. "00-1A-2B-3C-4D-5E"; returns an empty string when there is none.
		/// </summary>
		public static string GetDeviceMacAddress()
		{
			var nics = NetworkInterface.GetAllNetworkInterfaces();
			foreach (var adapter in nics)
			{
				if (adapter.NetworkInterfaceType == NetworkInterfaceType.Ethernet || adapter.NetworkInterfaceType == NetworkInterfaceType.Wireless80211)
				{
					var pa = adapter.GetPhysicalAddress();
					return BitConverter.ToString(pa.GetAddressBytes());
				}
			}
			return "";
		}

		/// <summary>
		/// Computed once per instance from the current UTC offset. The custom "hhmm" format drops
		/// the sign, so it is added by hand: an offset of -5:00 gives "-0500", and +5:30 gives
		/// "+0530".
		/// </summary>
		public string Timezone
		{
			get {
				if (string.IsNullOrEmpty (_timezone)) {
					var utc = TimeZone.CurrentTimeZone.GetUtcOffset (DateTime.Now);
					_timezone = ((utc < TimeSpan.Zero) ? "-" : "+") + utc.ToString ("hhmm");
				}
				return _timezone;
			}
		}
 
		public Task<bool> IsAppOnline()
		{
			return IsAppOnline(0);
		}

		/// <summary>
		/// A user id of 0 leaves out the uid parameter. Because GetResponse falls back to a default
		/// StartupResponse, a failed request yields the default StartupOk value rather than an
		/// exception.
		/// </summary>
		public async Task<bool> IsAppOnline(int userId)
		{
			var data = await GetResponse<StartupResponse>(String.Format("/StartupChecks.php?startup{0}&udid={1}", userId == 0 ? "" : String.Format("&uid={0}", userId), UDID));
			_userId = userId;
			return data.StartupOk;
		}

		public async Task<User> GetUser(int userId)
		{
			return await GetResponse<User>("/LoadUserFromID.php?markStartup&id=" + userId + @"&udid=" + UDID + "&mode=" + Mode + "&locale=" + _locale);
		} 

		/// <summary>
		/// Looks the account up by device id; null or empty falls back to UDID.
		/// </summary>
		public async Task<User> GetUser(string udid = null)
		{
			if (string.IsNullOrEmpty(udid))
				udid = UDID;

			var url = @"/LoadUserFromUDID.php?markStartup&udid=" + udid +
					  "&supportsKickOut=true&version=" + PVersion + "&mode=" + Mode + "&override&locale=" + _locale;

			return await GetResponse<User>(url);
		}

		/// <summary>
		/// Creates an account for the device. When the server returns a positive id, it attaches
		/// default settings and then reloads the user so the result reflects them; otherwise it
		/// returns the create response unchanged.
		/// </summary>
		public async Task<User> InitUser(string udid = null)
		{
			if (string.IsNullOrEmpty(udid))
				udid = UDID;

			var url = @"/CreateUser.php?markStartup&udid=" + udid + "&version=" + PVersion + "&mode=" + Mode + "&override&locale=" + _locale;

			var response = await GetResponse<User>(url);

			if (response != null && response.Id > 0)
			{
				_userId = response.Id;
				// The placeholder email is built from the udid, and the default password is
				// encrypted with that same udid as key, so Decrypt needs the same udid to reverse
				// it.
				await GetResponse<User>(String.Format(@"/SubmitSettings.php?currentId={0}&email={1}@selritro.selritro&epx={2}&phone=&optin=0&explicit=1&alertOption=0&alertType=0&alertTimestamp=0.000000&udid={1}&version={3}&mode={4}&override&locale={5}", response.Id, udid, Encrypt("DEFAULT_ACCOUNT_PASSWORD", udid), PVersion, Mode, _locale));
				response = await GetUser(response.Id);
			}

			return response;
		}

		/// <summary>
		/// Either upgrades a temporary user to the given credentials, or tries to update an
		/// existing account and creates one when the server reports it missing. In every branch the
		/// settings call carries the encrypted password, and the user is reloaded afterwards so the
		/// returned object reflects the saved settings.
		/// </summary>
		public async Task<User> LoginOrCreateNew(string email, string password, bool receiveNewsletter = false, int tempUserId = 0, string udid = null)
		{
			User response = null;

			if (String.IsNullOrEmpty(udid))
				udid = UDID;

			// A positive temporary id skips the account lookup and writes the credentials straight
			// onto that user.
			if (tempUserId > 0)
			{
				response = await GetResponse<User>(String.Format(@"/SubmitSettings.php?currentId={0}&email={1}&epx={3}&phone=&optin={7}&explicit=1&alertOption={7}&alertType=0&alertTimestamp=0.000000&udid={2}&version={4}&mode={5}&override&locale={6}", 
					tempUserId, Uri.EscapeDataString(email), udid, Uri.EscapeDataString(Encrypt(password, udid)), PVersion, Mode, _locale, receiveNewsletter ? 1 : 0));
				response = await GetUser(response.Id);
			}
			else
			{
				// This update call sends the password escaped but not encrypted, unlike the
				// SubmitSettings calls below.
				response = await GetResponse<User>(string.Format(@"/UpdateSELRITROAccount.php?markStartup&email={0}&password={1}&udid={2}&version={3}&mode={4}&override&locale={5}", 
					Uri.EscapeDataString(email), Uri.EscapeDataString(password), udid, PVersion, Mode, _locale));

				if (response != null)
				{
					// An empty Result means the update went through, so the full user record is
					// fetched by id before the checks below.
					if (response.Result.Equals(""))
					{
						response = await GetUser(response.Id);
					}
					// Any response that is not a "no change", "error", "try again" or
					// "userNotFound" outcome is treated as an existing account whose settings must
					// be written.
					if (!response.Result.Equals("no change") && !response.Result.Equals("error") && !response.Message.Contains("try again") && !response.Message.Equals("userNotFound"))
					{
						response = await GetResponse<User>(String.Format(@"/SubmitSettings.php?currentId={0}&email={1}&epx={3}&phone=&optin={7}&explicit=1&alertOption={7}&alertType=0&alertTimestamp=0.000000&udid={2}&version={4}&mode={5}&override&locale={6}", 
							response.Id, Uri.EscapeDataString(email), udid, Uri.EscapeDataString(Encrypt(password, udid)), PVersion, Mode, _locale, receiveNewsletter ? 1 : 0));
						response = await GetUser(response.Id);
					}
					else if((response.Result.Equals("no change") && response.Message.Contains("No account") && response.Message.Contains("found.")) || response.Message.Equals("userNotFound"))
					{
						// Reached when the server reports no matching account: a fresh user is
						// created, and the credentials are attached to that new id.
						response = await GetResponse<User>(String.Format(@"/CreateUser.php?markStartup&udid={0}&version={1}&mode={2}&override&locale={3}", udid, PVersion, Mode, _locale));

						response = await GetResponse<User>(String.Format (@"/SubmitSettings.php?currentId={0}&email={1}&epx={3}&phone=&optin={7}&explicit=1&alertOption={7}&alertType=0&alertTimestamp=0.000000&udid={2}&version={4}&mode={5}&override&locale={6}", 
							response.Id, Uri.EscapeDataString(email), udid, Uri.EscapeDataString(Encrypt(password, udid)), PVersion, Mode, _locale, receiveNewsletter ? 1 : 0));
						response = await GetUser(response.Id);
					}
				}
			}

			// Records the final user id, including the one from a newly created account, for later
			// error reports.
			if (response != null)
			{
				_userId = response.Id;
			}
			return response;
		}

		public async Task<bool> sendEmailValidation(string email, string uid)
		{
			return await ExecuteUrl(String.Format("/SendLoginEmail.php?email={0}&uid={1}", Uri.EscapeDataString(email), uid));
		}

		public async Task<bool> isValidatedAccount(string email)
		{
			return await ExecuteUrl(String.Format("/CheckValidation.php?email={0}", Uri.EscapeDataString(email)));
		}

		/// <summary>
		/// Sends the password escaped but unencrypted, the same as the account update inside
		/// LoginOrCreateNew.
		/// </summary>
		public async Task<User> UpdateUser(string email, string password, string udid = null)
		{
			if (string.IsNullOrEmpty(udid))
				udid = UDID;
			return await GetResponse<User>(string.Format(@"/UpdateSELRITROAccount.php?markStartup&email={0}&password={1}&udid={2}&version={3}&mode={4}&override&locale={5}", 
				Uri.EscapeDataString(email), Uri.EscapeDataString(password), udid, PVersion, Mode, _locale));
		}

		/// <summary>
		/// Logs the device out and then re-queries the device's own user through GetUser, so the
		/// caller gets back whatever account the server now ties to this device.
		/// </summary>
		public async Task<User> Logout(int userId, string udid = null)
		{
			if (string.IsNullOrEmpty(udid))
				udid = UDID;
			await GetResponse<User>(String.Format("/LogDeviceOut.php?sn={0}&id={1}&version={2}&mode={3}&override&locale={4}", udid, userId, PVersion, Mode, _locale));

			_userId = userId;
			return await GetUser();
		}

		public async Task<List<CountryItem>> Countries()
		{
			var countries = await GetResponse<CountryResponse>("/GetEducationLoginOptions.php");
			return countries.Countries;
		}

		public async Task<List<RegionItem>> Regions(string country)
		{
			var regions = await GetResponse<RegionResponse>(String.Format(@"/GetEducationLoginOptions.php?country={0}", Uri.EscapeDataString(country)));

			return regions.Regions;
		}

        public async Task<List<SchoolItem>> Schools(string country, string region)
        {
            var schools = await GetResponse<SchoolResponse>(String.Format(@"/GetEducationLoginOptions.php?country={0}&geographicRegion={1}", Uri.EscapeDataString(country), Uri.EscapeDataString(region)));

            return schools.Schools;
        }

        /// <summary>
        /// Matches the raw response text instead of deserializing it: true only if the response
        /// contains the exact result attribute for an existing account.
        /// </summary>
        public async Task<bool> UserExists(SchoolItem school, string id)
        {
            string response = await GetResponseString(string.Format("/DoesUserExist.php?email={0}", Uri.EscapeDataString(school.Email(id))));
            return response != null && response.Contains(@"result=""Account exists!""");
        }

		public async Task<StationList> GetStationList(int userId)
		{
			var data = await GetResponse<StationList>(string.Format("/GetContentStationList.php?uid={0}&version={1}&mode={2}&override&locale={3}", userId, PVersion, Mode, _locale));

			_userId = userId;
			return data;
		}

		/// <summary>
		/// Builds groups from "group" elements and stations from "station" elements, attaches
		/// stations to groups by id, and drops groups left empty. A failure anywhere returns the
		/// object as it stands at that point.
		/// </summary>
		public async Task<GroupedStationList> GetStationListHierarchy(int userId)
		{
			_userId = userId;

			var response = new GroupedStationList();

			var xml = await GetResponseString(string.Format("/GetStationListFC.php?uid={0}&version={1}&mode={2}&override&locale={3}", userId, PVersion, Mode, _locale));

            try
            {
                using (var reader = CreateXmlReader(xml))
                {
                    var xdoc = XDocument.Load(reader);
                    response.Groups = (from g in xdoc.Descendants("group")
                                       select ConvertNode<StationGroup>(g)).ToList();

                    var stations = new List<Station>();
                    // A station whose attributes fail to parse, including one with no group
                    // attribute, is skipped by the inner catch rather than aborting the whole
                    // list.
                    foreach (var station in xdoc.Descendants ("station")) {
						Func<string, Station> stationInGroup = s => new Station {
							Id = (int)station.Attribute ("id"),
							Name = (string)station.Attribute ("name"),
							Group = int.Parse (s)
						};
						try {
							var groups = (string)station.Attribute ("group");
							// A comma list becomes one Station per group: group="3,7" yields two
							// entries with Group 3 and Group 7, so the station appears under both
							// groups.
							if (groups.Contains (",")) {
								stations.AddRange (groups.Split (',').Select (stationInGroup));
							} else {
								stations.Add (new Station {
									Id = (int)station.Attribute ("id"),
									Name = (string)station.Attribute ("name"),
									Group = (int)station.Attribute ("group")
								});
							}
						} catch (Exception e) {

						}
					}

                    // Each group takes the stations whose Group equals its Id; a station naming an
                    // unknown group is kept by no group.
                    foreach (var group in response.Groups)
                        group.Stations = stations.Where(s => s.Group == group.Id).ToList();
                }

                // Groups that ended up with no stations are removed.
                response.Groups = response.Groups.Where(group => group.Stations.Count > 0).ToList();
            } catch (Exception e) {
				
			}

			return response;
		}

		public async Task<StoryList> GetTitleList(int userId, int start, int count)
		{
			var data = await GetResponse<StoryList>(String.Format("/GetTitleList.php?uid={0}&mode={1}&s={2}&c={3}", userId, Mode, start, count));

			_userId = userId;
			return data;
		}

		public async Task<Story> GetStory(int userId, int storyId, int episodeId, string udid = null)
		{
			var deviceId = !String.IsNullOrEmpty(udid) ? udid : UDID;
			var episodeParameter = episodeId > 0 ? string.Format("&eid={0}", episodeId) : string.Empty;
			var url = string.Format("/StoryData.php?fid={0}{1}&uid={2}&udid={3}", storyId, episodeParameter, userId, deviceId);
			var data = await GetResponse<Story>(url);

			_userId = userId;
			return data;
		}

		public async Task<string> GetStoryHtml(int userId, int storyId, int episodeId)
		{
			_userId = userId;
			return await GetResponseString(String.Format("/FeedDisplay.php?archived" + String.Format("&mode={0}&fid={1}&episode_id={2}&nfid=0&uid={3}&version={4}", Mode, storyId, episodeId, userId, PVersion)));
		}

        /// <summary>
        /// Unlike most calls, this endpoint's body is parsed as JSON; an empty or failed response
        /// gives null.
        /// </summary>
        public async Task<RatingResponse> RateStory(int userId, int storyId, int rating)
		{
			_userId = userId;
			var data = await GetResponseString(String.Format("/FeedRate.php?uid={0}&fid={1}&rating={2}", userId, storyId, rating));
            var json = data;
			return String.IsNullOrEmpty(json) ? null : JsonConvert.DeserializeObject<RatingResponse>(json);
		}

		public async Task<PlayList> GetStationPlayList(int userId, int stationId, int start, int count)
		{
			var data = await GetResponse<PlayList>(String.Format("/GetStationPlayList.php?s={0}&c={1}&uid={2}&sid={3}&endFeed=0&version={4}&mode={5}&override&locale={6}", start, count, userId, stationId, PVersion, Mode, _locale));

			_userId = userId;
			return data;
		}

		public async Task<Bookmarks> GetBookmarks(int userId)
		{
			var data = await GetResponse<Bookmarks>(String.Format("/GetBookmarkList.php?uid={0}&version={1}&mode={2}&override&locale={3}", userId, PVersion, Mode, _locale));

			_userId = userId;
			return data;
		}

		public async Task<Bookmarks> GetDeviceBookmarks(string udid = null)
		{
			return await GetResponse<Bookmarks>(String.Format("/GetDeviceBookmarkList.php?udid={0}&version={1}&mode={2}&override&locale={3}", String.IsNullOrEmpty(udid) ? UDID : udid, PVersion, Mode, _locale));
		}

		public async Task<bool> AddDeviceBookmark(int userId, int episodeId, int offset, string udid = null)
		{
			var bookmark = await GetResponse<DeviceBookmark>(string.Format("/AddDeviceBookmark.php?uid={0}&udid={1}&eid={2}&offset={3}", userId, string.IsNullOrEmpty(udid) ? UDID : udid, episodeId, offset));

			_userId = userId;
			return bookmark != null && bookmark.Id > 0;
		}

		public async Task<bool> AddBookmark(int userId, int episodeId, int offset, string udid = null)
		{
			var bookmark = await GetResponse<UserBookmark>(string.Format("/AddBookmark.php?uid={0}&udid={1}&eid={2}&offset={3}", userId, string.IsNullOrEmpty(udid) ? UDID : udid, episodeId, offset));

			_userId = userId;
			return bookmark != null && bookmark.Id > 0;
		}

		/// <summary>
		/// Success is judged by a code="0" substring in the raw text; a failed request (null)
		/// counts as failure.
		/// </summary>
		public async Task<bool> DeleteDeviceBookmark(int episodeId, string udid = null)
		{
			var data = await GetResponseString(String.Format("/DeleteDeviceBookmark.php?udid={0}&eid={1}", string.IsNullOrEmpty(udid) ? UDID : udid, episodeId));

			return data != null && data.Contains(@"code=""0""");
		}

		public async Task<bool> DeleteBookmark(int userId, int episodeId, string udid = null)
		{
			var data = await GetResponseString(String.Format("/DeleteBookmark.php?uid={0}&udid={1}&eid={2}", userId, string.IsNullOrEmpty(udid) ? UDID : udid, episodeId));

			return data != null && data.Contains(@"code=""0""");
		}

		public async Task<StudentBookmarksLogin> StudentBookmarkLogin(int userId, string email, string password)
		{
			return await GetResponse<StudentBookmarksLogin>(String.Format("/AllowStudentBookMark.php?uid={0}&email={1}&password={2}", userId, Uri.EscapeDataString(email), Uri.EscapeDataString(password)));
		}

		public async Task<bool> AddFavorite(int userId, int storyId)
		{
			_userId = userId;
			var data = await GetResponse<AddFavoriteResponse>(String.Format("/AddFavorite.php?uid={0}&fid={1}", userId, storyId));
			return data != null && data.Id > 0;
		}


		public async Task<bool> RemoveFavorite(int userId, int storyId)
		{
			_userId = userId;
			var data = await GetResponse<RemoveFavoriteResponse>(String.Format("/RemoveFavorite.php?uid={0}&fid={1}", userId, storyId));
			return data != null && data.Id > 0;
		}

		public async Task<PlayList> GetFavorites(int userId)
		{
			var data = await GetResponse<PlayList>(String.Format("/GetStationPlayList.php?uid={0}&sid=favorites&version={1}&mode={2}&override&locale={3}", userId, PVersion, Mode, _locale));
			_userId = userId;
			return data ?? new PlayList();
		}
		public async Task<SearchAttributes> GetSearchAttributes(int userId)
		{
			_userId = userId;

			return await GetResponse<SearchAttributes>(string.Format("/GetAttributeValues.php?uid={0}", userId));
		}

		public async Task<SearchResponse> Search(int userId, string term, int start, int count)
		{
			_userId = userId;
			return await GetResponse<SearchResponse>(string.Format("/Search.php?uid={0}&term={1}&s={2}&c={3}&version={4}&mode={5}&override&locale={6}", userId, Uri.EscapeDataString(term), start, count, PVersion, Mode, _locale));
		}

		public async Task<SearchResponse> AdvancedSearch(int userId, int start, int count, string term, string advanced)
		{
			_userId = userId;
			var url = string.Format("/SearchMV.php?uid={0}&term={1}&s={2}&c={3}&mode={4}&override&locale={5}{6}", userId, Uri.EscapeDataString(term), start, count, Mode, _locale, advanced);
			return await GetResponse<SearchResponse>(url);
		}

		/// <summary>
		/// Appends only the filters that are non-null and non-empty, each escaped, as extra query
		/// parameters. Duration is sent as "dur". The resulting string is passed as the trailing
		/// advanced part of the other overload's URL.
		/// </summary>
		public Task<SearchResponse> AdvancedSearch(int userId, int start, int count, string term, string provider, string type, string age, string grade, string duration, string genre, string author, string narrator)
		{
			_userId = userId;
			var sb = new StringBuilder();
			if (!String.IsNullOrEmpty(term))
			{
				sb.AppendFormat("&term={0}", Uri.EscapeDataString(term));
			}

			if (!String.IsNullOrEmpty(provider))
			{
				sb.AppendFormat("&provider={0}", Uri.EscapeDataString(provider));
			}

			if (!String.IsNullOrEmpty(type))
			{
				sb.AppendFormat("&type={0}", Uri.EscapeDataString(type));
			}

			if (!String.IsNullOrEmpty(age))
			{
				sb.AppendFormat("&age={0}", Uri.EscapeDataString(age));
			}

			if (!String.IsNullOrEmpty(grade))
			{
				sb.AppendFormat("&grade={0}", Uri.EscapeDataString(grade));
			}

			if (!String.IsNullOrEmpty(duration))
			{
				sb.AppendFormat("&dur={0}", Uri.EscapeDataString(duration));
			}

			if (!String.IsNullOrEmpty(genre))
			{
				sb.AppendFormat("&genre={0}", Uri.EscapeDataString(genre));
			}

			if (!String.IsNullOrEmpty(author))
			{                
				sb.AppendFormat("&author={0}", Uri.EscapeDataString(author));
			}

			if (!String.IsNullOrEmpty(narrator))
			{
				sb.AppendFormat("&narrator={0}", Uri.EscapeDataString(narrator));
			}

			return AdvancedSearch(userId, start, count, term, sb.ToString());
		}

		public async Task<RecentStories> GetHistory(int userId)
		{
			var data = await GetResponse<RecentStories>(String.Format("/GetRecentFeedList.php?uid={0}&version={1}&mode={2}&override&locale={3}", userId, PVersion, Mode, _locale));

			_userId = userId;
			return data;
		}

		/// <summary>
		/// The optional student id and creation time are added only when supplied; the time is
		/// formatted with the invariant culture and then escaped, so the value does not depend on
		/// the device locale.
		/// </summary>
		public async Task<bool> PostUsage(int userId, int storyId, int episodeId, int completed, int totalListeningTime, string studentId = null, DateTime? created = null)
		{
			_userId = userId;


			return await ExecuteUrl(
				string.Format("/PostUsage.php?udid={0}&uid={1}&sid=0&fid={2}&eid={3}&completed={4}&timezone={5}&tlt={6}&version={7}&mode={8}&override&locale={9}&andv={10}{11}{12}"
				, UDID, userId, storyId, episodeId, completed, Timezone, totalListeningTime, PVersion, Mode, _locale, Constants.AndroidBuildNumber
				, string.IsNullOrEmpty(studentId) ? "" : string.Format("&student_id={0}", studentId)
				, created.HasValue ? string.Format("&created={0}", Uri.EscapeDataString(created.Value.ToString(CultureInfo.InvariantCulture))) : ""));
		}

		public async Task<bool> EmailUs(int userId, string email, string message, string version, string mode = null, string udid = null)
		{
			_userId = userId;
			return await ExecuteUrl(String.Format("/FeedbackPost.php?uid={0}&udid={1}&email={2}&sid=0&fid=0&mode={3}&version={4}&msg={5}", userId, (udid ?? UDID), Uri.EscapeDataString(email), (mode ?? Mode), version, Uri.EscapeDataString(message)));
		}

		/// <summary>
		/// Picks the product list for the given mode ("Android", "Amazon", otherwise iOS). Any
		/// exception, such as a missing platform section, returns null.
		/// </summary>
		public async Task<List<Product>> GetProductIds(int userId, string mode = null)
		{
			try {
				_userId = userId;
				if (String.IsNullOrEmpty(mode))
					mode = Mode;
				var products = await GetResponse<Products>(String.Format("/GetProductIDs.php?uid={0}", userId));
				switch (mode) {
					case "Android":
						return products.Android.Products;
					case "Amazon":
						return products.Amazon.Products;
				}
				return products.iOS.Products;
			} catch {
				return null;
			}
		}

		/// <summary>
		/// Posts the purchase data as a form-encoded body and deserializes the XML reply. A
		/// transport error, an empty body or a parse failure all leave the result null. The Amazon
		/// and iOS variants below follow the same pattern with their own fields and endpoints.
		/// </summary>
		public async Task<AndroidLicenseResopnse> AndroidActivateLicense(int userId, string receipt, string receiptSignature, string token, string productId, string billingAPIVersion = "3.0", string udid = null)
		{
			_userId = userId;
			AndroidLicenseResopnse response = null;
			try
			{
				var data = new NameValueCollection();
				data["uid"] = userId.ToString(CultureInfo.InvariantCulture);
				data["udid"] = string.IsNullOrEmpty(udid) ? UDID : udid;
				data["receipt"] = receipt;
				data["receiptSignature"] = receiptSignature;
				data["productID"] = productId;
				data["token"] = token;
				data["billingAPIVersion"] = billingAPIVersion;
				using (var client = new WebClient())
				{
					client.Headers["Content-Type"] = "application/x-www-form-urlencoded";

					var result = await client.UploadValuesTaskAsync(String.Format("{0}/ActivateAndroidLicense.php", BaseUrl), "POST", data);
					var content = Encoding.UTF8.GetString(result);

					if (!String.IsNullOrEmpty(content))
					{
						using (var reader = CreateXmlReader(content))
						{
							try
							{
								response = (AndroidLicenseResopnse)new XmlSerializer(typeof(AndroidLicenseResopnse)).Deserialize(reader);
							}
							catch (InvalidOperationException) {}
							catch (Exception e)
							{
							}
						}
					}
				}
			}
			catch (Exception e)
			{
				response = null;
			}
			return response;
		}

		public async Task<AndroidLicenseResopnse> AmazonActivateLicense(int userId, string appUserId, string json, string udid = null)
		{
			_userId = userId;
			AndroidLicenseResopnse response = null;
			try
			{
				var data = new NameValueCollection();
				data["uid"] = userId.ToString(CultureInfo.InvariantCulture);
				data["udid"] = string.IsNullOrEmpty(udid) ? UDID : udid;
				data["appUserId"] = appUserId;
				data["receipt"] = json;
				using (var client = new WebClient())
				{
					client.Headers["Content-Type"] = "application/x-www-form-urlencoded";

					var result = await client.UploadValuesTaskAsync(String.Format("{0}/ActivateAmazonLicense.php", BaseUrl), "POST", data);
					var content = Encoding.UTF8.GetString(result);

					if (!String.IsNullOrEmpty(content))
					{
						using (var reader = CreateXmlReader(content))
						{
							try
							{
								response = (AndroidLicenseResopnse)new XmlSerializer(typeof(AndroidLicenseResopnse)).Deserialize(reader);
							}
							catch (InvalidOperationException) {}
							catch (Exception e)
							{
							}
						}
					}
				}
			}
			catch (Exception e)
			{
				response = null;
			}
			return response;
		}

		public async Task<IOSLicenseResponse> IOSActivateLicense(int userId, string receipt, int productType, string udid = null)
		{
			_userId = userId;
			IOSLicenseResponse response = null;
			try
			{
				var data = new NameValueCollection();
				data["uid"] = userId.ToString(CultureInfo.InvariantCulture);
				data["udid"] = string.IsNullOrEmpty(udid) ? UDID : udid;
				data["receipt"] = receipt;
				data["type"] = productType.ToString();
				using (var client = new WebClient())
				{
					client.Headers["Content-Type"] = "application/x-www-form-urlencoded";

					var result = await client.UploadValuesTaskAsync(String.Format("{0}/ActivateLicense.php", BaseUrl), "POST", data);
					var content = Encoding.UTF8.GetString(result);

					if (!String.IsNullOrEmpty(content))
					{
						using (var reader = CreateXmlReader(content))
						{
							try
							{
								response = (IOSLicenseResponse)new XmlSerializer(typeof(IOSLicenseResponse)).Deserialize(reader);
							}
							catch (InvalidOperationException) {}
							catch (Exception e)
							{
							}
						}
					}
				}
			}
			catch (Exception e)
			{
				response = null;
			}
			return response;
		}

		/// <summary>
		/// GetResponseAsync throws for non-success status codes, and the catch turns that into
		/// false, so true means HTTP 200 only.
		/// </summary>
		private async Task<bool> ExecuteUrl(string url)
		{
			bool result;
			try
			{
				var req = WebRequest.Create(String.Format("{0}{1}", BaseUrl, url));
				req.Headers.Add("Android", "true");
				req.Headers.Add("Android-Model", Build.Model);
				req.Headers.Add("Android-Build-Version", Constants.AndroidBuildNumber);
				req.Headers.Add("Android-Target", "Google");
				using (var response = await req.GetResponseAsync())
					result = ((HttpWebResponse)response).StatusCode == HttpStatusCode.OK;
			} catch (Exception e) {
				result = false;
			}
			return result;
		}

		/// <summary>
		/// Returns the body as text, or null on any exception; callers treat null and empty alike.
		/// </summary>
		private async Task<string> GetResponseString(string url)
		{
			string result;
			try
			{
				var webClient = new WebClient();
				// The startup check sends device model, product and SDK level headers in place of
				// the plain "Android" flag; the build and target headers below go on every
				// request.
				if (url.Contains("StartupChecks.php"))
				{
					webClient.Headers.Add("Android-Model", Build.Model);
					webClient.Headers.Add("Android-Product", Build.Product);
					webClient.Headers.Add("Android-SdkInt", Build.VERSION.SdkInt.ToString());
				}
				else
				{
					webClient.Headers.Add("Android", "true");
				}
				webClient.Headers.Add("Android-Build-Version", Constants.AndroidBuildNumber);
				webClient.Headers.Add("Android-Target", "Google");
				result = await webClient.DownloadStringTaskAsync(String.Format("{0}{1}", BaseUrl, url));
			} catch (Exception e) {
				result = null;
			}
			return result;
		}

		/// <summary>
		/// Never returns null: an empty response or a deserialization error leaves the new T(), so
		/// callers see default property values such as Id 0.
		/// </summary>
		protected async Task<T> GetResponse<T> (string url) where T: new()
		{
			var result = new T();
			var response = await GetResponseString(url);
			if (!string.IsNullOrEmpty(response))
			{
				using (var xmlReader = CreateXmlReader(response))
				{
					try
					{
						result = (T)new XmlSerializer(typeof(T)).Deserialize(xmlReader);
					}
					catch (InvalidOperationException) { }
					catch (Exception) { }
				}
			}
			return result;
		}

		/// <summary>
		/// Any document with a DTD makes reading throw, and callers catch that as a parse failure;
		/// with no resolver, no external resources are fetched.
		/// </summary>
		private static XmlReader CreateXmlReader(string xml)
		{
			return XmlReader.Create(new StringReader(xml), new XmlReaderSettings { DtdProcessing = DtdProcessing.Prohibit, XmlResolver = null });
		}

		/// <summary>
		/// Re-serializes the element and deserializes it as T only when its root matches what
		/// XmlSerializer expects for T; otherwise it returns a fresh T. Errors are reported through
		/// EmailException.
		/// </summary>
		private static T ConvertNode<T>(XElement element) where T : new()
		{
			var result = new T();
            var xml = element.ToString();
			try
			{
				if (!String.IsNullOrEmpty(xml))
				{
					try
					{
						using (var reader = XmlReader.Create(new StringReader(xml)))
						{
							if (new XmlSerializer(typeof(T)).CanDeserialize(reader))
								result = (T)new XmlSerializer(typeof(T)).Deserialize(reader);
                        }
					} catch (InvalidOperationException e) {
						EmailException(JsonConvert.SerializeObject(e, Newtonsoft.Json.Formatting.Indented, new JsonSerializerSettings { ReferenceLoopHandling = ReferenceLoopHandling.Ignore }));
					} catch (Exception e) {
						EmailException(JsonConvert.SerializeObject(e, Newtonsoft.Json.Formatting.Indented, new JsonSerializerSettings { ReferenceLoopHandling = ReferenceLoopHandling.Ignore }));
					}
                }
			} catch (Exception e) {
				EmailException(JsonConvert.SerializeObject(e, Newtonsoft.Json.Formatting.Indented, new JsonSerializerSettings { ReferenceLoopHandling = ReferenceLoopHandling.Ignore }));
			}
			return result;
		}

		/// <summary>
		/// Fire-and-forget error report: the body carries the last recorded user id, UDID and the
		/// error text, and any failure while setting up or starting the send is swallowed.
		/// </summary>
		public static void EmailException(string error)
		{
			try
			{
				var client = new SmtpClient();
				var cred = new NetworkCredential ("YOUR_SMTP_USERNAME", "YOUR_SMTP_PASSWORD");
				var message = new MailMessage();
				client.Host = "mailtrap.io";
				client.Port = 2525;
				client.EnableSsl = true;
				client.UseDefaultCredentials = false;
				client.Credentials = cred;

				message.From = new MailAddress("android@welvevia.example");
				message.Subject = string.Format("Exception - Services - Build {0}", Constants.AndroidBuildNumber);
				message.IsBodyHtml = false;
				message.Body = string.Format("User Id: {0}\nMAC Address: {1}\n\nError:\n{2}", _userId, UDID, error);
				message.To.Add("errors@welvevia.example");
				// The message and client must live until the asynchronous send finishes, so both
				// are disposed in the completion handler rather than with using.
				client.SendCompleted += (sender, args) => { message.Dispose(); client.Dispose(); };
				client.SendAsync(message, null);
			}
			catch (SmtpException) { }
			catch (Exception) { }
		}

		/// <summary>
		/// Turns each of up to 64 ASCII password characters into two Digits64 characters. The high
		/// and low four bits are each shifted by the next key character and wrapped modulo 64.
		/// Example with key "AB" and password "A" (65): high 4+65=69 wraps to 5 giving 'F', low
		/// 1+66=67 wraps to 3 giving 'D', so the result is "FD".
		/// </summary>
		public static string Encrypt(string password, string udid = null)
		{
			if (string.IsNullOrEmpty(udid))
				udid = UDID;

			// Two output characters per input character for at most 64 characters, plus room for a
			// terminator.
			var output = new char[2 * MaxPassword + 1];
			var keyLength = udid.Length;
			var inputIndex = 0;
			var outputIndex = 0;
			var passwordBytes = Encoding.ASCII.GetBytes(password.ToCharArray());
			var keyBytes = Encoding.ASCII.GetBytes(udid.ToCharArray());
			var passwordChars = Encoding.ASCII.GetChars(passwordBytes, 0, passwordBytes.Length > MaxPassword ? MaxPassword : passwordBytes.Length);
			var keyChars = Encoding.ASCII.GetChars(keyBytes, 0, keyBytes.Length > MaxPassword ? MaxPassword : keyBytes.Length);
			while (inputIndex < passwordChars.Length)
			{
				int value = passwordChars[inputIndex];
				var highNibble = value >> 4;
				// The key index advances with each output character, so the high and low halves of
				// one input character use consecutive key characters.
				var highDigit = highNibble + keyChars[outputIndex % keyLength];
				while (highDigit >= MaxPassword)
					highDigit -= MaxPassword;
				output[outputIndex] = Digits64[highDigit];
				++outputIndex;
				var highBits = highNibble << 4;
				// Subtracting the shifted high bits leaves the low four bits, in the range 0..15.
				var lowNibble = passwordChars[inputIndex] - highBits;
				var lowDigit = lowNibble + keyChars[outputIndex % keyLength];
				while (lowDigit >= MaxPassword)
					lowDigit -= MaxPassword;
				output[outputIndex] = Digits64[lowDigit];
				++inputIndex;
				++outputIndex;
			}
			output[outputIndex] = '\0';
			// Unused slots stay '\0' and are filtered out, so the string is exactly twice the
			// input length.
			return new string(output.Where(c => c != '\0').ToArray());
		}

		/// <summary>
		/// Reverses Encrypt by reading two characters per output character and subtracting the same
		/// key characters modulo 64. Tracing "FD" with key "AB": 'F' is position 5, and 5-65=-60
		/// becomes 4, giving 64; 'D' is position 3, and 3-66=-63 becomes 1, so the output is
		/// 64|1=65, 'A'.
		/// </summary>
		public static string Decrypt(string encrypted, string udid = null)
		{
			if (string.IsNullOrEmpty(udid))
				udid = UDID;
			var output = new char[128];
			var keyLength = udid.Length;
			var inputIndex = 0;
			var outputIndex = 0;
			var encryptedBytes = Encoding.Default.GetBytes(encrypted.ToCharArray());
			var keyBytes = Encoding.Default.GetBytes(udid.ToCharArray());
			var encryptedChars = Encoding.ASCII.GetChars(encryptedBytes, 0, encryptedBytes.Length > MaxPassword ? MaxPassword : encryptedBytes.Length);
			var keyChars = Encoding.ASCII.GetChars(keyBytes, 0, keyBytes.Length > MaxPassword ? MaxPassword : keyBytes.Length);
			while (inputIndex < encryptedChars.Length)
			{
				var current = encryptedChars[inputIndex];
				var highPosition = FindInDigits64(current);
				var highKeyIndex = inputIndex % keyLength;
				// Uses the input index as key position, which matches Encrypt's output index, so
				// the same key character is subtracted as was added.
				var highNibble = highPosition - keyChars[highKeyIndex];
				while (highNibble <= 0)
					highNibble += MaxPassword;
				// Sets the high four bits; the low bits are OR-ed in from the second character.
				output[outputIndex] = (char)(highNibble << 4);
				++inputIndex;
				current = encryptedChars[inputIndex];
				var lowPosition = FindInDigits64(current);
				var lowKeyIndex = inputIndex % keyLength;
				var lowNibble = lowPosition - keyChars[lowKeyIndex];
				while (lowNibble < 0)
					lowNibble += MaxPassword;
				output[outputIndex] |= (char)lowNibble;
				++inputIndex;
				++outputIndex;
			}
			return new string(output.Where(c => c != '\0').ToArray());
		}

		/// <summary>
		/// Returns the character's index in Digits64, or -1 when it is not in the alphabet.
		/// </summary>
		private static int FindInDigits64(int value)
		{
			var position = 0;
			var digits64 = Digits64;
			for (var index = 0; index < digits64.Length; ++index)
			{
				var ch = digits64[index];
				if (ch == value)
					return position;
				++position;
			}
			return -1;
		}
	}
}
