// Reply shapes of the stand-in for the app's web service: the XML elements the app's models read, the episode WAV and the thumbnail image.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text;
using System.Xml.Linq;
using Microsoft.AspNetCore.Http;

namespace StandInServer
{
	public static class Replies
	{
		public const string PublicBase = "http://app.welvevia.example";

		/// <summary>An 8x8 blue PNG, the thumbnail of every story.</summary>
		public static readonly byte[] Thumbnail = Convert.FromBase64String("iVBORw0KGgoAAAANSUhEUgAAAAgAAAAICAIAAABLbSncAAAAEUlEQVR42mNwa9qCFTEMLQkAA3NfAXI24n8AAAAASUVORK5CYII=");

		public static IResult Xml(XElement root)
		{
			return Results.Text("<?xml version=\"1.0\" encoding=\"UTF-8\"?>" + root.ToString(SaveOptions.DisableFormatting), "text/xml; charset=utf-8");
		}

		/// <summary>An attribute, or nothing when the value is null (so ints are omitted rather than sent empty).</summary>
		public static XAttribute A(string name, object value)
		{
			if (value == null)
				return null;
			return new XAttribute(name, Convert.ToString(value, CultureInfo.InvariantCulture));
		}

		public static XElement User(Account account, long now, string result = null, string message = null)
		{
			return new XElement("user",
				A("id", account.Id),
				A("email", account.Email),
				A("result", result),
				A("message", message),
				A("licenseState", account.EffectiveLicenseState(now)),
				A("licenseExpiration", account.LicenseExpiration),
				A("supportStudentBookmarks", account.SupportStudentBookmarks ? "yes" : "no"));
		}

		public static XElement UserMessage(string result, string message)
		{
			return new XElement("user", A("result", result), A("message", message));
		}

		public static string FormatDuration(double seconds)
		{
			var total = (int)Math.Round(seconds);
			return string.Format(CultureInfo.InvariantCulture, "{0}:{1:00}", total / 60, total % 60);
		}

		public static string AudioUrl(int episodeId)
		{
			return string.Format(CultureInfo.InvariantCulture, "{0}/audio/{1}.wav", PublicBase, episodeId);
		}

		/// <summary>A story as the app's Story model reads it ("feed" with its "episode" children), as seen by listener uid.
		/// episodeId names the episode to start at (id_Episode); offset (ms) is given for bookmarks.</summary>
		public static XElement Feed(StoryEntry story, State state, int uid, int episodeId = 0, int? offset = null)
		{
			var ratings = state.Ratings.Where(r => r.Fid == story.Id).ToList();
			var average = ratings.Count == 0 ? 0 : (int)Math.Round(ratings.Average(r => r.Rating), MidpointRounding.AwayFromZero);
			var mine = ratings.FirstOrDefault(r => r.Uid == uid);
			if (!story.Episodes.Any(e => e.Id == episodeId))
				episodeId = story.Episodes.Count > 0 ? story.Episodes[0].Id : 0;
			return new XElement("feed",
				A("id", story.Id),
				A("name", story.Name),
				A("author", story.Author),
				A("narrator", story.Narrator),
				A("publisher", story.Publisher),
				A("type", story.Type),
				A("age", story.Age),
				A("abridged", story.Abridged),
				A("description", story.Description),
				A("grade", story.Grade),
				A("language", story.Language),
				A("totalDuration", FormatDuration(story.TotalSeconds)),
				A("duration", story.TotalSeconds),
				A("thumbnailURL", string.Format(CultureInfo.InvariantCulture, "{0}/thumbs/{1}.png", PublicBase, story.Id)),
				A("thumbnailURL_328", string.Format(CultureInfo.InvariantCulture, "{0}/thumbs/{1}_328.png", PublicBase, story.Id)),
				A("offset", offset),
				A("id_Episode", episodeId),
				A("ratingCount", ratings.Count),
				A("rating", average),
				A("userRating", mine == null ? (int?)null : mine.Rating),
				A("ar_vch_fiction", story.Fiction),
				A("ar_i_reading_level", story.ReadingLevel),
				A("ar_i_ar_points", story.ArPoints),
				A("lexile_score", story.Lexile),
				story.Episodes.Select(e => new XElement("episode",
					A("id", e.Id),
					A("title", e.Title),
					A("duration", e.Seconds),
					A("url", AudioUrl(e.Id)),
					A("offset", offset != null && e.Id == episodeId ? offset : null))));
		}

		/// <summary>A WAV file (PCM, 8 kHz, 8-bit mono) of silence lasting the given seconds.</summary>
		public static byte[] Wav(double seconds)
		{
			const int rate = 8000;
			var samples = (int)Math.Round(seconds * rate);
			var bytes = new byte[44 + samples];
			var header = new List<byte>();
			header.AddRange(Encoding.ASCII.GetBytes("RIFF"));
			header.AddRange(BitConverter.GetBytes(36 + samples));
			header.AddRange(Encoding.ASCII.GetBytes("WAVEfmt "));
			header.AddRange(BitConverter.GetBytes(16));
			header.AddRange(BitConverter.GetBytes((short)1));      // PCM
			header.AddRange(BitConverter.GetBytes((short)1));      // mono
			header.AddRange(BitConverter.GetBytes(rate));
			header.AddRange(BitConverter.GetBytes(rate));          // bytes per second
			header.AddRange(BitConverter.GetBytes((short)1));      // block align
			header.AddRange(BitConverter.GetBytes((short)8));      // bits per sample
			header.AddRange(Encoding.ASCII.GetBytes("data"));
			header.AddRange(BitConverter.GetBytes(samples));
			header.CopyTo(bytes);
			for (var i = 44; i < bytes.Length; i++)
				bytes[i] = 0x80;
			return bytes;
		}
	}
}
