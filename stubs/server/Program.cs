// Stand-in for the app's web service: each endpoint the app calls, answered from the catalogue in data/ and the server's state.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Xml.Linq;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Hosting;
using Microsoft.AspNetCore.Http;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.Logging;
using StandInServer;
using static StandInServer.Replies;

var builder = WebApplication.CreateBuilder(args);
// Port from --urls or ASPNETCORE_URLS; otherwise 127.0.0.1:5080.
if (string.IsNullOrEmpty(builder.Configuration["urls"]))
	builder.WebHost.UseUrls("http://127.0.0.1:5080");
builder.Logging.AddFilter("Microsoft.AspNetCore", LogLevel.Warning);

// Settings (environment variable or --Name value): DataDir (catalogue), StateDir (where state.json is kept), TrialDays (length of a new account's trial).
var dataDir = builder.Configuration["DataDir"] ?? Catalogue.FindDataDir();
var stateDir = builder.Configuration["StateDir"] ?? dataDir;
var trialDays = double.Parse(builder.Configuration["TrialDays"] ?? "14", CultureInfo.InvariantCulture);

var catalogue = Catalogue.Load(dataDir);
var state = State.Open(Path.Combine(stateDir, "state.json"), Path.Combine(dataDir, "accounts.json"), trialDays);

var app = builder.Build();

string Q(HttpRequest request, string key) => request.Query[key].ToString();
int QI(HttpRequest request, string key) { int value; return int.TryParse(Q(request, key), NumberStyles.Integer, CultureInfo.InvariantCulture, out value) ? value : 0; }
int? QN(HttpRequest request, string key) { int value; return int.TryParse(Q(request, key), NumberStyles.Integer, CultureInfo.InvariantCulture, out value) ? value : null; }

// E1: the service is up.
app.MapGet("/StartupChecks.php", () => Xml(new XElement("result", A("startupOK", "true"))));

// E2: the account this device is signed in to; once signed out, the device's own account (the one
// the app made for it at start-up), so a logout reloads that account.
app.MapGet("/LoadUserFromUDID.php", (HttpRequest r) =>
{
	lock (state)
	{
		int id;
		var account = state.Devices.TryGetValue(Q(r, "udid"), out id) ? state.Account(id) : state.AccountByEmail(Q(r, "udid") + "@selritro.selritro");
		return Xml(account == null ? UserMessage(null, "userNotFound") : User(account, State.Now));
	}
});

// E3: an account by id.
app.MapGet("/LoadUserFromID.php", (HttpRequest r) =>
{
	lock (state)
	{
		var account = state.Account(QI(r, "id"));
		return Xml(account == null ? UserMessage(null, "userNotFound") : User(account, State.Now));
	}
});

// E4: a new account on its trial (a device's later accounts keep its first trial's expiry).
app.MapGet("/CreateUser.php", (HttpRequest r) =>
{
	lock (state)
	{
		var account = state.CreateAccount(Q(r, "udid"), trialDays);
		state.Save();
		return Xml(User(account, State.Now));
	}
});

// E5: sets the account's email and password (epx, encoded with udid) and signs the device in to it.
app.MapGet("/SubmitSettings.php", (HttpRequest r) =>
{
	lock (state)
	{
		var account = state.Account(QI(r, "currentId"));
		var udid = Q(r, "udid");
		var email = Q(r, "email");
		var epx = Q(r, "epx");
		if (account == null)
			return Xml(UserMessage("error", "No account with that id, please try again."));
		var owner = state.AccountByEmail(email);
		if (owner != null && owner.Id != account.Id)
			return Xml(UserMessage("error", "That email belongs to another account."));
		if (!string.IsNullOrEmpty(email))
			account.Email = email;
		if (!string.IsNullOrEmpty(epx) && !string.IsNullOrEmpty(udid))
		{
			account.Epx = epx;
			account.EpxUdid = udid;
			account.Password = null;
		}
		if (!string.IsNullOrEmpty(udid))
			state.Bind(udid, account.Id);
		state.Save();
		return Xml(User(account, State.Now, "success", "Settings saved."));
	}
});

// E6: checks an email and plain password (login, and the logout screen's password check).
app.MapGet("/UpdateSELRITROAccount.php", (HttpRequest r) =>
{
	lock (state)
	{
		var email = Q(r, "email");
		var account = state.AccountByEmail(email);
		if (account == null)
			return Xml(UserMessage("no change", string.Format("No account for {0} found.", email)));
		if (!account.PasswordMatches(Q(r, "password")))
			return Xml(UserMessage("error", "Invalid password, please try again."));
		return Xml(User(account, State.Now, "success", "success"));
	}
});

// E7: signs the device out of the account.
app.MapGet("/LogDeviceOut.php", (HttpRequest r) =>
{
	lock (state)
	{
		var udid = Q(r, "sn");
		var id = QI(r, "id");
		int bound;
		if (!state.Devices.TryGetValue(udid, out bound) || bound != id)
			return Xml(UserMessage("no change", "This device is not signed in to that account."));
		state.Devices.Remove(udid);
		state.Save();
		return Xml(new XElement("user", A("id", id), A("result", "success"), A("message", "Device logged out.")));
	}
});

// E8: countries; a country's regions; a region's schools.
app.MapGet("/GetEducationLoginOptions.php", (HttpRequest r) =>
{
	var country = Q(r, "country");
	var region = Q(r, "geographicRegion");
	IEnumerable<XElement> options;
	if (string.IsNullOrEmpty(country))
		options = catalogue.Schools.Select(s => s.Country).Distinct()
			.Select(c => new XElement("loginOption", A("country", c)));
	else if (string.IsNullOrEmpty(region))
		options = catalogue.Schools.Where(s => string.Equals(s.Country, country, StringComparison.OrdinalIgnoreCase))
			.Select(s => s.GeographicRegion).Distinct()
			.Select(g => new XElement("loginOption", A("country", country), A("geographicRegion", g)));
	else
		options = catalogue.Schools.Where(s => string.Equals(s.Country, country, StringComparison.OrdinalIgnoreCase)
				&& string.Equals(s.GeographicRegion, region, StringComparison.OrdinalIgnoreCase))
			.Select(s => new XElement("loginOption", A("country", s.Country), A("geographicRegion", s.GeographicRegion),
				A("area", s.Area), A("school", s.School), A("domainPart", s.DomainPart)));
	return Xml(new XElement("edlogin_list", options));
});

// E9: whether an account has this email.
app.MapGet("/DoesUserExist.php", (HttpRequest r) =>
{
	lock (state)
	{
		var email = Q(r, "email");
		return Xml(new XElement("user", A("email", email),
			A("result", state.AccountByEmail(email) != null ? "Account exists!" : "No account found.")));
	}
});

// E10: every station with its story count and first group.
app.MapGet("/GetContentStationList.php", () =>
	Xml(new XElement("station_list", catalogue.Stations.Select(s => new XElement("station",
		A("id", s.Id), A("name", s.Name), A("shortName", s.ShortName), A("subtitle", s.Subtitle),
		A("count", catalogue.StoriesOf(s.Id).Count), A("group", s.Groups.Count > 0 ? s.Groups[0] : (int?)null))))));

// E11: groups, then stations with their groups ("2" or "2,3").
app.MapGet("/GetStationListFC.php", () =>
	Xml(new XElement("station_list",
		catalogue.Groups.Select(g => new XElement("group", A("id", g.Id), A("description", g.Description))),
		catalogue.Stations.Select(s => new XElement("station", A("id", s.Id), A("name", s.Name),
			A("group", string.Join(",", s.Groups.Select(g => g.ToString(CultureInfo.InvariantCulture)))))))));

// E12: a page (s, c) of a station's stories, or the listener's favourites (sid=favorites); station count is the total.
app.MapGet("/GetStationPlayList.php", (HttpRequest r) =>
{
	lock (state)
	{
		var uid = QI(r, "uid");
		var sid = Q(r, "sid");
		List<StoryEntry> stories;
		int? id = null;
		string name;
		if (sid == "favorites")
		{
			stories = state.Favourites.Where(f => f.Uid == uid).OrderByDescending(f => f.Id)
				.Select(f => catalogue.Story(f.Fid)).Where(s => s != null).ToList();
			name = "Favorites";
		}
		else
		{
			var station = catalogue.Stations.FirstOrDefault(s => s.Id.ToString(CultureInfo.InvariantCulture) == sid);
			stories = station == null ? new List<StoryEntry>() : catalogue.StoriesOf(station.Id);
			id = station == null ? (int?)null : station.Id;
			name = station == null ? null : station.Name;
		}
		var start = Math.Max(0, QI(r, "s"));
		var count = QN(r, "c") ?? stories.Count;
		return Xml(new XElement("playlist", A("id", id), A("name", name),
			new XElement("station", A("id", id), A("name", name), A("count", stories.Count)),
			stories.Skip(start).Take(Math.Max(0, count)).Select(s => Feed(s, state, uid))));
	}
});

// E13: one story; eid names the episode to start at.
app.MapGet("/StoryData.php", (HttpRequest r) =>
{
	lock (state)
	{
		var story = catalogue.Story(QI(r, "fid"));
		if (story == null)
			return Results.NotFound();
		return Xml(Feed(story, state, QI(r, "uid"), QI(r, "eid")));
	}
});

// E14: the listener's rating of a story; replies with the story's count and average (times ten) as JSON.
app.MapGet("/FeedRate.php", (HttpRequest r) =>
{
	lock (state)
	{
		var uid = QI(r, "uid");
		var fid = QI(r, "fid");
		var rating = QI(r, "rating");
		if (catalogue.Story(fid) == null || rating < 0 || rating > 5)
			return Results.BadRequest();
		state.Ratings.RemoveAll(x => x.Uid == uid && x.Fid == fid);
		state.Ratings.Add(new RatingRecord { Uid = uid, Fid = fid, Rating = rating, At = State.Now });
		state.Save();
		var ratings = state.Ratings.Where(x => x.Fid == fid).ToList();
		return Results.Json(new { Count = ratings.Count, Average = (int)Math.Round(ratings.Average(x => x.Rating) * 10) }, new System.Text.Json.JsonSerializerOptions());
	}
});

// E15: the listener's (account's or student's) bookmarks, newest first.
app.MapGet("/GetBookmarkList.php", (HttpRequest r) =>
{
	lock (state)
	{
		var uid = QI(r, "uid");
		return Xml(new XElement("bookmark_list", state.Bookmarks.Where(b => b.Uid == uid).OrderByDescending(b => b.Id)
			.Select(b => new { Bookmark = b, Story = catalogue.Story(b.Fid) }).Where(x => x.Story != null)
			.Select(x => Feed(x.Story, state, uid, x.Bookmark.Eid, x.Bookmark.Offset))));
	}
});

// E16: bookmarks an episode at offset (ms); one bookmark per listener and episode.
app.MapGet("/AddBookmark.php", (HttpRequest r) =>
{
	lock (state)
	{
		var uid = QI(r, "uid");
		var eid = QI(r, "eid");
		var story = catalogue.StoryOfEpisode(eid);
		if (story == null || !state.IsListener(uid))
			return Xml(new XElement("bookmark"));
		state.Bookmarks.RemoveAll(b => b.Uid == uid && b.Eid == eid);
		var bookmark = new Bookmark { Id = state.NewRecordId(), Uid = uid, Fid = story.Id, Eid = eid, Offset = Math.Max(0, QI(r, "offset")), Udid = Q(r, "udid"), Added = State.Now };
		state.Bookmarks.Add(bookmark);
		state.Save();
		return Xml(new XElement("bookmark", A("id", bookmark.Id)));
	}
});

// E17: removes the listener's bookmark of an episode.
app.MapGet("/DeleteBookmark.php", (HttpRequest r) =>
{
	lock (state)
	{
		var uid = QI(r, "uid");
		var eid = QI(r, "eid");
		if (state.Bookmarks.RemoveAll(b => b.Uid == uid && b.Eid == eid) == 0)
			return Xml(new XElement("result", A("code", 1), A("message", "No such bookmark.")));
		state.Save();
		return Xml(new XElement("result", A("code", 0)));
	}
});

// E18: a student of the account signs in for bookmarks.
app.MapGet("/AllowStudentBookMark.php", (HttpRequest r) =>
{
	lock (state)
	{
		var account = state.Account(QI(r, "uid"));
		if (account == null || !account.SupportStudentBookmarks)
			return Xml(new XElement("results", A("relationship", "none"), A("allow", "no"), A("message", "This account does not keep student bookmarks.")));
		var email = Q(r, "email");
		var student = account.Students.FirstOrDefault(s => string.Equals(s.Email, email, StringComparison.OrdinalIgnoreCase));
		if (student == null || student.Password != Q(r, "password"))
			return Xml(new XElement("results", A("relationship", "none"), A("allow", "no"), A("message", "Invalid student ID or password.")));
		return Xml(new XElement("results", A("relationship", "student"), A("allow", "yes"), A("studentID", student.Id), A("message", "success")));
	}
});

// E19: adds a favourite; replies with its record id (the same one when it is already a favourite).
app.MapGet("/AddFavorite.php", (HttpRequest r) =>
{
	lock (state)
	{
		var uid = QI(r, "uid");
		var fid = QI(r, "fid");
		if (catalogue.Story(fid) == null || state.Account(uid) == null)
			return Xml(new XElement("result"));
		var favourite = state.Favourites.FirstOrDefault(f => f.Uid == uid && f.Fid == fid);
		if (favourite == null)
		{
			favourite = new Favourite { Id = state.NewRecordId(), Uid = uid, Fid = fid, Added = State.Now };
			state.Favourites.Add(favourite);
			state.Save();
		}
		return Xml(new XElement("result", A("favoriteAdded", favourite.Id)));
	}
});

// E20: removes a favourite; replies with the story id once it is not a favourite.
app.MapGet("/RemoveFavorite.php", (HttpRequest r) =>
{
	lock (state)
	{
		var uid = QI(r, "uid");
		var fid = QI(r, "fid");
		if (catalogue.Story(fid) == null || state.Account(uid) == null)
			return Xml(new XElement("result"));
		if (state.Favourites.RemoveAll(f => f.Uid == uid && f.Fid == fid) > 0)
			state.Save();
		return Xml(new XElement("result", A("favoriteRemoved", fid)));
	}
});

// E21: the values of each search attribute, taken from the stories.
app.MapGet("/GetAttributeValues.php", () =>
{
	XElement Attribute(string name, IEnumerable<string> values) =>
		new XElement("attribute", new XElement("name", name),
			values.Where(v => !string.IsNullOrEmpty(v)).Distinct().Select(v => new XElement("value", v)));
	var stories = catalogue.Stories;
	return Xml(new XElement("attributeValues",
		Attribute("genre", stories.Select(s => s.Genre).OrderBy(v => v)),
		Attribute("age", stories.Select(s => s.Age).OrderBy(v => v, StringComparer.Ordinal)),
		Attribute("grade", stories.Select(s => s.Grade).OrderBy(v => v)),
		Attribute("duration", catalogue.Durations.Where(d => stories.Any(s => d.Holds(s.TotalSeconds))).Select(d => d.Name)),
		Attribute("author", stories.Select(s => s.Author).OrderBy(v => v)),
		Attribute("narrator", stories.Select(s => s.Narrator).OrderBy(v => v)),
		Attribute("provider", stories.Select(s => s.Publisher).OrderBy(v => v))));
});

// E22: stories matching the term and every given attribute, a page (s, c) of them with the total.
app.MapGet("/SearchMV.php", (HttpRequest r) =>
{
	lock (state)
	{
		bool Is(string value, string key) => string.IsNullOrEmpty(Q(r, key)) || string.Equals(value, Q(r, key), StringComparison.OrdinalIgnoreCase);
		bool Has(string value, string term) => value != null && value.IndexOf(term, StringComparison.OrdinalIgnoreCase) >= 0;
		var term = Q(r, "term").Trim();
		var duration = catalogue.Durations.FirstOrDefault(d => string.Equals(d.Name, Q(r, "dur"), StringComparison.OrdinalIgnoreCase));
		var lexileMin = QN(r, "lexile_min");
		var lexileMax = QN(r, "lexile_max");
		var found = catalogue.Stories.Where(s =>
			(term.Length == 0 || Has(s.Name, term) || Has(s.Author, term) || Has(s.Narrator, term) || Has(s.Description, term))
			&& Is(s.Genre, "genre") && Is(s.Age, "age") && Is(s.Grade, "grade") && Is(s.Author, "author")
			&& Is(s.Narrator, "narrator") && Is(s.Publisher, "provider") && Is(s.Type, "type")
			&& (string.IsNullOrEmpty(Q(r, "dur")) || (duration != null && duration.Holds(s.TotalSeconds)))
			&& (lexileMin == null || (int.TryParse(s.Lexile, out var l1) && l1 >= lexileMin.Value))
			&& (lexileMax == null || (int.TryParse(s.Lexile, out var l2) && l2 <= lexileMax.Value))).ToList();
		var uid = QI(r, "uid");
		var count = QN(r, "c") ?? found.Count;
		return Xml(new XElement("search", new XElement("results", A("total", found.Count)),
			found.Skip(Math.Max(0, QI(r, "s"))).Take(Math.Max(0, count)).Select(s => Feed(s, state, uid))));
	}
});

// E24: the stories this account played (from its usage), newest first, each at the last episode played.
app.MapGet("/GetRecentFeedList.php", (HttpRequest r) =>
{
	lock (state)
	{
		var uid = QI(r, "uid");
		var recent = state.Usage.Select((u, index) => new { Usage = u, Index = index }).Where(x => x.Usage.Uid == uid)
			.GroupBy(x => x.Usage.Fid).Select(g => g.OrderByDescending(x => x.Index).First()).OrderByDescending(x => x.Index)
			.Select(x => new { Story = catalogue.Story(x.Usage.Fid), x.Usage.Eid }).Where(x => x.Story != null).Take(50);
		return Xml(new XElement("recent_feed_list", recent.Select(x => Feed(x.Story, state, uid, x.Eid))));
	}
});

// E25: records a listening report (the app sends the timezone's "+" unescaped).
app.MapGet("/PostUsage.php", (HttpRequest r) =>
{
	lock (state)
	{
		state.Usage.Add(new UsageRecord
		{
			Udid = Q(r, "udid"), Uid = QI(r, "uid"), Fid = QI(r, "fid"), Eid = QI(r, "eid"), Completed = QI(r, "completed"),
			Timezone = Q(r, "timezone").Replace(" ", "+"), Tlt = QI(r, "tlt"), Andv = Q(r, "andv"), StudentId = Q(r, "student_id"),
			Created = Q(r, "created"), Received = State.Now
		});
		state.Save();
		return Results.Ok();
	}
});

// E26: records a message to the service's staff.
app.MapGet("/FeedbackPost.php", (HttpRequest r) =>
{
	lock (state)
	{
		state.Feedback.Add(new FeedbackRecord
		{
			Uid = QI(r, "uid"), Udid = Q(r, "udid"), Email = Q(r, "email"), Sid = Q(r, "sid"), Fid = Q(r, "fid"),
			Mode = Q(r, "mode"), Version = Q(r, "version"), Msg = Q(r, "msg"), Received = State.Now
		});
		state.Save();
		return Results.Ok();
	}
});

// E27: the store product ids per platform.
app.MapGet("/GetProductIDs.php", () =>
{
	XElement List(string name, IEnumerable<string> ids) => new XElement(name, ids.Select(id => new XElement("product", A("id", id))));
	return Xml(new XElement("products",
		List("android_product_id", catalogue.Products.Android),
		List("amazon_product_id", catalogue.Products.Amazon),
		List("iOS_product_ids", catalogue.Products.Ios)));
});

// E28: licence activation; this service activates none.
app.MapPost("/ActivateAndroidLicense.php", () =>
	Xml(new XElement("result", A("licenseRecordId", ""), A("error_text", "Licences cannot be activated on this service."), A("error_code", "1"))));

// Episode audio (WAV of the episode's length) and thumbnails.
app.MapMethods("/audio/{name}", new[] { "GET", "HEAD" }, (string name) =>
{
	int id;
	var episode = name.EndsWith(".wav", StringComparison.Ordinal) && int.TryParse(name.Substring(0, name.Length - 4), out id) ? catalogue.Episode(id) : null;
	return episode == null ? Results.NotFound() : Results.Bytes(Wav(episode.Seconds), "audio/wav", enableRangeProcessing: true);
});
app.MapMethods("/thumbs/{name}", new[] { "GET", "HEAD" }, (string name) =>
{
	int id;
	var stem = name.EndsWith(".png", StringComparison.Ordinal) ? name.Substring(0, name.Length - 4).Replace("_328", "") : null;
	return stem != null && int.TryParse(stem, out id) && catalogue.Story(id) != null ? Results.Bytes(Thumbnail, "image/png") : Results.NotFound();
});

app.Run();
