/*
 * Maps XML replies (feed, title_list, results, user and bookmark elements) onto plain classes
 * through XmlSerializer attributes. Raw attribute text is kept in serialized string properties,
 * while XmlIgnore properties expose parsed or derived values such as the episode id, rating count,
 * yes/no flags and license expiration. Some setters convert during deserialization: the published
 * text becomes a nullable DateTime, the license state integer becomes an enum, and Unix seconds
 * become a local DateTime. StoryList wraps a list of stories together with a count element.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Globalization;
using System.Xml.Serialization;

namespace SELRITRO.Core.Models
{
    [XmlRoot("feed")]
    public class Story
    {
        [XmlAttribute("id")]
        public int Id { get; set; }

        /// <summary>
        /// Fid is an alias for Id, so whichever of the "id" or "fid" attributes is read last wins,
        /// and serializing writes the same number under both names.
        /// </summary>
        [XmlAttribute("fid")]
        public int Fid
        {
            get { return Id; }
            set { Id = value; }
        }

        [XmlAttribute("name")]
        public string Name { get; set; }

        [XmlAttribute("author")]
        public string Author { get; set; }

        [XmlAttribute("narrator")]
        public string Narrator { get; set; }

        [XmlAttribute("publisher")]
        public string Publisher { get; set; }

        [XmlAttribute("type")]
        public string Type { get; set; }

        [XmlAttribute("age")]
        public string Age { get; set; }

        [XmlAttribute("abridged")]
        public string Abridged { get; set; }

        [XmlAttribute("description")]
        public string Description { get; set; }

        [XmlAttribute("totalDuration")]
        public string FormattedDuration { get; set; }

        [XmlAttribute("thumbnailURL")]
        public string Thumbnail { get; set; }

        [XmlAttribute("thumbnailURL_328")]
        public string Thumbnail328 { get; set; }

        [XmlAttribute("thumbnailURL_430")]
        public string Thumbnail430 { get; set; }

        [XmlAttribute("offset")]
        public int Offset { get; set; }

        [EditorBrowsable(EditorBrowsableState.Never)]
        [XmlAttribute("id_Episode")]
        public string IdEpisode { get; set; }

        /// <summary>
        /// Parsed from IdEpisode, falling back to the first episode's Id. For example, IdEpisode
        /// "12" gives 12, and a non-numeric IdEpisode with a first episode of Id 7 gives 7. A
        /// failed parse with no episodes returns the 0 that TryParse leaves behind.
        /// </summary>
        [XmlIgnore]
        public int Episode
        {
            get
            {
                int ep;
                if (!int.TryParse(IdEpisode, out ep) && Episodes.Count > 0)
                {
                    ep = Episodes[0].Id;
                }
                return ep;
            }
        }

        [XmlAttribute("cached")]
        public bool Cached { get; set; }

        [XmlAttribute("episodeURL")]
        public string AudioUrl { get; set; }

        [XmlAttribute("duration")]
        public double Duration { get; set; }

        [XmlAttribute("skippable")]
        public bool Skippable { get; set; }

        [XmlIgnore]
        public DateTime? Published { get; set; }

        /// <summary>
        /// Converts in both directions with the fixed pattern yyyy-MM-dd HH:mm:ss. A null Published
        /// serializes as an empty string and an empty attribute reads back as null. ParseExact
        /// throws FormatException for text of any other shape, for example a date without its time
        /// part.
        /// </summary>
        [XmlAttribute("published")]
        public string PublishedDateTimeString
        {
            get { return Published != null ? Published.Value.ToString("yyyy-MM-dd HH:mm:ss") : string.Empty; }
            set { Published = string.IsNullOrEmpty(value) ? (DateTime?)null : DateTime.ParseExact(value, "yyyy-MM-dd HH:mm:ss", CultureInfo.InvariantCulture); }
        }

        [XmlAttribute("displayAds")]
        public bool DisplayAds { get; set; }

        [XmlElement("episode")]
        public List<Episode> Episodes { get; set; }

        [XmlIgnore]
        public bool IsFavorite { get; set; }

        [EditorBrowsable(EditorBrowsableState.Never)]
        [XmlAttribute("ratingCount")]
        public string RatingCount { get; set; }

        /// <summary>
        /// TryParse sets the count to 0 on failure, so a missing or non-numeric ratingCount reads
        /// as 0.
        /// </summary>
        [XmlIgnore]
        public int Ratings
        {
            get { int c; int.TryParse(RatingCount, out c); return c; }
        }

        [XmlAttribute("rating")]
        public int Rating { get; set; }

        [XmlAttribute("userRating")]
        public int MyRating { get; set; }

        /// <summary>
        /// Prefers the user's own rating and uses the overall Rating only while MyRating is 0. For
        /// example, MyRating 0 with Rating 4 gives 4, and MyRating 5 gives 5.
        /// </summary>
        [XmlIgnore]
        public float AverageRating
        {
            get { return MyRating == 0 ? Rating : MyRating; }
        }

        [XmlAttribute("grade")]
        public string Grade { get; set; }

        [XmlAttribute("language")]
        public string Language { get; set; }

        [XmlAttribute("ar_vch_fiction")]
        public string Fiction { get; set; }

        [XmlAttribute("ar_i_reading_level")]
        public string ATOS { get; set; }

        [XmlAttribute("ar_i_ar_points")]
        public string ARPoints { get; set; }

        [XmlAttribute("lexile_score")]
        public string Lexile { get; set; }
        
        [XmlIgnore]
        public bool Consumed { get; set; }
    }

    public class Episode
    {
        [XmlAttribute("id")]
        public int Id { get; set; }

        [XmlAttribute("title")]
        public string Title { get; set; }

        [XmlAttribute("duration")]
        public double Duration { get; set; }

        [XmlAttribute("url")]
        public string AudioUrl { get; set; }

        [EditorBrowsable(EditorBrowsableState.Never)]
        [XmlAttribute("offset")]
        public string OffsetAsString { get; set; }

        /// <summary>
        /// Returns null when the attribute is absent, empty or not an integer, so "no offset" stays
        /// distinct from an offset of 0, unlike Story.Offset.
        /// </summary>
        [XmlIgnore]
        public int? Offset
        {
            get
            {
                int offs;
                if (!string.IsNullOrEmpty(OffsetAsString) && int.TryParse(OffsetAsString, out offs))
                    return offs;
                else
                    return null;
            }
        }
    }

    /// <summary>
    /// Each "feed" child element is deserialized as a Story, and "listStats" carries the count.
    /// </summary>
    [XmlRoot("title_list")]
    public class StoryList
    {
        [XmlElement("listStats")]
        public ListStats Stats { get; set; }

        [XmlElement("feed")]
        public List<Story> Stories { get; set; }
    }

    public class ListStats
    {
        [XmlAttribute("count")]
        public int Count { get; set; }
    }

    [XmlRoot("results")]
    public class StudentBookmarksLogin
    {
        private string _message;

        [XmlAttribute("relationship")]
        public string Relationship { get; set; }

        [XmlAttribute("allow")]
        public string AllowString { get; set; }

        /// <summary>
        /// True only for "yes" in any letter case under invariant comparison. Null, empty, "no" or
        /// "true" all give false.
        /// </summary>
        [XmlIgnore]
        public bool Allow
        {
            get { return !string.IsNullOrEmpty(AllowString) && AllowString.Equals("yes", StringComparison.InvariantCultureIgnoreCase); }
        }

        [XmlAttribute("studentID")]
        public int StudentId { get; set; }

        /// <summary>
        /// The getter never returns null, so callers can test Length or compare without a null
        /// check.
        /// </summary>
        [XmlAttribute("message")]
        public string Message
        {
            get { return _message ?? string.Empty; }
            set { _message = value; }
        }

    }


    [XmlRoot("user")]
    public class User
    {
        private string _error;
        private string _result;
        private string _message;

        [XmlAttribute("id")]
        public int Id { get; set; }

        [XmlAttribute("email")]
        public string Email { get; set; }

        [XmlAttribute("result")]
        public string Result
        {
            get { return _result ?? string.Empty; }
            set { _result = value; }
        }

        [XmlAttribute("message")]
        public string Message
        {
            get { return _message ?? string.Empty; }
            set { _message = value; }
        }

        /// <summary>
        /// Copies the error text into Message when Message is still empty, so Message also carries
        /// errors. A message attribute assigned after this replaces the copied text.
        /// </summary>
        [XmlAttribute("error")]
        public string Error
        {
            get { return _error; }
            set
            {
                _error = value;
                if (string.IsNullOrEmpty(Message))
                {
                    Message = _error;
                }
            }
        }

        [XmlAttribute("epx")]
        public string EncodedPassword { get; set; }

        [XmlAttribute("shares")]
        public int Shares { get; set; }

        [XmlIgnore]
        public LicenseState State { get; set; }

        /// <summary>
        /// Casts in both directions with no range check, so any integer becomes a LicenseState,
        /// even one with no named member.
        /// </summary>
        [XmlAttribute("licenseState")]
        public int StateInt
        {
            get { return (int)State; }
            set { State = (LicenseState)value; }
        }

        /// <summary>
        /// Seconds since the Unix epoch. The setter adds the value to the epoch and converts the
        /// result to local time; for example, 86400 becomes one day after the epoch, shown locally.
        /// The getter subtracts the epoch converted to local time, reversing that step.
        /// </summary>
        [XmlAttribute("licenseExpiration")]
        public double ExpirationTimeStamp
        {
            get
            {
                return (Expiration - new DateTime(1970, 1, 1).ToLocalTime()).TotalSeconds;
            }
            set
            {
                var timestamp = new DateTime(1970, 1, 1, 0, 0, 0, 0);
                timestamp = timestamp.AddSeconds(value).ToLocalTime();
                Expiration = timestamp;
            }
        }

        /// <summary>
        /// Holds DateTime.MinValue when no licenseExpiration attribute was read.
        /// </summary>
        [XmlIgnore]
        public DateTime Expiration { get; set; }

        [XmlAttribute("licenseDevicesRemaining")]
        public int DevicesRemaining { get; set; }

        [XmlAttribute("supportStudentBookmarks")]
        public string SupportStudentBookmarks { get; set; }

        /// <summary>
        /// Compares against "yes" ignoring case under the current culture, unlike Allow, which uses
        /// the invariant culture.
        /// </summary>
        [XmlIgnore]
        public bool StudentBookmarks
        {
            get { return !string.IsNullOrEmpty(SupportStudentBookmarks) && SupportStudentBookmarks.Equals("yes", StringComparison.CurrentCultureIgnoreCase); }
        }
    }

    [XmlRoot("bookmark")]
    public class UserBookmark
    {
        [XmlAttribute("id")]
        public int Id { get; set; }
    }

}
