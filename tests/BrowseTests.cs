/*
 * Runs the browse, search, details and history flows on console devices, each signed in with a
 * fresh address, and checks the screen text Device.Do returns after each step. The server is
 * either the trial server or one whose accounts read as expired. The tests rely on the fixed
 * catalogue the server serves: its group and station names, 66 titles in one station, the results
 * a given set of search choices returns, and each story's details.
 */
using System;
using Xunit;

namespace SELRITRO.Tests
{
	// Main menu, sliding menu, browsing, search, story details and history, through the app's screens.
	public class BrowseTests
	{
		/// <summary>
		/// Taking the server as a parameter lets the same sign-in serve both the trial tests and
		/// the expired-layout test.
		/// </summary>
		static Device SignedIn (Server server)
		{
			var device = new Device (server);
			device.SignIn ($"browse-{Guid.NewGuid ():N}@example.com", "Browse123");
			return device;
		}

		[Fact]
		public void MainAndTheSlidingMenuOpenEachScreen ()
		{
			using var device = SignedIn (Server.Trial);
			Assert.Contains ("textViewLabel2 TextView \"Find a story\"", device.Screen);
			foreach (var (tap, screen) in new[] { ("layMain_Menu_Browse", "BrowseCategories"), ("layMain_Menu_Search", "Search"),
				("layMain_Menu_Favorites", "Favorites"), ("layMain_Menu_Bookmarks", "Bookmarks") }) {
				Assert.Contains ($"=== {screen} ===", device.Do ("tap " + tap));
				Assert.Contains ("=== Main ===", device.Do ("tap home_button"));
			}

			// For each sliding-menu button, the menu key opens the menu and the button opens its
			// screen. On that screen menu_button opens the menu again and the menu key closes it,
			// then back returns to Main with no menu open.
			foreach (var (button, screen) in new[] { ("home_btn", "Main"), ("menu_category_btn", "BrowseCategories"), ("search_btn", "Search"),
				("subscribed_btn", "Favorites"), ("bookmarked_btn", "Bookmarks"), ("history_btn", "History"), ("subscribe_btn", "Subscribe"),
				("login_btn", "RegistrationLogOut"), ("email_us", "EmailUs") }) {
				Assert.Contains ("--- menu ---", device.Do ("key menu"));
				Assert.Contains ($"=== {screen} ===", device.Do ("tap " + button));
				Assert.Contains ("--- menu ---", device.Do ("tap menu_button"));
				Assert.DoesNotContain ("--- menu ---", device.Do ("key menu"));
				device.Do ("back");
				Assert.Contains ("=== Main ===", device.Screen);
				Assert.DoesNotContain ("--- menu ---", device.Screen);
			}

			device.Do ("key menu");
			// Refresh and Quit each ask first, and answering negative leaves the app on Main.
			Assert.Contains ("--- dialog: Refresh ---", device.Do ("tap refresh_btn"));
			device.Do ("dialog negative");
			Assert.Contains ("--- dialog: Quit ---", device.Do ("tap logout_btn"));
			Assert.Contains ("=== Main ===", device.Do ("dialog negative"));
		}

		[Fact]
		public void AnExpiredAccountGetsTheTrialLayoutWithoutSubscriberItems ()
		{
			using var device = SignedIn (Server.ExpiredTrials);
			// With the account expired, Main relabels its find tile and hides the search button,
			// and taps on Search, Favorites and Bookmarks stay on Main.
			Assert.Contains ("textViewLabel2 TextView \"Find a story (subscribers only)\"", device.Screen);
			Assert.Contains ("searchButton ImageView gone", device.Screen);
			foreach (var tap in new[] { "layMain_Menu_Search", "layMain_Menu_Favorites", "layMain_Menu_Bookmarks" })
				Assert.Contains ("=== Main ===", device.Do ("tap " + tap));

			var menu = device.Do ("key menu");
			foreach (var item in new[] { "search_btn Button", "search_bar View", "subscribed_btn Button", "subscribed_bar View",
				"bookmarked_btn Button", "bookmark_bar View", "history_btn Button", "history_bar View" })
				Assert.Contains (item + " gone", menu);
			Assert.Contains ("subscribe_btn Button \"Subscribe\"", menu);

			device.Do ("key menu");
			// Browsing stays open to an expired account, with the expired banner and the product
			// popup hidden.
			Assert.Contains ("Expired_Wrapper LinearLayout gone", device.Do ("tap layMain_Menu_Browse"));
			Assert.Contains ("popup_product LinearLayout gone", device.Do ("pick list 1"));
		}

		[Fact]
		public void BrowsingGroupsAndSourcesOpensAStoryInThePlayer ()
		{
			using var device = SignedIn (Server.Trial);
			// Row indexes start at 0, so pick list 1 opens the second group, and the station and
			// story picks that follow count rows the same way.
			var groups = device.Do ("tap layMain_Menu_Browse");
			Assert.Contains ("[0] Browse All", groups);
			Assert.Contains ("[3] World Languages", groups);
			Assert.Contains ("[3] Poetry Place", device.Do ("pick list 1"));
			Assert.Contains ("[2] Poems for a Puddle", device.Do ("pick list 3"));
			Assert.Contains ("txtTitle TextView \"The Snow Bear's Song\"", device.Do ("pick list 0"));

			device.WaitFor ("ivPlayPause ImageView @btn_pause");
			device.Do ("back");
			device.Do ("back");
			device.Do ("back");
			// Three backs return to the groups. StoryBrowseRowContainer opens a 7-row list, whose
			// row 4 leads on to a list whose first row opens StoryMainScreen.
			Assert.Contains ("list ListView 7 rows", device.Do ("tap StoryBrowseRowContainer"));
			Assert.Contains ("title TextView \"Bedtime\"", device.Do ("pick list 4"));
			Assert.Contains ("=== StoryMainScreen ===", device.Do ("pick list 0"));
		}

		[Fact]
		public void AStationsTitlesLoadInPagesOf50UpToItsCount ()
		{
			using var device = SignedIn (Server.Trial);
			device.Do ("tap layMain_Menu_Browse");
			device.Do ("pick list 0");
			// Titles load 50 at a time. Scrolling to row 10 adds nothing, and scrolling to row 20
			// adds the last 16, for 66 in all. After a wait, scrolling to row 60 still shows 66
			// rows, ending at index 65.
			Assert.Contains ("list ListView 50 rows", device.Do ("pick list 0"));
			Assert.Contains ("list ListView 50 rows", device.Do ("scroll list 10"));
			Assert.Contains ("list ListView 66 rows", device.Do ("scroll list 20"));
			device.Do ("wait 1");
			var end = device.Do ("scroll list 60");
			Assert.Contains ("list ListView 66 rows", end);
			Assert.Contains ("[65] The Lantern Keeper", end);
		}

		[Fact]
		public void SearchFindsStoriesByItsChoicesAndOpensOne ()
		{
			using var device = SignedIn (Server.Trial);
			var search = device.Do ("tap layMain_Menu_Search");
			// Each spinner's item 0 is its title, so genre offers 6 genres after it and publisher
			// offers 4.
			Assert.Contains ("genre Spinner \"Genre\" (item 0 of 7)", search);
			Assert.Contains ("publisher Spinner \"Publisher\" (item 0 of 5)", search);
			Assert.Contains ("genre Spinner \"Adventure\"", device.Do ("pick genre 1"));
			Assert.Contains ("age Spinner \"6-8\"", device.Do ("pick age 2"));
			device.Do ("type lexileMin 400");
			device.Do ("type lexileMax 900");

			// Adventure, age 6-8 and lexile 400 to 900 together match three stories, and the first
			// one opens the player.
			var results = device.Do ("tap btnSearch");
			Assert.Contains ("list ListView 3 rows", results);
			Assert.Contains ("[0] Rainy Day Robots", results);
			Assert.Contains ("txtTitle TextView \"Rainy Day Robots\"", device.Do ("pick list 0"));
		}

		[Fact]
		public void TheSearchScreenBuildsItsQueryFromEachFieldAndTheLexileBounds ()
		{
			using var device = SignedIn (Server.Trial);
			device.Do ("tap layMain_Menu_Search");
			// A search with no field set, or with both lexile bounds at 0, is refused, so 0 counts
			// as no bound.
			Assert.Contains ("Please enter something to search for.", device.Do ("tap btnSearch"));
			device.Do ("dialog positive");
			device.Do ("type lexileMin 0");
			device.Do ("type lexileMax 0");
			Assert.Contains ("Please enter something to search for.", device.Do ("tap btnSearch"));
			device.Do ("dialog positive");

			// The input filter turns away the keystroke that passes 2000.
			Assert.Contains ("lexileMax EditText \"250\"", device.Do ("type lexileMax 2500"));
			device.Do ("type lexileMin 900");
			Assert.Contains ("the minimum value cannot be larger than the maximum", device.Do ("tap btnSearch"));
			device.Do ("dialog positive");
			// With the minimum still 900, a maximum of 0 drops the upper bound and the search
			// returns 11 rows.
			device.Do ("type lexileMax 0");
			Assert.Contains ("list ListView 11 rows", device.Do ("tap btnSearch"));
			device.Do ("back");
			// A non-number in the minimum leaves only the maximum of 150, which one story meets.
			device.Do ("type lexileMin x");
			device.Do ("type lexileMax 150");
			var belowMax = device.Do ("tap btnSearch");
			Assert.Contains ("list ListView 1 rows", belowMax);
			Assert.Contains ("[0] The Brave Little Lighthouse", belowMax);
			device.Do ("back");

			device.Do ("type lexileMax x");
			// With both lexile bounds cleared, the search uses the keyword, a duration over 3
			// minutes and one publisher, and one story matches them.
			device.Do ("type advancedKeyword and");
			// Mystery would leave the story out; choosing the title entry again drops the genre.
			device.Do ("pick genre 4");
			device.Do ("pick genre 0");
			Assert.Contains ("duration Spinner \"Over 3 minutes\"", device.Do ("pick duration 3"));
			Assert.Contains ("publisher Spinner \"Blue Kite Media\"", device.Do ("pick publisher 1"));
			var results = device.Do ("tap btnSearch");
			Assert.Contains ("list ListView 1 rows", results);
			Assert.Contains ("[0] Pip and the Paper Boat", results);
		}

		[Fact]
		public void SearchResultsPageOnScrollAndSayWhenNothingMatches ()
		{
			using var device = SignedIn (Server.Trial);
			device.Do ("tap layMain_Menu_Search");
			device.Do ("type advancedKeyword a");
			// Search results page like browsing: 50 rows, then all 66 once row 20 is reached.
			Assert.Contains ("list ListView 50 rows", device.Do ("tap btnSearch"));
			Assert.Contains ("list ListView 66 rows", device.Do ("scroll list 20"));
			// Back from the player, the rerun search starts again at the first row and pages again.
			device.Do ("pick list 40");
			var again = device.Do ("back");
			Assert.Contains ("list ListView 50 rows", again);
			Assert.Contains ("[0] The Brave Little Lighthouse", again);
			Assert.Contains ("list ListView 66 rows", device.Do ("scroll list 20"));

			device.Do ("back");
			// A keyword with no match shows the no-results text and hides the empty list.
			device.Do ("type advancedKeyword zzzz");
			var none = device.Do ("tap btnSearch");
			Assert.Contains ("tvNoResults TextView \"No stories matched your search.\"", none);
			Assert.Contains ("list ListView 0 rows invisible", none);
		}

		[Fact]
		public void StoryDetailsShowTheStorysFieldsAndHideAnEmptyLexile ()
		{
			using var device = SignedIn (Server.Trial);
			device.Do ("tap layMain_Menu_Browse");
			device.Do ("pick list 1");
			device.Do ("pick list 3");
			device.Do ("pick list 0");
			device.WaitFor ("ivPlayPause ImageView @btn_pause");
			var details = device.Do ("tap actionInfo");
			Assert.Contains ("name TextView \"The Snow Bear's Song\"", details);
			// The first story has a lexile and shows it. The second, picked from the same station
			// list, has none, so its whole lexile row is gone.
			Assert.Contains ("lexile TextView \"409\"", details);

			device.Do ("back");
			device.Do ("back");
			device.Do ("pick list 2");
			device.WaitFor ("ivPlayPause ImageView @btn_pause");
			details = device.Do ("tap actionInfo");
			Assert.Contains ("name TextView \"Poems for a Puddle\"", details);
			Assert.Contains ("narrator TextView \"Clara Voss\"", details);
			Assert.Contains ("lexile_row TableRow gone", details);
			Assert.Contains ("age TextView \"9-12\"", details);
		}

		[Fact]
		public void HistoryListsTheStoriesPlayedAndARowOpensThePlayer ()
		{
			using var device = SignedIn (Server.Trial);
			device.Do ("key menu");
			// A fresh account has played nothing, so the empty-history text shows.
			Assert.Contains ("noHistory TextView \"You have not listened to any stories yet.\"", device.Do ("tap history_btn"));
			device.Do ("tap home_button");

			device.Do ("tap layMain_Menu_Browse");
			device.Do ("pick list 1");
			device.Do ("pick list 3");
			// Row 4 of the station is the first story played, and it runs for 3 seconds before
			// back leads to the second story.
			device.Do ("pick list 4");
			device.WaitFor ("ivPlayPause ImageView @btn_pause");
			device.Do ("wait 3");
			// A second story started straight after is measured from its own start.
			device.Do ("back");
			device.Do ("pick list 2");
			device.WaitFor ("ivPlayPause ImageView @btn_pause");
			device.Do ("wait 1");
			// Four home taps reach Main, where img_btnReturnToListen reopens the story played
			// last.
			for (var i = 0; i < 4; i++)
				device.Do ("tap home_button");
			Assert.Contains ("txtTitle TextView \"Poems for a Puddle\"", device.Do ("tap img_btnReturnToListen"));

			device.Do ("tap home_button");
			device.Do ("key menu");
			var history = device.Do ("tap history_btn");
			Assert.Contains ("noHistory TextView gone", history);
			// History lists the latest story first, and a row opens the player on that story.
			Assert.Contains ("[0] Poems for a Puddle", history);
			Assert.Contains ("[1] Desert Night Sounds", history);
			Assert.Contains ("txtTitle TextView \"Desert Night Sounds\"", device.Do ("pick list 1"));
		}
	}
}
