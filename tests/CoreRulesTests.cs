/*
 * Checks, without a device, the password encoding in Services and how XmlSerializer fills User and
 * Story from XML attributes and child elements. Each test builds its models from an inline XML
 * string through Parse, so no server or file is involved.
 */
using System;
using System.IO;
using System.Xml.Serialization;
using SELRITRO.Core;
using SELRITRO.Core.Models;
using Xunit;

namespace SELRITRO.Tests
{
	// The sign-in job's rules that need no host: the password encoding of the protocol and the
	// XML the app's models read.
	public class CoreRulesTests
	{
		const string Udid = "3f2a9c41d07be655";

		/// <summary>
		/// Builds a new XmlSerializer for T on every call, so each test parses on its own;
		/// malformed XML throws from Deserialize and fails the test.
		/// </summary>
		static T Parse<T> (string xml) => (T)new XmlSerializer (typeof (T)).Deserialize (new StringReader (xml));

		[Fact]
		public void PasswordEncodingRoundTripsAndMatchesTheStoredEpx ()
		{
			// The device id is a second input to Encrypt: the result must decrypt with the same
			// id, repeat exactly for the same inputs, and change when either the password or the
			// id changes.
			var epx = Services.Encrypt ("Secret-42", Udid);

			Assert.Equal ("Secret-42", Services.Decrypt (epx, Udid));
			Assert.Equal (epx, Services.Encrypt ("Secret-42", Udid));
			Assert.NotEqual (epx, Services.Encrypt ("Secret-43", Udid));
			Assert.NotEqual (epx, Services.Encrypt ("Secret-42", "another-device-id"));
		}

		[Fact]
		public void UserReadsExpiryStateAndStudentBookmarks ()
		{
			var user = Parse<User> ("<user id=\"7\" email=\"a@b.example\" result=\"success\" licenseState=\"1\" licenseExpiration=\"1767225600\" supportStudentBookmarks=\"YES\"/>");

			Assert.Equal (7, user.Id);
			// A licenseState of 1 must be read as TrialExpired.
			Assert.Equal (LicenseState.TrialExpired, user.State);
			// Expiration is compared after ToUniversalTime, so the check holds in any host time
			// zone.
			Assert.Equal (new DateTime (2026, 1, 1, 0, 0, 0, DateTimeKind.Utc), user.Expiration.ToUniversalTime ());
			Assert.True (user.StudentBookmarks);
			// The first user's flag was upper-case YES; a lower-case no must read as false.
			Assert.False (Parse<User> ("<user id=\"7\" supportStudentBookmarks=\"no\"/>").StudentBookmarks);
		}

		[Fact]
		public void UserErrorFillsOnlyAnEmptyMessage ()
		{
			Assert.Equal ("Bad udid", Parse<User> ("<user error=\"Bad udid\"/>").Message);
			// An existing message attribute wins over error; error is copied in only when the
			// message would otherwise be empty.
			Assert.Equal ("userNotFound", Parse<User> ("<user message=\"userNotFound\" error=\"Bad udid\"/>").Message);
			Assert.Equal (string.Empty, new User ().Message);
		}

		[Fact]
		public void StoryReadsItsEpisodesAndFallsBackToTheFirstEpisode ()
		{
			var story = Parse<Story> ("<feed id=\"12\" name=\"The Fox\" ratingCount=\"4\"><episode id=\"120\" title=\"Part 1\" duration=\"60\" url=\"http://app.welvevia.example/a/120.wav\"/><episode id=\"121\" title=\"Part 2\" duration=\"30\" url=\"http://app.welvevia.example/a/121.wav\"/></feed>");

			Assert.Equal (12, story.Id);
			Assert.Equal (2, story.Episodes.Count);
			Assert.Equal ("http://app.welvevia.example/a/121.wav", story.Episodes[1].AudioUrl);
			// With no id_Episode the first episode's id, 120, is used; with id_Episode 121 that
			// value wins even though only episode 120 is listed.
			Assert.Equal (120, story.Episode);
			Assert.Equal (121, Parse<Story> ("<feed id=\"12\" id_Episode=\"121\"><episode id=\"120\"/></feed>").Episode);
		}
	}
}
