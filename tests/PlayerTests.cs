/*
 * Drives the app on a Device against Server.Trial with text commands (tap, pick, seek, type,
 * wait), reads the returned screen dumps, then checks the server's JSON state for the records
 * those actions should leave. Records, Uid and Has query that state, and Until polls it because
 * the app sends its changes asynchronously. Each device test signs in with a fresh e-mail, so
 * filtering records by that account's id sees only its own rows. The last two tests run WelveVia's
 * outbox and DownloadProxy in-process, each under its own temporary HOME.
 */
using System;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Text.Json;
using System.Text.RegularExpressions;
using System.Threading;
using System.Threading.Tasks;
using Android.Runtime;
using SELRITRO.Droid;
using SELRITRO.Droid.AsyncCom.Models;
using SELRITRO.Droid.Utils;
using Xunit;

namespace SELRITRO.Tests
{
	// The player jobs (play, segments, rate, favourites, bookmarks) through the app's screens, and the
	// outbox and download proxy rules in-process.
	public class PlayerTests
	{
		const string Audio = "http://app.welvevia.example/audio/";

		/// <summary>
		/// Ten random hex characters make a new account per run, so server records for this e-mail
		/// belong to this test only.
		/// </summary>
		static string NewEmail () => "player-" + Guid.NewGuid ().ToString ("N").Substring (0, 10) + "@example.com";

		/// <summary>
		/// Reads the whole server state again on every call and filters one named array, such as
		/// Usage or Favourites.
		/// </summary>
		static JsonElement[] Records (string kind, Func<JsonElement, bool> match) =>
			Server.Trial.State ().GetProperty (kind).EnumerateArray ().Where (match).ToArray ();

		/// <summary>
		/// Takes element [0], so it throws if no account has this e-mail yet; call it only after
		/// SignIn.
		/// </summary>
		static int Uid (string email) =>
			Records ("Accounts", a => a.GetProperty ("Email").GetString () == email)[0].GetProperty ("Id").GetInt32 ();

		/// <summary>
		/// Polls every 250 ms, seconds × 4 times (80 tries for the default 20 s), then asserts once
		/// more so a timeout fails the test.
		/// </summary>
		static void Until (Func<bool> condition, int seconds = 20)
		{
			for (var i = 0; i < seconds * 4 && !condition (); i++)
				Thread.Sleep (250);
			Assert.True (condition ());
		}

		/// <summary>
		/// Takes the current position from the line "seekBar SeekBar
		/// &lt;position&gt;/&lt;duration&gt;"; the duration must match exactly, and a screen
		/// without that line makes int.Parse throw.
		/// </summary>
		static int Position (string screen, int duration) =>
			int.Parse (Regex.Match (screen, $"seekBar SeekBar ([0-9]+)/{duration}\n").Groups[1].Value);

		static bool Has (JsonElement record, string name, int value) => record.GetProperty (name).GetInt32 () == value;

		// A story of the catalogue by its row in Browse → Browse All → All Stories, Browse opened by the given tap.
		static string OpenStory (Device device, int row, string browse = "layMain_Menu_Browse")
		{
			// The first pick follows the tap directly; the later picks wait for their screen's
			// header, and row counts from 0 in All Stories.
			device.Do ("tap " + browse);
			device.Do ("pick list 0");
			device.WaitFor ("=== BrowseCategoriesStations");
			device.Do ("pick list 0");
			device.WaitFor ("=== BrowseCategoriesStationTitles ===");
			device.Do ($"pick list {row}");
			// The story screen counts as ready only once @btn_pause shows, that is, once playback
			// has started.
			return device.WaitFor ("@btn_pause");
		}

		static string Home (Device device)
		{
			// Backs out at most six times until Main shows; a screen deeper than that leaves
			// WaitFor to fail.
			for (var i = 0; i < 6 && !device.Screen.Contains ("=== Main ==="); i++)
				device.Do ("back");
			return device.WaitFor ("=== Main ===");
		}

		[Fact]
		public void PlayerPlaysRewindsMovesSegmentsReopensAndPostsUsage ()
		{
			using var device = new Device (Server.Trial);
			var email = NewEmail ();
			device.SignIn (email, "secret1");

			// Row 2 opens a three-segment story whose first segment lasts 75000 ms.
			var screen = OpenStory (device, 2);
			Assert.Contains ("\"Maya and the Moon Kite\"", screen);
			Assert.Contains ("SEGMENT 1/3", screen);
			// After 4 s of play the position must lie between 3500 and 10000 ms; the upper slack
			// allows for start-up and screen reads.
			Assert.InRange (Position (device.Do ("wait 4"), 75000), 3500, 10000);
			device.Do ("tap btnRewind");
			Assert.InRange (Position (device.Do ("wait 1"), 75000), 0, 3000);

			device.Do ("tap ivNext");
			// The following segments are recognised by their durations on the seek bar, 20000 and
			// 25000 ms.
			screen = device.WaitFor ("/20000");
			Assert.Contains ("SEGMENT 2/3", screen);
			device.Do ("tap ivNext");
			device.WaitFor ("/25000");
			// Back on the second segment, the way to the first stays open.
			Assert.Contains ("ivPrevious ImageView\n", device.Do ("tap ivPrevious"));
			device.WaitFor ("/20000");
			device.Do ("tap ivPrevious");
			Assert.Contains ("SEGMENT 1/3", device.WaitFor ("/75000"));

			Home (device);
			// From Main, this button reopens the story that was last playing.
			screen = device.Do ("tap img_btnReturnToListen");
			Assert.Contains ("=== StoryMainScreen ===", screen);
			Assert.Contains ("\"Maya and the Moon Kite\"", screen);

			device.Do ("wait 1");
			device.Do ("tap ivPlayPause");
			device.WaitFor ("@btn_play");
			var uid = Uid (email);
			// Pausing leads to a usage record for story 103 with a Tlt of at least 3, after the
			// seconds played above.
			Until (() => Records ("Usage", u => Has (u, "Uid", uid) && Has (u, "Fid", 103) && u.GetProperty ("Tlt").GetInt32 () >= 3).Length > 0);
		}

		[Fact]
		public void TheEndOfAnEpisodeMovesOnAndTheEndOfTheLastStopsAtTheFirst ()
		{
			using var device = new Device (Server.Trial);
			var email = NewEmail ();
			device.SignIn (email, "secret1");

			var screen = OpenStory (device, 7);
			Assert.Contains ("SEGMENT 1/2", screen);
			// On the first segment the previous button is hidden.
			Assert.Contains ("ivPrevious ImageView invisible", screen);

			// Seeking to the middle of the 20000-ms first segment lets it run out, so the player
			// moves to segment 2 by itself and a usage record for episode 1081 must follow.
			device.Do ("seek seekBar 10000");
			device.WaitFor ("SEGMENT 2/2");
			Assert.Contains ("ivNext ImageView invisible", device.WaitFor ("/25000"));
			Until (() => Records ("Usage", u => Has (u, "Uid", Uid (email)) && Has (u, "Eid", 1081)).Length > 0);

			// After the last episode the player waits at the start of the first.
			device.Do ("seek seekBar 15000");
			device.WaitFor ("SEGMENT 1/2");
			device.WaitFor ("@btn_play");
			screen = device.Do ("wait 2");
			Assert.Contains ("SEGMENT 1/2", screen);
			// Two seconds later the position is still 0 on the first segment, so the player
			// stopped there rather than playing on.
			Assert.Contains ("seekBar SeekBar 0/20000", screen);
		}

		[Fact]
		public void RatingAStoryQueuesItAndCountsOneMore ()
		{
			using var device = new Device (Server.Trial);
			var email = NewEmail ();
			device.SignIn (email, "secret1");

			var screen = OpenStory (device, 4);
			// The current count is read from the screen, so the check does not depend on ratings
			// left by earlier runs.
			var count = int.Parse (Regex.Match (screen, "txtRatings TextView \"([0-9]+) Ratings\"").Groups[1].Value);
			Assert.Contains ("ratingDialogBar", device.Do ("tap layRatingBar"));
			device.Do ("rate ratingDialogBar 4");
			device.Do ("tap btnSubmitRatingBarDialog");

			screen = device.WaitFor ($"txtRatings TextView \"{count + 1} Ratings\"");
			Assert.Contains ("currentRating RatingBar rating 4/5", screen);
			var uid = Uid (email);
			// Exactly one rating of 4 from this account for story 105 must reach the server.
			Until (() => Records ("Ratings", r => Has (r, "Uid", uid) && Has (r, "Fid", 105) && Has (r, "Rating", 4)).Length == 1);
		}

		[Fact]
		public void FavouritesAreAddedRemovedListedPlayedAndDeleted ()
		{
			using var device = new Device (Server.Trial);
			var email = NewEmail ();
			device.SignIn (email, "secret1");
			var uid = Uid (email);
			// Counts this account's favourite rows for story 106; every toggle below waits for
			// both the icon and the server before the next tap.
			Func<int> favourites = () => Records ("Favourites", f => Has (f, "Uid", uid) && Has (f, "Fid", 106)).Length;

			Assert.Contains ("btnFavorites ImageView @favorite_empty", OpenStory (device, 5));
			device.Do ("tap btnFavorites");
			device.WaitFor ("btnFavorites ImageView @favorite_full");
			Until (() => favourites () == 1);
			device.Do ("tap btnFavorites");
			device.WaitFor ("btnFavorites ImageView @favorite_empty");
			Until (() => favourites () == 0);
			device.Do ("tap btnFavorites");
			device.WaitFor ("btnFavorites ImageView @favorite_full");
			Until (() => favourites () == 1);

			Home (device);
			device.Do ("tap layMain_Menu_Favorites");
			var screen = device.WaitFor ("[0] The Clockmaker's Cat");
			Assert.Contains ("list ListView 1 rows", screen);
			screen = device.Do ("pick list 0");
			Assert.Contains ("=== StoryMainScreen ===", screen);
			Assert.Contains ("\"The Clockmaker's Cat\"", screen);

			device.Do ("back");
			Assert.Contains ("DeleteStoryButton", device.Do ("tap DeleteImage"));
			// Deleting the only favourite leaves the empty-list text.
			Assert.Contains ("You have no favorites yet.", device.Do ("tap DeleteStoryButton"));
			Until (() => favourites () == 0);

			// A favourite added from another screen shows when the emptied list comes back.
			device.Do ("key menu");
			// The same story is reached through menu_category_btn instead of the main menu's
			// Browse button.
			Assert.Contains ("btnFavorites ImageView @favorite_empty", OpenStory (device, 5, "menu_category_btn"));
			device.Do ("tap btnFavorites");
			device.WaitFor ("btnFavorites ImageView @favorite_full");
			for (var i = 0; i < 4; i++)
				device.Do ("back");
			// Four backs return to the Favourites list, which must now show the newly added story
			// again.
			Assert.Contains ("list ListView 1 rows\n", device.WaitFor ("[0] The Clockmaker's Cat"));
		}

		[Fact]
		public void StudentBookmarksNeedTheStudentsLoginAndPlayFromTheMark ()
		{
			using var device = new Device (Server.Trial);
			device.SignIn ("teacher@maple.example", "maple123");
			// Counts bookmarks by a given student account id for episode 1041.
			Func<int, JsonElement[]> marks = student => Records ("Bookmarks", b => Has (b, "Uid", student) && Has (b, "Eid", 1041));

			OpenStory (device, 3);
			device.Do ("seek seekBar 40000");
			// For this teacher account the bookmark button first asks for a student's login.
			Assert.Contains ("txtBookmarkLoginId", device.Do ("tap btnBookmark"));
			device.Do ("type txtBookmarkLoginId ann");
			device.Do ("type txtBookmarkLoginPassword wrong");
			Assert.Contains ("Invalid student ID or password.", device.Do ("tap btnAddBookmarkLogin"));
			// Dismissing the error keeps the typed id, so only the password is typed again.
			device.Do ("dialog positive");
			device.Do ("type txtBookmarkLoginPassword ann1");
			device.Do ("tap btnAddBookmarkLogin");
			device.WaitFor ("toast: Your Bookmark has been saved!");
			Assert.Contains ("ImageView @bookmark", device.Screen);
			Until (() => marks (5001).Length == 1);
			var offset = marks (5001)[0].GetProperty ("Offset").GetInt32 ();
			// The seek went to 40000 ms, so the saved offset lies between that and 10 s later.
			Assert.InRange (offset, 40000, 50000);

			// Signed in, the student is shown; another student can take over.
			Assert.Contains ("txtCurrentUserName TextView \"ann\"", device.Do ("tap btnBookmark"));
			device.Do ("tap btnChangeUser");
			device.Do ("type txtBookmarkLoginId ben@maple.example");
			device.Do ("type txtBookmarkLoginPassword ben2");
			device.Do ("tap btnAddBookmarkLogin");
			// Once ben signs in, his bookmark is saved under account 5002 without another tap on
			// the bookmark button.
			Until (() => marks (5002).Length == 1);
			Assert.Contains ("txtCurrentUserName TextView \"ben@maple.example\"", device.Do ("tap btnBookmark"));
			device.Do ("tap btnCancelBookmarkLogin");

			Home (device);
			Assert.Contains ("btnViewBookmarks", device.Do ("tap layMain_Menu_Bookmarks"));
			device.Do ("type txtId ann");
			device.Do ("type txtPassword ann1");
			// Viewing bookmarks again takes the student's id and password.
			var screen = device.Do ("tap btnViewBookmarks");
			Assert.Contains ("list ListView 1 rows", screen);
			Assert.Contains ("[0] The Secret of Willow Creek", screen);

			device.Do ("pick list 0");
			// Playback from the bookmark starts at its offset; the 6000-ms slack covers the 2-s
			// wait and loading in the 120000-ms story.
			Assert.InRange (Position (device.Do ("wait 2"), 120000), offset, offset + 6000);

			device.Do ("back");
			device.Do ("type txtId ann");
			device.Do ("type txtPassword ann1");
			device.Do ("tap btnViewBookmarks");
			Assert.Contains ("doDelete", device.Do ("tap DeleteImage"));
			Assert.Contains ("You have no bookmarks yet.", device.Do ("tap doDelete"));
			// Checked without polling, so the server row must be gone by the time the empty list
			// shows.
			Assert.Empty (marks (5001));
		}

		[Fact]
		public void TheBookmarkShowsAtItsPlaceOnTheBar ()
		{
			using var device = new Device (Server.Trial);
			var email = NewEmail ();
			device.SignIn (email, "secret1");
			var uid = Uid (email);

			OpenStory (device, 3);
			device.Do ("seek seekBar 60000");
			// For this account, which signed in with an e-mail and no school, the bookmark is
			// saved directly without a student login.
			device.Do ("tap btnBookmark");
			var screen = device.WaitFor ("ImageView @bookmark");
			Until (() => Records ("Bookmarks", b => Has (b, "Uid", uid)).Length == 1);
			var offset = Records ("Bookmarks", b => Has (b, "Uid", uid))[0].GetProperty ("Offset").GetInt32 ();
			// Bar width 480 × offset / duration; for example, an offset of 60000 in the 120000-ms
			// story gives left 240.
			var left = (int)Math.Round (480 * (offset / 120000f));
			Assert.Contains ($"ImageView @bookmark left {left}", screen);

			// Opened from the list, the mark comes from the saved bookmark.
			Home (device);
			device.Do ("tap layMain_Menu_Bookmarks");
			device.WaitFor ("[0] The Secret of Willow Creek");
			device.Do ("pick list 0");
			Assert.Contains ($"ImageView @bookmark left {left}", device.WaitFor ("ImageView @bookmark"));
		}

		// The app's Personal folder is $HOME/Documents: each in-process test gets its own.
		static T WithHome<T> (Func<T> make)
		{
			// HOME is swapped only while make runs, so anything that reads the Personal path later
			// sees the old value again; the outbox test therefore builds its database path inside
			// make.
			var home = Environment.GetEnvironmentVariable ("HOME");
			Environment.SetEnvironmentVariable ("HOME", Directory.CreateTempSubdirectory ("selritro-home-").FullName);
			try {
				// DoNotVerify returns the path before it exists, and the folder is created so the
				// app can write there.
				Directory.CreateDirectory (Environment.GetFolderPath (Environment.SpecialFolder.Personal, Environment.SpecialFolderOption.DoNotVerify));
				return make ();
			} finally {
				Environment.SetEnvironmentVariable ("HOME", home);
			}
		}

		[Fact]
		public async Task TheOutboxWaitsForTheNetworkSendsInOrderAndKeepsWhatFailed ()
		{
			Server.Trial.Direct ();
			var udid = Guid.NewGuid ().ToString ("N").Substring (0, 16);
			var services = new Core.Services (udid);
			// A new udid gives InitUser a new account, whose id the queued actions use.
			var uid = (await services.InitUser (udid)).Id;
			string db = null;
			var app = WithHome (() => {
				db = Path.Combine (Environment.GetFolderPath (Environment.SpecialFolder.Personal), "async.db3");
				// Created inside WithHome so its database is kept in the temporary Personal
				// folder.
				return new WelveVia (IntPtr.Zero, JniHandleOwnership.DoNotTransfer) { Services = services };
			});
			Func<int, int> favourites = fid => Records ("Favourites", f => Has (f, "Uid", uid) && Has (f, "Fid", fid)).Length;
			try {
				// Adds 101, adds story 999999, removes 101, then adds 102; AddAction returns true
				// for each while the app is offline.
				foreach (var (type, fid) in new[] { ("AddFavorite", 101), ("AddFavorite", 999999), ("RemoveFavorite", 101), ("AddFavorite", 102) })
					Assert.True (await app.AsyncActions.AddAction (new AsyncAction { Type = type, UserId = uid, StoryId = fid }));
				Func<AsyncAction> usage = () => new AsyncAction { Type = "PostUsage", UserId = uid, StoryId = 102, EpisodeId = 1021, Offset = 4000, TotalListeningTime = 4 };
				Assert.True (await app.AsyncActions.AddAction (usage ()));
				// A repeat is queued once the newest matching row, not the oldest, is ten minutes old.
				using (var old = new SQLite.SQLiteConnection (db, storeDateTimeAsTicks: false))
					old.Execute ("UPDATE asyncAction SET Created = ? WHERE Type = 'PostUsage'", DateTime.UtcNow.AddMinutes (-11));
				Assert.True (await app.AsyncActions.AddAction (usage ()));
				Assert.True (await app.AsyncActions.AddAction (usage ()));

				// While not connected, nothing is sent within 2.5 s.
				Thread.Sleep (2500);
				Assert.Equal (0, favourites (102));
				Assert.Empty (Records ("Usage", u => Has (u, "Uid", uid)));

				// Once connected, the queue runs in order: the add and remove of 101 leave no row,
				// and 102 ends with one.
				app.IsConnected = true;
				Until (() => Records ("Usage", u => Has (u, "Uid", uid)).Length == 2);
				Assert.Equal (0, favourites (101));
				Assert.Equal (1, favourites (102));
			} finally {
				// Disconnecting in finally stops further sends even when an assertion failed.
				app.IsConnected = false;
			}
			// Gives any send still running time to finish before the database is read.
			Thread.Sleep (1500);
			using var conn = new SQLite.SQLiteConnection (db);
			var unsent = conn.Table<AsyncAction> ().Where (a => !a.Sent).ToList ();
			// Only the action for story 999999 stays unsent; every other action was marked Sent.
			Assert.Equal (999999, Assert.Single (unsent).StoryId);
		}

		[Fact]
		public async Task TheDownloadProxyCachesWhileOnlineServesLocallyAndCleansUp ()
		{
			Server.Trial.Direct ();
			// Created and started under a temporary HOME so its cache files go there.
			var proxy = WithHome (() => { var p = new DownloadProxy (null); p.Start (); return p; });
			using var http = new HttpClient ();
			string one = Audio + "1011.wav", two = Audio + "1071.wav", missing = Audio + "1.wav";
			try {
				proxy.AddDownloadToQueue (one);
				// Not connected, so the queued download is not fetched.
				Thread.Sleep (1000);
				Assert.False (DownloadProxy.IsCached (one));

				proxy.IsConnected = true;
				proxy.AddDownloadToQueue (new System.Collections.Generic.List<string> { missing, two });
				// The earlier queued URL is fetched once connected, the missing URL does not hold
				// back the next one, and DownloadingUrl is polled until both files are cached.
				Until (() => DownloadProxy.IsCached (one) && DownloadProxy.IsCached (two) && proxy.DownloadingUrl == "");
				// A failed download leaves neither the file nor a .tmp file behind.
				Assert.False (File.Exists (DownloadProxy.GetFilenameForUrl (missing)));
				Assert.Empty (Directory.GetFiles (Path.GetDirectoryName (DownloadProxy.GetFilenameForUrl (one)), "*.tmp"));

				// EncodeUrl points at the proxy on the loopback address, and the bytes it serves
				// must equal the bytes from the original URL.
				var served = await http.GetByteArrayAsync (proxy.EncodeUrl (one));
				Assert.StartsWith ("http://127.0.0.1:", proxy.EncodeUrl (one));
				Assert.Equal (await http.GetByteArrayAsync (one), served);
				// A URL without a cached file gives 404 through the proxy.
				Assert.Equal (System.Net.HttpStatusCode.NotFound, (await http.GetAsync (proxy.EncodeUrl (missing))).StatusCode);

				var partial = DownloadProxy.GetFilenameForUrl (missing) + ".tmp";
				File.WriteAllText (partial, "part");
				// CleanUp keeps the listed URLs' files and deletes other cached files and partial
				// .tmp files.
				proxy.CleanUp (new System.Collections.Generic.List<string> { two });
				Assert.False (DownloadProxy.IsCached (one));
				Assert.True (DownloadProxy.IsCached (two));
				Assert.False (File.Exists (partial));
			} finally {
				proxy.Dispose ();
			}
		}
	}
}
