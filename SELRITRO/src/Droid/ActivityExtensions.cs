/*
 * Extension methods shared by the Android activities: they reset the selected student, show modal
 * OK alerts, wire up the sliding side menu, start story playback and log the device out. The two
 * SetupMenu overloads for the sliding activity types set the content layout and the menu layout
 * behind it. They then hand over to the Activity overload, which styles the menu and either hides
 * or wires its buttons and the screen's header buttons. All shared state lives on the WelveVia
 * application object that every method casts activity.Application to: user, expiry flag, playback
 * ids and student id. Java exceptions raised during menu setup are serialized to JSON and passed
 * to EmailException instead of being rethrown.
 */
using System;
using System.Linq;

using Android.App;
using Android.Content;
using Android.Net;
using Android.Speech;
using Android.Views;
using Android.Widget;
using Android.Support.V4.Content;

using SlidingMenuSharp;
using SlidingMenuSharp.App;
using Newtonsoft.Json;

using SELRITRO;
using SELRITRO.Core.Models;
using SELRITRO.Droid;
using SELRITRO.Droid.DAL;
using SELRITRO.Droid.Services;


namespace SELRITRO.Droid
{
	/// <summary>
	/// Static holder; every method is an extension on Activity or on one of the SlidingMenuSharp
	/// activity types.
	/// </summary>
	public static class ActivityExtensions
	{
		/// <summary>
		/// Resets the application's StudentId to 0 whenever any activity other than StoryMainScreen
		/// or StoryDetails calls it, so a chosen student is kept only while those story screens
		/// call it.
		/// </summary>
		public static void AppStudentCheck(this Activity activity)
		{
			// Any exception is swallowed, including a failed cast when Application is not
			// WelveVia, and the id is then left unchanged.
			try
			{

			if (!(activity is StoryMainScreen || activity is StoryDetails))
			{
					((WelveVia)activity.Application).StudentId = 0;
			}
			}
			catch
			{

			}
		}

		/// <summary>
		/// Shows a modal alert whose text comes from a string resource id. Because
		/// SetCancelable(false) is set, only the OK button closes it; its empty delegate just lets
		/// the dialog dismiss.
		/// </summary>
		public static void Alert(this Activity activity, int messageId)
		{
			var alert = new AlertDialog.Builder (activity);
			alert.SetMessage (activity.Resources.GetString (messageId));
			alert.SetCancelable (false);
			alert.SetPositiveButton ("OK", delegate {});
			alert.Show ();
		}

		/// <summary>
		/// Same dialog as the resource-id overload, but with literal text; the refresh handler uses
		/// it to report "Data refreshed.".
		/// </summary>
		public static void Alert(this Activity activity, string message)
		{
			var alert = new AlertDialog.Builder (activity);
			alert.SetMessage (message);
			alert.SetCancelable (false);
			alert.SetPositiveButton ("OK", delegate {});
			alert.Show ();
		}
		#region SlidingMenu
		/// <summary>
		/// Entry point for SlidingActivity screens. A non-null activity with a null menu is sent to
		/// Loading and returns without setting any layout, and a null activity throws. Otherwise it
		/// sets the screen layout, puts Resource.Layout.Menu behind it and runs the shared Activity
		/// overload.
		/// </summary>
		public static void SetupMenu(this SlidingActivity activity, int layout, SlidingMenu slidingMenu)
		{
			if (activity != null && slidingMenu == null)
			{
				// Example: with slidingMenu null and activity non-null this branch is taken, so
				// the throw below is reached only when activity itself is null.
				activity.StartActivity(typeof(Loading));
				return;
			}
			else if(activity == null || slidingMenu == null)
			{
				throw new Java.Lang.Exception(string.Format("Activity Null: {0}\nMenu Null: {1}\nLayout: {2}", (activity == null), (slidingMenu == null), layout)); 
			}

			// The shared overload runs inside this try, so a Java exception escaping it is also
			// reported from here.
			try
			{
				activity.SetContentView (layout);
				activity.SetBehindContentView (Resource.Layout.Menu);
				((Activity)activity).SetupMenu(layout, slidingMenu);
			}
			catch(Java.Lang.Exception ex)
			{
				string serialized = string.Empty; 
				// Serializing a Java exception can fail in its own right; the fallback keeps at
				// least the message so the email still goes out.
				try
				{
					// ReferenceLoopHandling.Ignore drops back-references in the exception's object
					// graph, so a cycle does not stop the serializer.
					serialized = Newtonsoft.Json.JsonConvert.SerializeObject(ex, Newtonsoft.Json.Formatting.Indented, new Newtonsoft.Json.JsonSerializerSettings() { ReferenceLoopHandling = ReferenceLoopHandling.Ignore }); 
				}
				catch (Exception)
				{
					serialized = ex.Message; 
				}

				var message = string.Format("Line 51\n\nLayout: {0}\nException: \n{1}", layout, serialized); 
				((WelveVia)activity.Application).EmailException (message);
			}
		}

		/// <summary>
		/// List-activity variant: a null argument of either kind throws. Unlike the SlidingActivity
		/// overload, the shared setup runs after the try, so its exceptions reach the caller, and
		/// the JSON serialization here has no fallback.
		/// </summary>
		public static void SetupMenu(this SlidingListActivity activity, int layout, SlidingMenu slidingMenu)
		{
			if (activity == null || slidingMenu == null)
			{
				throw new Java.Lang.Exception(string.Format("Activity Null: {0}\nMenu Null: {1}\nLayout: {2}", (activity == null), (slidingMenu == null), layout)); 
			}

			try
			{
				activity.SetContentView (layout);
				activity.SetBehindContentView (Resource.Layout.Menu);

			}
			catch(Java.Lang.Exception ex)
			{
				var serialized = Newtonsoft.Json.JsonConvert.SerializeObject(ex, Newtonsoft.Json.Formatting.Indented, new Newtonsoft.Json.JsonSerializerSettings() { ReferenceLoopHandling = ReferenceLoopHandling.Ignore }); 
				var message = string.Format("Line 51\n\nLayout: {0}\nException: \n{1}", layout, serialized); 

				((WelveVia)activity.Application).EmailException (message);
			}

			((Activity)activity).SetupMenu(layout, slidingMenu);
		}

		/// <summary>
		/// Shared menu setup. Each step has its own try, so a Java exception in one button's wiring
		/// is emailed with its own label and the layout id, and the later steps still run. Expired
		/// is read once at the start and decides, for four menu items and the header search button,
		/// whether each is hidden or wired. Exceptions that are not Java.Lang.Exception pass
		/// through these blocks.
		/// </summary>
		public static void SetupMenu(this Activity activity, int layout, SlidingMenu slidingMenu)
		{
			var Expired = ((WelveVia)activity.Application).Expired; 

			try
			{
			// Shadow, shadow width and offset come from resources. FadeDegree 0.35 fades the menu
			// as it slides, and Fullscreen lets a swipe anywhere on the content open it.
			slidingMenu.ShadowDrawableRes = Resource.Drawable.shadow;
			slidingMenu.ShadowWidthRes = Resource.Dimension.shadow_width; 
			slidingMenu.BehindOffsetRes = Resource.Dimension.slidingmenu_offset;
			slidingMenu.FadeDegree = 0.35f; 
			slidingMenu.TouchModeAbove = TouchMode.Fullscreen;
			}
			catch(Java.Lang.Exception ex)
			{
				var serialized = Newtonsoft.Json.JsonConvert.SerializeObject(ex, Newtonsoft.Json.Formatting.Indented, new Newtonsoft.Json.JsonSerializerSettings() { ReferenceLoopHandling = ReferenceLoopHandling.Ignore }); 
				var message = string.Format("Line 58\n\nLayout: {0}\nException: \n{1}", layout, serialized); 

				((WelveVia)activity.Application).EmailException (message);
			}

            // The menu buttons are looked up in the slidingMenu view, which holds the Menu layout
            // set behind the content.
            var home = slidingMenu.FindViewById<Button>(Resource.Id.home_btn);
			var menuCategory = slidingMenu.FindViewById<Button>(Resource.Id.menu_category_btn); 

			var subscribe = slidingMenu.FindViewById<Button>(Resource.Id.subscribe_btn); 
			var update = slidingMenu.FindViewById<Button>(Resource.Id.update_btn);
			var refresh = slidingMenu.FindViewById<Button>(Resource.Id.refresh_btn);
			var login = slidingMenu.FindViewById<Button>(Resource.Id.login_btn);
			var logout = slidingMenu.FindViewById<Button>(Resource.Id.logout_btn);
			var history = slidingMenu.FindViewById<Button>(Resource.Id.history_btn);
			var favorite = slidingMenu.FindViewById<Button>(Resource.Id.subscribed_btn);
			var bookmark = slidingMenu.FindViewById<Button>(Resource.Id.bookmarked_btn);
			var search = slidingMenu.FindViewById<Button>(Resource.Id.search_btn);
			var email = slidingMenu.FindViewById<Button> (Resource.Id.email_us);

			update.Visibility = ViewStates.Visible;

			try {
                home.Click += delegate { activity.StartActivity(typeof(Main)); };
			}
			catch(Java.Lang.Exception ex)
			{
				var serialized = Newtonsoft.Json.JsonConvert.SerializeObject(ex, Newtonsoft.Json.Formatting.Indented, new Newtonsoft.Json.JsonSerializerSettings() { ReferenceLoopHandling = ReferenceLoopHandling.Ignore }); 
				var message = string.Format("Line 94\n\nLayout: {0}\nException: \n{1}", layout, serialized); 

				((WelveVia)activity.Application).EmailException (message);
			}

			try {
				menuCategory.Click += delegate { activity.StartActivity(typeof(BrowseCategories)); };
			}
			catch(Java.Lang.Exception ex)
			{
				var serialized = Newtonsoft.Json.JsonConvert.SerializeObject(ex, Newtonsoft.Json.Formatting.Indented, new Newtonsoft.Json.JsonSerializerSettings() { ReferenceLoopHandling = ReferenceLoopHandling.Ignore }); 
				var message = string.Format("Line 110\n\nLayout: {0}\nException: \n{1}", layout, serialized); 

				((WelveVia)activity.Application).EmailException (message);
			}

			try {
			subscribe.Click += delegate { activity.StartActivity(typeof(Subscribe)); };
			}
			catch(Java.Lang.Exception ex)
			{
				var serialized = Newtonsoft.Json.JsonConvert.SerializeObject(ex, Newtonsoft.Json.Formatting.Indented, new Newtonsoft.Json.JsonSerializerSettings() { ReferenceLoopHandling = ReferenceLoopHandling.Ignore }); 
				var message = string.Format("Line 173\n\nLayout: {0}\nException: \n{1}", layout, serialized); 

				((WelveVia)activity.Application).EmailException (message);
			}

			try {
			// The user is read when the button is tapped, not at setup, so a login made after the
			// menu was built is seen. An empty Email opens LoginIndividual; any other value opens
			// RegistrationLogOut.
			login.Click += delegate { 

			var user = ((WelveVia)activity.Application).User;

			if (string.IsNullOrEmpty(user.Email)) 
			activity.StartActivity(typeof(LoginIndividual));
			else activity.StartActivity(typeof(RegistrationLogOut));

			};
			}
			catch(Java.Lang.Exception ex)
			{
				var serialized = Newtonsoft.Json.JsonConvert.SerializeObject(ex, Newtonsoft.Json.Formatting.Indented, new Newtonsoft.Json.JsonSerializerSettings() { ReferenceLoopHandling = ReferenceLoopHandling.Ignore }); 
				var message = string.Format("Line 198\n\nLayout: {0}\nException: \n{1}", layout, serialized); 

				((WelveVia)activity.Application).EmailException (message);
			}

			try {
			email.Click += delegate { activity.StartActivity(typeof(EmailUs)); };
			}
			catch(Java.Lang.Exception ex)
			{
				var serialized = Newtonsoft.Json.JsonConvert.SerializeObject(ex, Newtonsoft.Json.Formatting.Indented, new Newtonsoft.Json.JsonSerializerSettings() { ReferenceLoopHandling = ReferenceLoopHandling.Ignore }); 
				var message = string.Format("Line 231\n\nLayout: {0}\nException: \n{1}", layout, serialized); 

				((WelveVia)activity.Application).EmailException (message);
			}

			// Refresh asks for confirmation, then checks the server's user against the local one
			// before reloading data.
			try {
				refresh.Click += delegate { 
					// Confirm 
					var alert = new AlertDialog.Builder (activity);
					alert.SetMessage ("Are you sure?");
					alert.SetTitle ("Refresh");
					alert.SetNegativeButton ("Cancel", delegate {});
					// Runs async from the dialog callback; the progress dialog is shown before the
					// network call and dismissed on each path that continues.
					alert.SetPositiveButton ("Ok", async (sender, e) => {
					var progress = ProgressDialog.Show(activity, "Processing", "Please Wait...", false);

					// If the server returns a user whose Id differs from the local User.Id, the
					// device is logged out; a null result skips that check and the refresh goes
					// ahead.
					var user = await ((WelveVia)activity.Application).Services.GetUser();

					if (user != null && user.Id != ((WelveVia)activity.Application).User.Id)
					{
						Toast.MakeText(((WelveVia)activity.Application).ApplicationContext, "This device has been logged out, you must login again to continue.", ToastLength.Long).Show();

						// DoDeviceLogout hides and disposes this progress dialog itself, so it is
						// not dismissed here before returning.
						activity.DoDeviceLogout(progress); 
						return;  
					}

					// Example: local Id 7 and server Id 7 reach this point; Refresh runs, then the
					// progress dialog closes and the result alert appears.
					await ((WelveVia)activity.Application).Refresh();

					progress.Dismiss();
					Alert(activity, "Data refreshed."); 
					}); 

				alert.Show ();
				};
				}
			catch(Java.Lang.Exception ex)
			{
				var serialized = Newtonsoft.Json.JsonConvert.SerializeObject(ex, Newtonsoft.Json.Formatting.Indented, new Newtonsoft.Json.JsonSerializerSettings() { ReferenceLoopHandling = ReferenceLoopHandling.Ignore }); 
				var message = string.Format("Line 273\n\nLayout: {0}\nException: \n{1}", layout, serialized); 

				((WelveVia)activity.Application).EmailException (message);
			}

			try {
			// Despite the button name, this quits the app: it clears notifications, tells
			// PlaybackService to clear the player, and opens QuitWelveVia with ClearTop. The
			// account stays logged in.
			logout.Click += delegate { 
			
							// Confirm 
							var alert = new AlertDialog.Builder (activity);
							alert.SetMessage ("Are you sure?");
							alert.SetTitle ("Quit");
							alert.SetNegativeButton ("Cancel", delegate {});
							alert.SetPositiveButton ("Ok", delegate { 

							// All notifications posted by the app are cancelled before the player
							// is cleared.
							var notificationManager = activity.GetSystemService (Context.NotificationService) as NotificationManager;	
							notificationManager.CancelAll (); 

					var intent = new Intent(activity, typeof(PlaybackService));
					intent.SetAction(PlaybackService.ServiceClearPlayer);
					activity.StartService (intent); 

					var i = new Intent (activity, typeof(QuitWelveVia)); 
					// With ClearTop, if QuitWelveVia is already in the task, the activities above
					// it are closed rather than a copy being stacked on top.
					i.SetFlags (ActivityFlags.ClearTop);
					activity.StartActivity (i); 

							});

							alert.Show();
			};
			}
			catch(Java.Lang.Exception ex)
			{
				var serialized = Newtonsoft.Json.JsonConvert.SerializeObject(ex, Newtonsoft.Json.Formatting.Indented, new Newtonsoft.Json.JsonSerializerSettings() { ReferenceLoopHandling = ReferenceLoopHandling.Ignore }); 
				var message = string.Format("Line 309\n\nLayout: {0}\nException: \n{1}", layout, serialized); 

				((WelveVia)activity.Application).EmailException (message);
			}

			try {
			// With an expired account the Favorites button and its divider bar are hidden and no
			// handler is attached; otherwise the button opens Favorites. Bookmarks, search and
			// history below follow the same pattern.
			if (Expired)
			{
				favorite.Visibility = ViewStates.Gone;
				// The bar is looked up on the activity's view tree, not on slidingMenu; the using
				// block disposes the managed wrapper once the bar is hidden.
				using (var favoriteBar = activity.FindViewById<Android.Views.View>(Resource.Id.subscribed_bar))
				{
					favoriteBar.Visibility = ViewStates.Gone; 
				}
			}
			else { 
			favorite.Click += delegate { activity.StartActivity(typeof(Favorites)); };
			}
			}
			catch(Java.Lang.Exception ex)
			{
				var serialized = Newtonsoft.Json.JsonConvert.SerializeObject(ex, Newtonsoft.Json.Formatting.Indented, new Newtonsoft.Json.JsonSerializerSettings() { ReferenceLoopHandling = ReferenceLoopHandling.Ignore }); 
				var message = string.Format("Line 126\n\nLayout: {0}\nException: \n{1}", layout, serialized); 

				((WelveVia)activity.Application).EmailException (message);
			}

			try {
			if (Expired)
			{
				bookmark.Visibility = ViewStates.Gone;
				using (var bookmarkBar = activity.FindViewById<Android.Views.View>(Resource.Id.bookmark_bar))
				{
					bookmarkBar.Visibility = ViewStates.Gone; 
				}
			}
			else {
			bookmark.Click += delegate { activity.StartActivity(typeof(Bookmarks)); };
			}
			}
			catch(Java.Lang.Exception ex)
			{
				var serialized = Newtonsoft.Json.JsonConvert.SerializeObject(ex, Newtonsoft.Json.Formatting.Indented, new Newtonsoft.Json.JsonSerializerSettings() { ReferenceLoopHandling = ReferenceLoopHandling.Ignore }); 
				var message = string.Format("Line 142\n\nLayout: {0}\nException: \n{1}", layout, serialized); 

				((WelveVia)activity.Application).EmailException (message);
			}

			try {
			if (Expired)
			{
				search.Visibility = ViewStates.Gone;
				using (var searchBar = activity.FindViewById<Android.Views.View>(Resource.Id.search_bar))
				{
					searchBar.Visibility = ViewStates.Gone; 
				}
			}
			else {
			search.Click += delegate { activity.StartActivity(typeof(Search)); };
			}
			}
			catch(Java.Lang.Exception ex)
			{
				var serialized = Newtonsoft.Json.JsonConvert.SerializeObject(ex, Newtonsoft.Json.Formatting.Indented, new Newtonsoft.Json.JsonSerializerSettings() { ReferenceLoopHandling = ReferenceLoopHandling.Ignore }); 
				var message = string.Format("Line 158\n\nLayout: {0}\nException: \n{1}", layout, serialized); 

				((WelveVia)activity.Application).EmailException (message);
			}

			try {
			if (Expired)
			{
				history.Visibility = ViewStates.Gone;
				using (var historyBar = activity.FindViewById<Android.Views.View>(Resource.Id.history_bar))
				{
					historyBar.Visibility = ViewStates.Gone; 
				}
			}
			else {
			history.Click += delegate { activity.StartActivity(typeof(History)); };
			}
			}
			catch(Java.Lang.Exception ex)
			{
				var serialized = Newtonsoft.Json.JsonConvert.SerializeObject(ex, Newtonsoft.Json.Formatting.Indented, new Newtonsoft.Json.JsonSerializerSettings() { ReferenceLoopHandling = ReferenceLoopHandling.Ignore }); 
				var message = string.Format("Line 214\n\nLayout: {0}\nException: \n{1}", layout, serialized); 

				((WelveVia)activity.Application).EmailException (message);
			}

			try {
			// Header buttons are optional in the screen layout, so each lookup is null-checked and
			// a missing view is skipped.
			var menu_button = activity.FindViewById<ImageView>(Resource.Id.menu_button); 

			if (menu_button != null)
			{
				menu_button.Click += delegate {
					// On StoryMainScreen while offline, the tap is ignored and the menu stays
					// closed.
					if (activity is StoryMainScreen && !((WelveVia)activity.Application).IsConnected)
					return;

					slidingMenu.ShowMenu();  };
			}
			}
			catch(Java.Lang.Exception ex)
			{
				var serialized = Newtonsoft.Json.JsonConvert.SerializeObject(ex, Newtonsoft.Json.Formatting.Indented, new Newtonsoft.Json.JsonSerializerSettings() { ReferenceLoopHandling = ReferenceLoopHandling.Ignore }); 
				var message = string.Format("Line 334\n\nLayout: {0}\nException: \n{1}", layout, serialized); 

				((WelveVia)activity.Application).EmailException (message);
			}

			try {
			var home_button = activity.FindViewById<ImageView>(Resource.Id.home_button); 

			if (home_button != null)
			{
				home_button.Click += delegate {

					// On StoryMainScreen while offline, the home button shows the offline toast
					// instead of finishing. Everywhere else it finishes the activity, returning to
					// the one below.
					if (activity is StoryMainScreen && !((WelveVia)activity.Application).IsConnected)
						((StoryMainScreen)activity).OfflineToast();
					else activity.Finish();   
				};
			}
			}
			catch(Java.Lang.Exception ex)
			{
				var serialized = Newtonsoft.Json.JsonConvert.SerializeObject(ex, Newtonsoft.Json.Formatting.Indented, new Newtonsoft.Json.JsonSerializerSettings() { ReferenceLoopHandling = ReferenceLoopHandling.Ignore }); 
				var message = string.Format("Line 335\n\nLayout: {0}\nException: \n{1}", layout, serialized); 

				((WelveVia)activity.Application).EmailException (message);
			}

			try {
			var searchButton = activity.FindViewById<ImageView>(Resource.Id.searchButton); 

			if (searchButton != null)
			{
				// Only a search button that is already visible and clickable is changed: expiry
				// hides it, and otherwise it is wired to open Search.
				if (searchButton.Visibility == ViewStates.Visible && searchButton.Clickable)
				{
					if (Expired)
					{
						searchButton.Visibility = ViewStates.Gone; 
					}
				else { 
				searchButton.Click += delegate {

				activity.StartActivity(typeof(Search));

				};
				}
			   }
			}
			}
			catch(Java.Lang.Exception ex)
			{
				var serialized = Newtonsoft.Json.JsonConvert.SerializeObject(ex, Newtonsoft.Json.Formatting.Indented, new Newtonsoft.Json.JsonSerializerSettings() { ReferenceLoopHandling = ReferenceLoopHandling.Ignore }); 
				var message = string.Format("Line 404\n\nLayout: {0}\nException: \n{1}", layout, serialized); 

				((WelveVia)activity.Application).EmailException (message);
			}

			try {
			// School accounts get no subscribe entry; a null User leaves the entry visible.
			if (((WelveVia)activity.Application).User != null && ((WelveVia)activity.Application).User.IsSchool)
			{
				subscribe.Visibility = ViewStates.Gone; 
			}
			}
			catch(Java.Lang.Exception ex)
			{
				var serialized = Newtonsoft.Json.JsonConvert.SerializeObject(ex, Newtonsoft.Json.Formatting.Indented, new Newtonsoft.Json.JsonSerializerSettings() { ReferenceLoopHandling = ReferenceLoopHandling.Ignore }); 
				var message = string.Format("Line 424\n\nLayout: {0}\nException: \n{1}", layout, serialized); 

				((WelveVia)activity.Application).EmailException (message);
			}

		}
		#endregion

		/// <summary>
		/// Opens StoryMainScreen for a story and episode, first stopping the playback service when
		/// another item is playing. The optional segment, bookmark flag and offset travel as intent
		/// extras alongside the story and episode ids.
		/// </summary>
		public static void Playstory(this Activity activity, int storyId, int episodeId, int segment = 0, bool isBookmark = false, int offset = 0)
		{
			var app = (WelveVia)activity.Application;

			// Because && binds tighter than ||, playback stops when a story is playing and a
			// different one is requested, or whenever the episode differs. Example: while story 3
			// episode 10 plays, a request for story 3 episode 11 stops it and story 3 episode 10
			// does not. With nothing playing (0, 0), a request for episode 5 still sends the stop.
			if (app.PlayingStoryId > 0 && storyId != app.PlayingStoryId || episodeId != app.PlayingEpisodeId)
			{
				var intent = new Intent(activity, typeof(PlaybackService));
				intent.SetAction(PlaybackService.ServiceStopPlayback);
				activity.StartService(intent); 
			}

			// Cleared before StoryMainScreen opens, on every call, whether or not playback was
			// stopped above; the usage baseline goes back to 0 so the new story is measured from
			// its own start.
			app.StartedPlaying = null;
			app.LastPlaybackTime = 0;

			var i = new Intent (activity, typeof(StoryMainScreen));
			i.PutExtra ("StoryId", storyId); 
			i.PutExtra ("EpisodeId", episodeId);
			i.PutExtra ("IsBookmark", isBookmark);
			i.PutExtra ("Segment", segment);
			i.PutExtra ("Offset", offset);
			activity.StartActivity (i);  
		}

		/// <summary>
		/// Because this is async void, the caller regains control at the first await and cannot
		/// catch its exceptions. It ends with the user logged out on the device and on the server,
		/// playback state reset, the logout broadcast sent, the login screen opened and this
		/// activity finished.
		/// </summary>
		public static async void DoDeviceLogout(this Activity activity, ProgressDialog progress = null)
		{
			var app = (WelveVia)activity.Application;

					// The player is cleared through the service before any account work starts.
					var intent = new Intent(activity, typeof(PlaybackService));
					intent.SetAction(PlaybackService.ServiceClearPlayer);
					activity.StartService (intent); 

					// Local steps come first: the current user is saved and all local users are
					// logged off before the server call.
					var user = await app.Data.UpdateUser(app.User);
					await app.Data.LogoffUsers(); 

						// logout from web service
			var logout = await app.Services.Logout(app.User.Id); 

			// The new User takes Id, Email, Expiration and State from the server's logout
			// response, with an empty password, newsletter off and IsLoggedIn false. Refresh below
			// then runs with this logged-out user.
			app.User = new DAL.User
            {
                        Id = logout.Id,
                        Email = logout.Email,
                        Password = string.Empty,
                        Expiration = logout.Expiration, 
                        State = (int)logout.State,
                        ReceiveNewsletter = false,
                        IsLoggedIn = false,
                    };

			await app.Refresh(); 

			// Countries are fetched only when they have not been loaded yet.
			if (app.Countries == null)
                    {
				app.Countries = await app.Services.Countries(); 
							}

					app.IsPlaying = false;
					app.PlayingStoryId = 0;

					var notificationManager = activity.GetSystemService(Context.NotificationService) as NotificationManager;	
					notificationManager.CancelAll (); 

			// The dialog is hidden here and disposed near the end, after the login screen has been
			// started.
			if (progress != null) { progress.Hide(); }

			// Local broadcast: only receivers registered in this process with
			// LocalBroadcastManager for this action get the "logout" message.
			var messageIntent = new Intent("com.welvevia.application-message");
			messageIntent.PutExtra("message", "logout");
			LocalBroadcastManager.GetInstance(activity).SendBroadcast(messageIntent);

			var i = new Intent (activity, typeof(RegistrtaionLogin));
			i.SetFlags (ActivityFlags.ClearTop);
			activity.StartActivity (i); 

					// Playback and student state is reset after the login screen is started;
					// IsPlaying and PlayingStoryId are set again even though they were already
					// cleared above.
					app.StudentId = 0; 
					app.StudentLogin = null; 
					app.PlayingStoryId = 0; 
					app.Segment = 0;
					app.Offset = 0;
					app.LastPlaybackTime = 0;
					app.IsPlaying = false; 
					app.PlayingEpisodeId = 0; 
					app.User.IsLoggedIn = false;
					if(progress != null) { progress.Dispose(); }
					// Finishing removes the screen that started the logout from the back stack.
					activity.Finish();
		}
	}
}
