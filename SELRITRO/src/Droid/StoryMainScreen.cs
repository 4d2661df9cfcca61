/*
 * Shows one story and drives its playback. The activity sends command intents to PlaybackService
 * and learns of progress, close and error events through three receivers, which are registered
 * while the window is attached and are built with this activity so they can update its public
 * fields and views. The application object holds state shared with other screens and later
 * instances of this one: the playing story and its id, connectivity, when listening started, the
 * last reported offset and the logged-in student. OnCreate loads the story, either reused or
 * fetched with retries, and then picks one service command. The button handlers queue favorites,
 * ratings, bookmarks and usage reports through App.AsyncActions.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Android.App;
using Android.Content;
using Android.OS;
using Android.Widget;
using Android.Views;
using Android.Util;
using SELRITRO.Core.Models;
using SELRITRO.Droid.AsyncCom;
using SELRITRO.Droid.BroadcastReceivers;
using SlidingMenuSharp;
using SELRITRO.Droid.Services;
using SELRITRO.Droid.Utils;
using Android.Views.InputMethods;
using SELRITRO.Droid.AsyncCom.Models;
using SELRITRO.Droid.DAL;
using Android.Graphics;
using Android.Graphics.Drawables;
using Java.Net;
using Android.Views.Animations;
using Android.Support.V4.Content;
using Story = SELRITRO.Core.Models.Story;

namespace SELRITRO.Droid
{
    /// <summary>
    /// SingleTop means that launching this screen while it is already on top reuses the instance
    /// instead of creating a new one. The screen is fixed to portrait.
    /// </summary>
    [Activity (Theme = "@style/Theme.SELRITRO", LaunchMode = Android.Content.PM.LaunchMode.SingleTop, AlwaysRetainTaskState = true, ScreenOrientation = Android.Content.PM.ScreenOrientation.Portrait)]			
    public class StoryMainScreen : AppActivity, SeekBar.IOnSeekBarChangeListener
    {
        static readonly string LogTag = typeof (StoryMainScreen).Name;

        ImageView _actionInfo;
        ImageView _btnBookmark;
        ImageView _btnFavorite;
        ImageView _btnRewind;

        TextView _txtRatings;
        RelativeLayout _layRatingBar;
        TextView _btnSubmitRating;
        TextView _btnCancelRating;
        RatingBar _currentRating;

        /// <summary>
        /// The rating dialog is rebuilt each time OnCreateDialog runs for its id. The two bookmark
        /// dialogs are built only once and then reused.
        /// </summary>
        AlertDialog _ratingDialog;
        AlertDialog _bookmarkDialog;
        AlertDialog _bookmarkLoggedInDialog;
        /// <summary>
        /// Shown while AddBookmark waits for its queued action. Unlike Loading, it has no timeout
        /// handler.
        /// </summary>
        ProgressDialog _lifeCycleDialog;

        TextView _btnCancel;
        TextView _btnAdd;
        EditText _txtId;
        EditText _txtPassword;

        /// <summary>
        /// These views are public, so that code holding this activity, such as the receivers, can
        /// update them.
        /// </summary>
        public ImageView BtnPlayPause;
        public ProgressBar PrgPlayPause;
        public ImageView NextSegment;
        public ImageView PreviousSegment;
        public SeekBar SeekBar;
        public RelativeLayout SegmentControls;
        public TextView TxtSegments;
        public TextView TxtElapsed;
        public TextView TxtRemaining;
        /// <summary>
        /// Bookmark positions, as fractions or percentages, that are currently drawn. ShowBookmark
        /// clears the list before adding, so it holds at most one entry.
        /// </summary>
        public List<float> Bookmarks = new List<float>();
        /// <summary>
        /// Markers added to BookmarkContainer. They are kept so that ClearBookmarks can remove them
        /// again.
        /// </summary>
        public List<ImageView> BookmarkViews = new List<ImageView>(); 
        public RelativeLayout BookmarkContainer;
        /// <summary>
        /// Bookmark1 and Bookmark2 are placeholders. The gap between their screen x positions gives
        /// the track width in ShowBookmark, and they are hidden once a marker is drawn.
        /// </summary>
        public ImageView Bookmark1;
        public ImageView Bookmark2;
        public RelativeLayout SeekbarContainer;

        /// <summary>
        /// Every Show of Loading starts a separate three-minute timeout.
        /// </summary>
        public ProgressDialog Loading;
        /// <summary>
        /// Set to true by this class next to each Loading.Show. PlayPauseClick and
        /// OnStopTrackingTouch ignore input while it is true, and the timeout acts only if it is
        /// still true.
        /// </summary>
        public bool LoadingShowing;

        /// <summary>
        /// Read only by AddBookmark, as the denominator of the bookmark fraction.
        /// </summary>
        public int Duration;

        /// <summary>
        /// Mirrors the drawable currently shown on BtnPlayPause.
        /// </summary>
        public int PlayingIcon = Resource.Drawable.play_icon;

        bool _isNewStory;

        BroadcastReceiver _updateReceiver;
        BroadcastReceiver _closeReceiver;
        BroadcastReceiver _errorReceiver;

        /// <summary>
        /// The last progress value from a user drag. It is sent to the service when the touch ends.
        /// </summary>
        int _scrollSeekTo;
        /// <summary>
        /// Set by OnRestoreInstanceState and read by OnCreate when deciding whether this is a new
        /// story.
        /// </summary>
        bool _savedState;
		/// <summary>
		/// Set to 1 when a play or pause press is accepted and the spinner replaces the button.
		/// While it stays 1, later presses do nothing.
		/// </summary>
		public int PlayClick = 0;
		/// <summary>
		/// Used as a zero-based index into Story.Episodes and shown as Segment + 1. With a single
		/// episode, the value 1 is normalised to 0 before any lookup.
		/// </summary>
		public int Segment = 1;

        public WelveVia App;
        public Story Story;
        public DateTime? ListenTime;
        public bool IsPlaying;
        /// <summary>
        /// True while the user is dragging the seek bar.
        /// </summary>
        public bool ChangingProgress;
        /// <summary>
        /// Playback offset in the same units as the seek bar progress. It is sent as ExtraSeekTo,
        /// and getOffset measures from it.
        /// </summary>
        public int CurrentPosition;
        /// <summary>
        /// Toggled around service commands. The segment buttons only send a command while it is
        /// true.
        /// </summary>
        public bool IsPrepared;

        private TextView _txtCurrentUser;
        private TextView _btnChangeUser;

        /// <summary>
        /// Any exception is swallowed. Because the menu is set first, App.IsConnected stays
        /// unchanged if that assignment throws.
        /// </summary>
        public void ChangeNetworkState(bool isConnected)
        {
            try
            {
                SlidingMenu.IsSlidingEnabled = isConnected;
                App.IsConnected = isConnected;
            }
            catch { }
        }

        /// <summary>
        /// Back navigation works only while online. Offline, the user gets a toast instead.
        /// </summary>
        public override void OnBackPressed()
        {
            if (App.IsConnected)
            {
                base.OnBackPressed();
            }
            else
            {
                this.OfflineToast();
            }
        }

        public void OfflineToast()
        {
            Toast.MakeText(this, "A network connection is required to access this feature. Please check your connection and try again.", ToastLength.Long).Show();
        }

        /// <summary>
        /// The hardware menu key opens the sliding menu only while online. The key is consumed
        /// either way by returning true.
        /// </summary>
        public override bool OnKeyUp(Keycode keyCode, KeyEvent e)
        {
            if (keyCode == Keycode.Menu)
            {
                if (App.IsConnected)
                {
                    SlidingMenu.Toggle();
                }
                else
                {
                    this.OfflineToast();
                }
                return true;
            }
            else
            {
                return base.OnKeyUp(keyCode, e);
            }
        }

        /// <summary>
        /// Runs as async void, so the screen is shown before the story arrives. The story-dependent
        /// UI below is filled only after the fetch loop ends.
        /// </summary>
        protected  async override void OnCreate (Bundle bundle)
        {
            base.OnCreate (bundle);

            Window.SetFormat(Format.Rgba8888);
            Window.AddFlags(WindowManagerFlags.Dither);

            // Inflates the story layout into the sliding menu. The view lookups below expect views
            // from that layout.
            this.SetupMenu(Resource.Layout.StoryLayout, SlidingMenu);

            _actionInfo = FindViewById<ImageView>(Resource.Id.actionInfo);

            SegmentControls = FindViewById<RelativeLayout>(Resource.Id.llControls);
            PreviousSegment = FindViewById<ImageView>(Resource.Id.ivPrevious);
            NextSegment = FindViewById<ImageView>(Resource.Id.ivNext);
            TxtSegments = FindViewById<TextView>(Resource.Id.txtSegments);
            TxtElapsed = FindViewById<TextView>(Resource.Id.txtElapsed);
            TxtRemaining = FindViewById<TextView>(Resource.Id.txtRemaining);
            SeekBar = FindViewById<SeekBar>(Resource.Id.seekBar);
            _btnRewind = FindViewById<ImageView>(Resource.Id.btnRewind);
            _btnBookmark = FindViewById<ImageView>(Resource.Id.btnBookmark);
            _btnFavorite = FindViewById<ImageView>(Resource.Id.btnFavorites);
            BtnPlayPause = FindViewById<ImageView>(Resource.Id.ivPlayPause);
            PrgPlayPause = FindViewById<ProgressBar>(Resource.Id.prgPlayPause);

            _txtRatings = FindViewById<TextView>(Resource.Id.txtRatings); 
            _currentRating = FindViewById<RatingBar>(Resource.Id.currentRating);
            _layRatingBar = FindViewById<RelativeLayout>(Resource.Id.layRatingBar);            

            Bookmark1 = FindViewById<ImageView>(Resource.Id.ivBookmark1);
            Bookmark2 = FindViewById<ImageView>(Resource.Id.ivBookmark2);
            BookmarkContainer = FindViewById<RelativeLayout>(Resource.Id.llBookmarks);
            SeekbarContainer = FindViewById<RelativeLayout>(Resource.Id.rlControlContainer);

            Loading = new ProgressDialog(this);
            Loading.SetTitle("Loading");
            Loading.SetMessage("Please Wait...");
            Loading.SetCancelable(false);
            Loading.Hide();
            // Every time Loading is shown, this waits 180000 ms. If loading is still flagged by
            // then, the screen goes back to the play state, shows an error toast and asks the
            // service to pause.
            Loading.ShowEvent += async (sender, args) =>
            {
                await System.Threading.Tasks.Task.Delay(180000);
                if (LoadingShowing)
                {
                    RunOnUiThread(() =>
                    {
                        BtnPlayPause.SetImageResource(Resource.Drawable.play_icon);
                        PlayingIcon = Resource.Drawable.play_icon;
                        Toast.MakeText(this, "Error loading story.", ToastLength.Long).Show();
                    });
                    IsPrepared = false;
                    IsPlaying = false;
                    var pauseIntent = new Intent(this, typeof(PlaybackService)).SetAction(PlaybackService.ServicePause);
                    StartService(pauseIntent);
                }
            };
            LoadingShowing = false;
            // A second progress dialog, kept apart from Loading so that saving a bookmark does not
            // start the playback timeout.
            _lifeCycleDialog = new ProgressDialog(this);
            _lifeCycleDialog.SetTitle("Loading");
            _lifeCycleDialog.SetMessage("Please Wait...");
            _lifeCycleDialog.SetCancelable(false);
            _lifeCycleDialog.Hide();

            // Copies the story fields into extras for StoryDetails, so Story must already be
            // loaded when this is tapped.
            _actionInfo.Click += (sender, args) =>
                {
                    var storyDetails = new Intent(this, typeof(StoryDetails));
                    storyDetails.PutExtra("Name", Story.Name);
                    storyDetails.PutExtra("Author", Story.Author);
                    storyDetails.PutExtra("Narrator", Story.Narrator);
                    storyDetails.PutExtra("Publisher", Story.Publisher);
                    storyDetails.PutExtra("Age", Story.Age);
                    storyDetails.PutExtra("Grade", Story.Grade);
                    storyDetails.PutExtra("Fiction", Story.Fiction);
                    storyDetails.PutExtra("Language", Story.Language);
                    storyDetails.PutExtra("Lexile", Story.Lexile);
                    storyDetails.PutExtra("ATOS", Story.ATOS);
                    storyDetails.PutExtra("ARPoints", Story.ARPoints);
                    storyDetails.PutExtra("FormattedDuration", Story.FormattedDuration);
                    StartActivity(storyDetails);
                };

            _btnRewind.Click += RewindClick;
            BtnPlayPause.Click += PlayPauseClick;
            PreviousSegment.Click += PreviousSegmentClick;
            NextSegment.Click += NextSegmentClick;
            _layRatingBar.Click += RateThisClick;

            App = (WelveVia)Application;

            // For expired accounts the bookmark and favorite buttons are hidden and get no
            // handlers at all.
            if (App.Expired)
            {
                _btnBookmark.Visibility = ViewStates.Gone;
                _btnFavorite.Visibility = ViewStates.Gone;
            }
            else
            {
                _btnBookmark.Click += BookmarkClick;
                _btnFavorite.Click += FavoriteClick;
            }

            // Percentage scale until some other code resets Max. ShowBookmark does nothing while
            // Max is 0.
            SeekBar.Max = 100;
            SeekBar.SetOnSeekBarChangeListener(this);

            TxtRemaining.Text = "-00:00:00";

            Bookmark1.Visibility = ViewStates.Invisible;
            Bookmark2.Visibility = ViewStates.Invisible;
            ClearBookmarks();

            // With no StoryId extra this falls back to the playing story, so reopening the screen
            // returns to the current playback.
            int storyId = Intent.GetIntExtra("StoryId", App.PlayingStoryId);
            int episodeId = Intent.GetIntExtra("EpisodeId", 0);

            // Example: Story is null, the requested id is 12 and App.PlayingStoryId is 12, so this
            // is not a new story because the service already holds it. If App.PlayingStoryId were
            // 5, it would be new, and with Story null the third branch below resets Segment and
            // CurrentPosition to 0.
            _isNewStory = Story == null || Story.Id != storyId;

            if (_isNewStory && App.PlayingStoryId == storyId)
                _isNewStory = false;

            if (_savedState && !IsPlaying)
                _isNewStory = false;
            else if (Story != null && _isNewStory)
                Loading.Show();
            else if (_isNewStory)
            {
                this.Segment = 0;
                this.CurrentPosition = 0;
            }

            // Extras override the segment and position worked out above. Bookmark launches use
            // them to jump to a saved spot.
            App.IsBookmark = Intent.GetBooleanExtra("IsBookmark", false);
            this.Segment = Intent.GetIntExtra("Segment", this.Segment);
            this.CurrentPosition = Intent.GetIntExtra("Offset", this.CurrentPosition);
			           
            // For a new story, a local "new-player" broadcast announces the story id, earlier
            // prepared playback is stopped and the play button is reset. Loading stays up until
            // the service reports back.
            if (_isNewStory)
            {
                var newPlayerIntent = new Intent ("com.welvevia.application-message");
                newPlayerIntent.PutExtra ("message", "new-player");
                newPlayerIntent.PutExtra("storyId", storyId);
                LocalBroadcastManager.GetInstance (this).SendBroadcast (newPlayerIntent);

                if (IsPrepared)
                {
                    var stopIntent = new Intent(this, typeof(PlaybackService));
                    stopIntent.SetAction(PlaybackService.ServiceStopPlayback);
                    StartService(stopIntent);
                }

                if(Story != null && !String.IsNullOrEmpty(Story.Name))
                {
                    var name = FindViewById<TextView>(Resource.Id.txtTitle);
                    name.Text = Story.Name;
                }
                    
                if (IsPrepared)
                {
                    BtnPlayPause.SetImageResource (Resource.Drawable.play_icon);
                    PlayingIcon = Resource.Drawable.play_icon;
                    SeekBar.Progress = 0;
                }
                Loading.Show();
                
                LoadingShowing = true;
                IsPrepared = false;
            }
            else
            {
                IsPrepared = true;
            }

            // Reuses App.PlayingStory when this is not a new story. The continue jumps to the loop
            // test, which ends the loop because Story is now set. Otherwise the story is fetched,
            // and the loop stops once one arrives or after 10 attempts.
            var connectFailCount = 0;
            do
            {
                if (!_isNewStory && App.PlayingStory != null)
                {
                    this.Story = App.PlayingStory;
                    continue;
                }

                await App.CheckOnlineStatus(this);
                this.Story = await App.Services.GetStory(App.User.Id, storyId, episodeId);

                if (this.Story != null)
                {
                    // Records the story app-wide so that later instances and OnSaveInstanceState
                    // can reuse it without fetching again.
                    App.PlayingStoryId = this.Story.Id;
					App.PlayingEpisodeId = this.Story.Episode;
                    App.PlayingStory = this.Story;
                }
                connectFailCount ++;
            } while (this.Story == null && connectFailCount < 10);

            // Picks exactly one service command. A bookmark launch plays from the saved segment
            // and offset and then clears the flag so it does not repeat. A new story either
            // restarts preparation after resetting the listening timers or is prepared for the
            // first time. A reused story that is not prepared is prepared again.
            if (App.IsBookmark)
            {
                var intent = new Intent(this, typeof(PlaybackService))
                    .SetAction(PlaybackService.ServicePlayBookmark)
                    .PutExtra(DAL.Story.StoryType, StoryConverter.ConvertToStory(Story))
                    .PutExtra(PlaybackService.ExtraSegment, Segment)
                    .PutExtra(PlaybackService.ExtraSeekTo, CurrentPosition);
                StartService(intent);
                App.IsBookmark = false;
            }
            else if (_isNewStory && IsPrepared)
            {
                App.StartedPlaying = null;
                ListenTime = null;

                var intent = new Intent(this, typeof(PlaybackService))
                    .SetAction(PlaybackService.ServiceStopPlaybackPrepare)
                    .PutExtra(DAL.Story.StoryType, StoryConverter.ConvertToStory(Story));
                StartService(intent);
            }
            else if (_isNewStory && !IsPrepared)
            {
                var intent = new Intent(this, typeof(PlaybackService))
                    .SetAction(PlaybackService.ServicePrepare)
                    .PutExtra(DAL.Story.StoryType, StoryConverter.ConvertToStory(Story));
                StartService(intent);
            }
            else if (!IsPrepared)
            {
                var intent = new Intent(this, typeof(PlaybackService))
                    .SetAction(PlaybackService.ServicePrepare)
                    .PutExtra(DAL.Story.StoryType, StoryConverter.ConvertToStory(Story));
                StartService(intent);
            }
            
            // For a new story, hands all of its episode audio URLs to the service's cache cleanup.
            if (_isNewStory && Story != null)
            {
                var audioUrls = Story.Episodes.Select(s => s.AudioUrl).ToArray();
                var intent = new Intent(this, typeof(PlaybackService))
                    .SetAction(PlaybackService.ServiceCacheCleanup)
                    .PutExtra("urls", audioUrls);
                StartService(intent);
            }


            // Everything below needs Story to be set.
            _txtRatings.Text = string.Format("{0} Ratings", Story.Ratings);
            _currentRating.Rating = Story.AverageRating;

            var type = FindViewById<TextView>(Resource.Id.txtType);
            type.Text = string.IsNullOrEmpty(Story.Abridged) ? Story.Type : string.Format("{0} - {1}", Story.Type, Story.Abridged);
            var title = FindViewById<TextView>(Resource.Id.txtTitle);
            title.Text = Story.Name;
            var image = FindViewById<ImageView>(Resource.Id.ivThumb);
            image.SetUrlDrawable(Story.Thumbnail328, Android.Resource.Drawable.IcMenuGallery);
            var description = FindViewById<TextView>(Resource.Id.txtDescription);
            description.Text = Story.Description;

            var txtLanguage = FindViewById<TextView>(Resource.Id.txtLanguage);
            var figLanguage = FindViewById<View>(Resource.Id.figLanguage);
            if(!string.IsNullOrEmpty(Story.Language))
            {
                txtLanguage.Text = Story.Language;
                figLanguage.Visibility = ViewStates.Visible;
                txtLanguage.Visibility = ViewStates.Visible;
            }
            else
            {
                figLanguage.Visibility = ViewStates.Invisible;
                txtLanguage.Visibility = ViewStates.Invisible;
            }
            var txtDuration = FindViewById<TextView>(Resource.Id.txtDuration);
            if (!string.IsNullOrEmpty(Story.FormattedDuration))
            {
                txtDuration.Text = Story.FormattedDuration;                   
                txtDuration.Visibility = ViewStates.Visible;
            }
            else
            {
                txtDuration.Visibility = ViewStates.Invisible;
            }

            // Example: with 3 episodes and Segment 2, the label reads "SEGMENT 3/3" and the next
            // button is hidden, because 2 + 1 >= 3.
            if (Story.Episodes.Count > 1)
            {
                TxtSegments.Text = string.Format("SEGMENT {0}/{1}", Segment + 1, Story.Episodes.Count);
                if (Segment < 1)
                    PreviousSegment.Visibility = ViewStates.Invisible;
                NextSegment.Visibility = Segment + 1 >= Story.Episodes.Count ? ViewStates.Invisible : ViewStates.Visible;
            }

            // Single-episode stories hide the segment controls entirely.
            SegmentControls.Visibility = Story.Episodes.Count > 1 ? ViewStates.Visible : ViewStates.Gone;
            // The favorite state comes from the cached App.Favorites list, not from the fetched
            // story.
            if (App.Favorites != null && App.Favorites.Stories.Any(s => s.Id == Story.Id))
            {
                Story.IsFavorite = true;
                _btnFavorite.SetImageResource(Resource.Drawable.favorite_full);
            }
            else
            {
                Story.IsFavorite = false;
                _btnFavorite.SetImageResource(Resource.Drawable.favorite_empty);
            }
        }

        /// <summary>
        /// RegisterReceiver returns the last sticky broadcast that matches the filter, if there is
        /// one. Replaying it straight away brings the UI in line with the service before the next
        /// update arrives.
        /// </summary>
        public override void OnAttachedToWindow()
        {
            base.OnAttachedToWindow();

            _updateReceiver = new PlaybackUpdateReceiver(this);
            var lastUpdate = RegisterReceiver(_updateReceiver, new IntentFilter(PlaybackService.ServiceUpdateName));
            if (lastUpdate != null)
                _updateReceiver.OnReceive(this, lastUpdate);

            _closeReceiver = new PlaybackCloseReceiver(this);
            RegisterReceiver(_closeReceiver, new IntentFilter(PlaybackService.ServiceCloseName));

            _errorReceiver = new PlaybackErrorReceiver(this);
            RegisterReceiver(_errorReceiver, new IntentFilter(PlaybackService.ServiceErrorName));
        }

        /// <summary>
        /// Each receiver is unregistered once and then set to null, so a second detach cannot
        /// unregister it again.
        /// </summary>
        public override void OnDetachedFromWindow()
        {
            base.OnDetachedFromWindow();

            if (_updateReceiver != null)
            {
                UnregisterReceiver(_updateReceiver);
                _updateReceiver = null;
            }

            if (_closeReceiver != null)
            {
                UnregisterReceiver(_closeReceiver);
                _closeReceiver = null;
            }

            if (_errorReceiver != null)
            {
                UnregisterReceiver(_errorReceiver);
                _errorReceiver = null;
            }

            GC.Collect();
        }

        /// <summary>
        /// Saves the story both as a parcel and in App.PlayingStory. IsBookmark is stored as false
        /// so that a restore never replays a bookmark jump.
        /// </summary>
        protected override void OnSaveInstanceState(Bundle outState)
        {
            outState.PutParcelable("Story", StoryConverter.ConvertToParcelable(Story));
            outState.PutInt("StoryId", Story != null ? Story.Id : 0);
            outState.PutInt("StoryEpisode", Story != null ? Story.Episode : 0);
            outState.PutInt("Segment", Segment);
            outState.PutInt("CurrentPosition", CurrentPosition);
            outState.PutBoolean("IsPlaying", IsPlaying);
            outState.PutBoolean("IsBookmark",false);
            App.PlayingStory = Story;

            base.OnSaveInstanceState (outState);
        }

        /// <summary>
        /// Restores the playback fields and marks _savedState. The saved story is rebuilt only if
        /// the app no longer holds one. If the restored id differs from the current Story, the
        /// story is fetched again (after an online check when a network is up) and the service is
        /// told to prepare at the saved segment, offset and play state.
        /// </summary>
        protected async override void OnRestoreInstanceState(Bundle savedInstanceState)
        {
            base.OnRestoreInstanceState(savedInstanceState);

            var parcelableStory = savedInstanceState.GetParcelable("Story") as ParcelableStory;
            var storyId = savedInstanceState.GetInt("StoryId", 0);
            var storyEpisode = savedInstanceState.GetInt("StoryEpisode", 0);
            Segment = savedInstanceState.GetInt("Segment", 0);
            CurrentPosition = savedInstanceState.GetInt("CurrentPosition",0);
            IsPlaying = savedInstanceState.GetBoolean("IsPlaying", false);
            App.IsBookmark = false;
            _savedState = true;

            if (parcelableStory != null && App.PlayingStory == null)
                App.PlayingStory = StoryConverter.FromParcelableStory(parcelableStory);
		
			if (storyId <= 0 && App.PlayingStory != null) 
			{
				storyId = App.PlayingStory.Id;
				Story = App.PlayingStory;
			}
		
            if (storyId > 0 && (Story == null || Story.Id != storyId))
            {
				var activeNetworkInfo = App.Connectivity.ActiveNetworkInfo;
				if( activeNetworkInfo != null && activeNetworkInfo.IsConnected )
				{
					var notifyIntent = new Intent(this, typeof(PlaybackService)).SetAction (PlaybackService.ServiceNotifyNetConnected);
					StartService(notifyIntent);
				}
                if (activeNetworkInfo != null && activeNetworkInfo.IsConnected && await App.CheckOnlineStatus(this))
                {
                    Story = await App.Services.GetStory(App.User.Id, storyId, storyEpisode);
                }
                else 
                {
                    Story = await App.Services.GetStory(App.User.Id, storyId, storyEpisode);
                }

                var intent = new Intent(this, typeof(PlaybackService))
                    .SetAction(PlaybackService.SavedPrepare)
                                                        .PutExtra(DAL.Story.StoryType, StoryConverter.ConvertToStory(Story))
                                                        .PutExtra(PlaybackService.ExtraSegment, Segment)
                                                        .PutExtra(PlaybackService.ExtraSeekTo, CurrentPosition)
                                                        .PutExtra(PlaybackService.ExtraIsPlaying, IsPlaying);
                StartService(intent);
            }
        }

        /// <summary>
        /// ShowDialog calls this only the first time for each id and reuses the dialog afterwards.
        /// The field resets inside it therefore run only once, which is why the click handlers
        /// clear the login fields and refresh the user name themselves.
        /// </summary>
        protected override Dialog OnCreateDialog(int id, Bundle args)
        {
            switch (id)
            {
                case WelveVia.RateStoryDialog:
                    // The RatingBar in this view is looked up again by id in RatingSubmit.
                    var ratingView = LayoutInflater.Inflate(Resource.Layout.CustomRateDialog, null);
                    _btnCancelRating = ratingView.FindViewById<TextView>(Resource.Id.btnCancelRatingBarDialog);
                    _btnSubmitRating = ratingView.FindViewById<TextView>(Resource.Id.btnSubmitRatingBarDialog);

                    _btnCancelRating.Click += RatingCancel;
                    _btnSubmitRating.Click += RatingSubmit;
                    var ratingBuilder = new AlertDialog.Builder(this);
                    ratingBuilder.SetInverseBackgroundForced(true);
                    ratingBuilder.SetView(ratingView);
                    _ratingDialog = ratingBuilder.Create();
                    return _ratingDialog;

                // _btnCancel and _btnAdd are shared by both bookmark dialogs and hold whichever
                // was built last. Handlers are attached at build time, so each dialog keeps its
                // own.
                case WelveVia.StudentLoginDialog:
                    if (_bookmarkDialog == null)
                    {
                        var loginView = LayoutInflater.Inflate(Resource.Layout.StudentBookmarkLogin, null);
                        _btnCancel = loginView.FindViewById<TextView>(Resource.Id.btnCancelBookmarkLogin);
                        _btnAdd = loginView.FindViewById<TextView>(Resource.Id.btnAddBookmarkLogin);
                        _txtId = loginView.FindViewById<EditText>(Resource.Id.txtBookmarkLoginId);
                        _txtPassword = loginView.FindViewById<EditText>(Resource.Id.txtBookmarkLoginPassword);

                        _btnCancel.Click += OnBookmarkLoginCancel;
                        _btnAdd.Click += OnBookmarkLoginAdd;

                        var loginBuilder = new AlertDialog.Builder(this);
                        loginBuilder.SetInverseBackgroundForced(true);
                        loginBuilder.SetView(loginView);
                        _bookmarkDialog = loginBuilder.Create();
                    }

                    _txtId.Text = "";
                    _txtPassword.Text = "";

                    return _bookmarkDialog;

                case WelveVia.StudentLoggedInLoginDialog:
                    if (_bookmarkLoggedInDialog == null)
                    {
                        var loggedInView = LayoutInflater.Inflate(Resource.Layout.StudentLogedIn, null);
                        _btnCancel = loggedInView.FindViewById<TextView>(Resource.Id.btnCancelBookmarkLogin);
                        _btnAdd = loggedInView.FindViewById<TextView>(Resource.Id.btnAddBookmarkLogin);
                        _txtCurrentUser = loggedInView.FindViewById<TextView>(Resource.Id.txtCurrentUserName);
                        _btnChangeUser = loggedInView.FindViewById<TextView>(Resource.Id.btnChangeUser);
                        _btnCancel.Click += OnBookmarkLoggedInCancel;
                        _btnChangeUser.Click += BtnChangeUserOnClick;
                        _btnAdd.Click += OnLoggedInBookmarkAdd;

                        var loggedInBuilder = new AlertDialog.Builder(this);
                        loggedInBuilder.SetInverseBackgroundForced(true);
                        loggedInBuilder.SetView(loggedInView);
                        _bookmarkLoggedInDialog = loggedInBuilder.Create();
                    }
                    _txtCurrentUser.Text = App.StudentLogin;

                    return _bookmarkLoggedInDialog;

                default:
                    return base.OnCreateDialog(id, args);
            }
        }

        /// <summary>
        /// Does nothing without episodes, or when this story's toast has already been shown. If any
        /// episode audio is still uncached, only those URLs are queued for download. Once all are
        /// cached, the toast is shown a single time and the story id is recorded.
        /// </summary>
        public void DoToast()
        {
            if (Story.Episodes.Count < 1 || App.ToastStoryId == Story.Id)
                return;

            bool allCached = true;
            // allCached stays true only when no episode is uncached.
            foreach (var ep in Story.Episodes.Where(s => !DownloadProxy.IsCached(s.AudioUrl)))
                allCached = false;

            if(!allCached)
            {
                var uncachedUrls = Story.Episodes
                        .Where(s => !DownloadProxy.IsCached(s.AudioUrl))
                        .Select(s => s.AudioUrl).ToArray();
                var intent = new Intent(this, typeof(PlaybackService))
                .SetAction(PlaybackService.ServiceProxyEnqueue)
                    .PutExtra("urls", uncachedUrls);

                StartService(intent);
            }
            else
            {
                App.ToastStoryId = Story.Id;
                RunOnUiThread(() =>
                {
                    Toast.MakeText(this, "You can now listen to this title offline.", ToastLength.Long).Show();
                });
            }
        }

        private bool isValidEmailFormat(string address)
        {
            try
            {
                var email = new System.Net.Mail.MailAddress(address);
            }
            catch
            {
                return false;
            }
            return true;
        }

		/// <summary>
		/// Ignored while Loading is up. Offline, play goes ahead only if the current episode audio,
		/// or the story's own AudioUrl when it has no episodes, is cached. The first accepted press
		/// swaps the button for a spinner and then either starts playback or pauses it. Either way
		/// a PostUsage action is queued when the position has moved forward since the last report.
		/// </summary>
		private async void PlayPauseClick (object sender, EventArgs eventArgs)
		{
			var result = false;

			if (!LoadingShowing)
			{
				var activeNetworkInfo = App.Connectivity.ActiveNetworkInfo;
				if (activeNetworkInfo == null || !activeNetworkInfo.IsConnected)
				{
					if (Story.Episodes.Count == 1 && Segment == 1)
						Segment = 0;

					string audioUrl;
					if (Story.Episodes.Count > 0)
						audioUrl = Story.Episodes[Segment].AudioUrl;
					else
						audioUrl = Story.AudioUrl;

					result = DownloadProxy.IsCached(audioUrl);
					if (!result)
					{
						RunOnUiThread(() =>
							{
								Toast.MakeText(this, "A network connection is required to access this feature. Please check your connection and try again.", ToastLength.Short).Show();
							});
						return;
					}
				}
				else 
				{
					if( activeNetworkInfo.IsConnected )
					{
						var notifyIntent = new Intent(this, typeof(PlaybackService)).SetAction (PlaybackService.ServiceNotifyNetConnected);
						StartService(notifyIntent);
					}
				}

				if (PlayClick != 1)
				{
					BtnPlayPause.Visibility = ViewStates.Gone;
					PrgPlayPause.Visibility = ViewStates.Visible;
					PlayClick = 1;

					if (!IsPlaying)
					{
					IsPrepared = false;
					IsPlaying = true;

                    BtnPlayPause.SetImageResource(Resource.Drawable.stop_icon);
                    PlayingIcon = Resource.Drawable.stop_icon;

					var intent = new Intent(this, typeof(PlaybackService))
						.SetAction(PlaybackService.ServiceTogglePlay)
						.PutExtra(DAL.Story.StoryType, StoryConverter.ConvertToStory(Story));
					StartService(intent);

					// App.StartedPlaying is kept app-wide and cleared only when a new story
					// restarts preparation. TotalListeningTime is therefore the number of seconds
					// since the first play of that story.
					if (!App.StartedPlaying.HasValue)
						App.StartedPlaying = DateTime.Now;

					if (!ListenTime.HasValue)
						ListenTime = DateTime.Now;
						
					var episode = Story.Episode;
					
					if (Story.Episodes.Count == 1 && Segment == 1)
						Segment = 0;

					if (Story.Episodes.Count > 0)
						episode = Story.Episodes[Segment].Id;

					string studentId = null;
					if (App.StudentId > 0)
					{
						studentId = App.StudentId.ToString();
					}

					// getOffset also moves the stored baseline forward, so each report counts only
					// the new progress.
					var offset = getOffset();

					// A zero or negative offset, such as after a rewind, posts no usage.
					if (offset > 0)
					{
						await App.AsyncActions.AddAction(new AsyncAction
							{
								Created = DateTime.UtcNow,
								Type = "PostUsage",
								UserId = App.User.Id,
								StoryId = Story.Id,
								EpisodeId = episode,
								Offset = offset,
								TotalListeningTime = (int)DateTime.Now.Subtract(App.StartedPlaying.Value).TotalSeconds,
								StudentId = studentId
							});
					}
				}
				else
				{
					IsPrepared = false;
					IsPlaying = false;

                    BtnPlayPause.SetImageResource(Resource.Drawable.play_icon);
                    PlayingIcon = Resource.Drawable.play_icon;

					var pauseIntent = new Intent(this, typeof(PlaybackService))
						.SetAction(PlaybackService.ServicePause);
					StartService(pauseIntent);

						// The pause report uses the same episode choice and offset rules as the
						// play report above.
						var episode = Story.Episode;

						if (Story.Episodes.Count == 1 && Segment == 1)
						{
							Segment = 0;
						}
						
						if (Story.Episodes.Count > 0)
							episode = Story.Episodes[Segment].Id;

						string studentId = null;
						if (App.StudentId > 0)
						{
							studentId = App.StudentId.ToString();
						}

						var offset = getOffset();

						if (offset > 0)
						{
							await App.AsyncActions.AddAction(new AsyncAction
								{
								Created = DateTime.UtcNow,
								Type = "PostUsage",
								UserId = App.User.Id,
								StoryId = Story.Id,
								EpisodeId = episode,
								Offset = offset,
								TotalListeningTime = (int)DateTime.Now.Subtract(App.StartedPlaying.Value).TotalSeconds,
								StudentId = studentId
								});
						}

					// Cleared so that the next play press records a fresh listening start.
					ListenTime = null;
					}
				}
			}
		}

        /// <summary>
        /// The service applies the 30-unit jump back. The activity keeps no position change of its
        /// own.
        /// </summary>
        private void RewindClick(object sender, EventArgs eventArgs)
        {
            var intent = new Intent(this, typeof(PlaybackService))
                .SetAction(PlaybackService.ServiceBack30);
            StartService(intent);
        }

        /// <summary>
        /// Offline, the target audio counts as available if it is cached. Otherwise an online check
        /// runs, but its outcome does not stop the segment change below.
        /// </summary>
        private async void NextSegmentClick(object sender, EventArgs eventArgs)
        {
            var result = App.IsConnected;
            // Clamped to the last index, so the cache lookup cannot go out of range.
            var newSegment = Segment + 1 < Story.Episodes.Count ? Segment + 1 : Segment;

            if (!result && DownloadProxy.IsCached(Story.Episodes[newSegment].AudioUrl)) 
                result = true;
            
            if(!result)
                await App.CheckOnlineStatus(this);
            
            // Not clamped here. Hiding the next button at the last index is what keeps Segment in
            // range.
            Segment ++;

            // Resets the usage baseline so that the next report counts from the start of the new
            // segment.
            App.LastPlaybackTime = 0;

            ClearBookmarks();

			// The intent carries no segment number, so the service moves on from its own state and
			// Segment must stay in step with it. Loading stays up until the service reports.
			if (IsPrepared && Segment < Story.Episodes.Count)
			{
				IsPrepared = false;
				Loading.Show();
				LoadingShowing = true;

				var intent = new Intent(this, typeof(PlaybackService))
					.SetAction(PlaybackService.ServicePlayNext);
				StartService(intent);

				IsPrepared = false;
				Loading.Show();
				LoadingShowing = true;
			}

            PreviousSegment.Visibility = ViewStates.Visible;
            NextSegment.Visibility = Segment + 1 >= Story.Episodes.Count ? ViewStates.Invisible : ViewStates.Visible;
            TxtSegments.Text = string.Format("SEGMENT {0}/{1}", Segment + 1, Story.Episodes.Count);
        }

        /// <summary>
        /// Mirrors NextSegmentClick. The cache check target is clamped at index 0.
        /// </summary>
        private async void PreviousSegmentClick(object sender, EventArgs eventArgs)
        {
            var result = App.IsConnected;
            var newSegment = Segment - 1 > 0 ? Segment - 1 : 0;

            if (!result && DownloadProxy.IsCached(Story.Episodes[newSegment].AudioUrl))
                result = true;

            if(!result)
                await App.CheckOnlineStatus(this);
            
            // Not clamped here. The previous button is hidden at index 0, which keeps Segment in
            // range.
            Segment --;

            App.LastPlaybackTime = 0;
            
            ClearBookmarks();

			if (IsPrepared && Segment >= 0)
			{
				IsPrepared = false;
				Loading.Show();
				LoadingShowing = true;

				var intent = new Intent(this, typeof(PlaybackService))
					.SetAction(PlaybackService.ServicePlayPrevious);

				StartService(intent);

				IsPrepared = false;
				Loading.Show();
				LoadingShowing = true;
			}

            NextSegment.Visibility = ViewStates.Visible;
            // The previous button is hidden at index 0. The same rule is applied in OnCreate.
            PreviousSegment.Visibility = Segment < 1 ? ViewStates.Invisible : ViewStates.Visible;
            TxtSegments.Text = string.Format("SEGMENT {0}/{1}", Segment + 1, Story.Episodes.Count);
        }

        /// <summary>
        /// Queues the server change first and then updates the local App.Favorites list to match. A
        /// new favorite is placed at the front, and only if it is not already there. IsFavorite
        /// flips at the end in both cases.
        /// </summary>
        private async void FavoriteClick(object sender, EventArgs eventArgs)
        {
            if (Story.IsFavorite)
            {
                    await App.AsyncActions.AddAction(new AsyncAction
                        {
                            Created = DateTime.UtcNow,
                            Type = "RemoveFavorite",
                            UserId = App.User.Id,
                            StoryId = Story.Id
                        });

                    App.Favorites.Stories = App.Favorites.Stories.Where(s => s.Id != Story.Id).ToList();
                _btnFavorite.SetImageResource(Resource.Drawable.favorite_empty);
            }
            else
            {
                    await App.AsyncActions.AddAction(new AsyncAction
                        {
                            Created = DateTime.UtcNow,
                            Type = "AddFavorite",
                            UserId = App.User.Id,
                            StoryId = Story.Id
                        });

                    if (App.Favorites.Stories.All(s => s.Id != Story.Id))
                    {
                        var favorites = new List<Story> {Story};
                        favorites.AddRange(App.Favorites.Stories);

                        App.Favorites.Stories = favorites;
                    }
                _btnFavorite.SetImageResource(Resource.Drawable.favorite_full);
            }

            Story.IsFavorite = !Story.IsFavorite;
        }

        private async void OnBookmarkLoginAdd(object sender, EventArgs e)
        {
            await App.CheckOnlineStatus(this);

            var username = _txtId.Text;
            if (!isValidEmailFormat(username))
            {
                username += App.User.Email.Substring(App.User.Email.IndexOf("@"));
            }

            await App.CheckOnlineStatus(this);

            var login = await App.Services.StudentBookmarkLogin(App.User.Id, username, _txtPassword.Text);
                
            if (login.Allow)
            {
                _bookmarkDialog.Dismiss();
                App.StudentId = login.StudentId;
                App.StudentLogin = _txtId.Text;
                AddBookmark(App.StudentId);
            }
            else
            {
                this.Alert(login.Message);
            }
        }

        /// <summary>
        /// Reuses the student already logged in, with no new login.
        /// </summary>
        private async void OnLoggedInBookmarkAdd(object sender, EventArgs e)
        {
            await App.CheckOnlineStatus(this);

            _bookmarkLoggedInDialog.Dismiss();
            AddBookmark(App.StudentId);
        }

        /// <summary>
        /// Clears the login fields here, because OnCreateDialog resets them only when it first
        /// builds the dialog.
        /// </summary>
        private void BtnChangeUserOnClick(object sender, EventArgs eventArgs)
        {
            _bookmarkLoggedInDialog.Dismiss();

            if (_bookmarkDialog != null)
            {
                _txtId.Text = "";
                _txtPassword.Text = "";
            }

            ShowDialog(WelveVia.StudentLoginDialog);
        }

        private void OnBookmarkLoggedInCancel(object sender, EventArgs e)
        {
            _bookmarkLoggedInDialog.Dismiss();
        }

        private void OnBookmarkLoginCancel(object sender, EventArgs e)
        {
            _bookmarkDialog.Dismiss();
        }

        private void RateThisClick(object sender, EventArgs eventArgs)
        {
            ShowDialog(WelveVia.RateStoryDialog);
        }

        /// <summary>
        /// Needs to be online. The star value is cast to int, so 3.5 becomes 3. The rating count
        /// shown goes up by one only if the story has no earlier rating from this user.
        /// </summary>
        private async void RatingSubmit(object sender, EventArgs e)
        {            
            var result = await App.CheckOnlineStatus(this);
            if (!result)
                return;

            var ratingBar = _ratingDialog.FindViewById<RatingBar>(Resource.Id.ratingDialogBar);
            _ratingDialog.Dismiss();

            var action = new AsyncAction
	            {
	                Created = DateTime.UtcNow,
	                Type = "FeedRate",
	                UserId = App.User.Id,
	                StoryId = Story.Id,
	                Rating = (int)ratingBar.Rating
	            };

            result = await App.AsyncActions.AddAction(action);
            if (result)
            {
                _currentRating.Rating = action.Rating;
                if (Story.MyRating == 0)
                {
                    _txtRatings.Text = string.Format("{0} Ratings", Story.Ratings + 1);
                }
                Toast.MakeText(this, GetString(Resource.String.RatingAcknowledgement), ToastLength.Long).Show();
            }

        }

        private void RatingCancel(object sender, EventArgs e)
        {
            _ratingDialog.Dismiss();
        }

        /// <summary>
        /// Does nothing unless the story shown is the one playing. Accounts with student bookmarks
        /// go through the login dialog or the logged-in dialog, and other accounts bookmark under
        /// App.User.Id.
        /// </summary>
        private void BookmarkClick(object sender, EventArgs eventArgs)
        {
            if (App.PlayingStoryId != Story.Id)
            {
            }
            else
            {
                if (App.User.StudentBookmarks)
                {
                    if (App.StudentId == 0)
                    {
                        if (_bookmarkDialog != null)
                        {
                            _txtId.Text = "";
                            _txtPassword.Text = "";
                        }

                        ShowDialog(WelveVia.StudentLoginDialog);
                    }
                    else
                    {
                        // The dialog is created once; a changed student is shown on it here.
                        if (_bookmarkLoggedInDialog != null)
                            _txtCurrentUser.Text = App.StudentLogin;

                        ShowDialog(WelveVia.StudentLoggedInLoginDialog);
                    }
                }
                else
                {
                    var userId = App.User.Id;
                    if (App.User.StudentBookmarks)
                    {
                        if (App.StudentId != 0)
                            userId = App.StudentId;
                    }
                    AddBookmark(userId);
                }
            }
        }

        /// <summary>
        /// Picks the episode id from the current segment when Segment &gt; 0. If the story's own
        /// episode is 0 and it has exactly one episode, that episode's id is used, and otherwise
        /// Story.Episode. Example: with 3 episodes and Segment 2, Episodes[2].Id is used. On
        /// success the marker is drawn and any cached bookmark for that episode takes the new
        /// offset.
        /// </summary>
        private async void AddBookmark(int userId)
        {
            float percent = 0f;

            if (_bookmarkDialog != null)
                _bookmarkDialog.Dismiss();

            _lifeCycleDialog.Show();

            int episodeId = Story.Episode;
            // With a single episode, segment 1 is treated as index 0. The same normalisation
            // appears in PlayPauseClick, before its first use of Segment.
            if (Story.Episodes.Count == 1 && Segment == 1)
                this.Segment = 0;
            
            if (Story.Episodes.Count > 0 && Segment > 0)
                episodeId = Story.Episodes[Segment].Id;
            else if (episodeId == 0 && Story.Episodes.Count == 1)
                episodeId = Story.Episodes[0].Id;

            // Duration is an int, and 0 until the player reports it; the mark then goes at the
            // start.
            percent = Duration > 0 ? (float)CurrentPosition / (float)Duration : 0;

            var result = await App.AsyncActions.AddAction(new AsyncAction
                {
                    Created = DateTime.UtcNow,
                    Type = "AddBookmark",
                    UserId = userId,
                    EpisodeId = episodeId,
                    Offset = CurrentPosition
                });

            if (result)
            {
                ShowBookmark(percent);
                _lifeCycleDialog.Hide();

                var bookmark = App.Bookmarks.Stories.FirstOrDefault(b => b.Episode == episodeId);
                if (bookmark != null)
                {
                    bookmark.Offset = CurrentPosition;
                }

                Toast.MakeText(this, "Your Bookmark has been saved!", ToastLength.Short).Show();
            }
            else
            {
                _lifeCycleDialog.Hide();
            }
        }

        /// <summary>
        /// Skips the call when the bar has no Max or the same value is already drawn, and keeps
        /// only one marker. Values below 1 count as fractions and others as percentages. With a
        /// 600-pixel track, 0.25 and 25 both give a 150 margin, while exactly 1 becomes 0.01, a 6
        /// margin.
        /// </summary>
        public void ShowBookmark(float percent)
        {
            if (SeekBar.Max == 0)
                return;

            if (Bookmarks.Contains(percent)) 
                return;

            if (Bookmarks.Count > 0)
                ClearBookmarks();

            Bookmarks.Add(percent);

            int[] loc1 = new int[2];
            int[] loc2 = new int[2];

            Bookmark1.GetLocationOnScreen(loc1);
            Bookmark2.GetLocationOnScreen(loc2);

            var barWidth = loc2[0] - loc1[0];

            var bmark = new ImageView(this);
            // -2 is WRAP_CONTENT for both width and height.
            var layoutParams = new RelativeLayout.LayoutParams(-2,-2);
            layoutParams.LeftMargin = (int)Math.Round(barWidth * (percent < 1 ? percent : percent / 100));
            bmark.Visibility = ViewStates.Visible;
            bmark.SetImageResource(Resource.Drawable.bookmark);

            BookmarkViews.Add(bmark);
            Bookmark1.Visibility = ViewStates.Gone;
            Bookmark2.Visibility = ViewStates.Gone;
            
            // The view is recorded in BookmarkViews before it is actually added, so ClearBookmarks
            // can still find it.
            RunOnUiThread(() => BookmarkContainer.AddView(bmark, layoutParams));
                
            return;
        }

        /// <summary>
        /// Removes only the added markers. The two placeholders stay as they are.
        /// </summary>
        public void ClearBookmarks()
        {
            Bookmarks.Clear();
            foreach(var mark in BookmarkViews)
            {
                BookmarkContainer.RemoveView(mark);
            }
            BookmarkViews.Clear();
        }

        /// <summary>
        /// Only user drags are handled. Progress is held back from the last 10000 units. For
        /// example, with Max 600000 a drag to 595000 becomes 590000. The value is kept until the
        /// touch ends.
        /// </summary>
        public void OnProgressChanged(SeekBar seekBar, int progress, bool fromUser)
        {
            if (!fromUser) return;
            if (progress >= SeekBar.Max - 10000)
            {
                progress = SeekBar.Max - 10000;
            }
            seekBar.Progress = progress;
            _scrollSeekTo = progress;
        }

        public void OnStartTrackingTouch(SeekBar seekBar)
        {
            ChangingProgress = true;
        }

        /// <summary>
        /// Sends the seek only if no load is in progress, and a drag released during loading is
        /// dropped. CurrentPosition is updated before the service confirms.
        /// </summary>
        public void OnStopTrackingTouch(SeekBar seekBar)
        {
            ChangingProgress = false;
            if (!LoadingShowing)
            {
                Loading.Show();
                LoadingShowing = true;
                var intent = new Intent(this, typeof (PlaybackService))
                    .SetAction(PlaybackService.ServiceSeekToDrag)
                    .PutExtra(PlaybackService.ExtraSeekTo, _scrollSeekTo);
                CurrentPosition = _scrollSeekTo;
                StartService(intent);
            }
        }

        public void ClearPlayer()
        {
            SeekBar.Progress = 0;
            TxtElapsed.Text = MilliSecondsToTimer(0);
            TxtRemaining.Text = "-00:00:00";
        }

        /// <summary>
        /// Example: 3725000 gives 1 hour, 2 minutes and 5 seconds, shown as "01:02:05". 65000 gives
        /// "01:05", because the hour field appears only when hours &gt; 0.
        /// </summary>
        public string MilliSecondsToTimer(long milliseconds)
        {
            int hours = (int)(milliseconds / (1000 * 60 * 60));
            int minutes = (int)(milliseconds % (1000 * 60 * 60)) / (1000 * 60);
            int seconds = (int)((milliseconds % (1000 * 60 * 60)) % (1000 * 60) / 1000);

            return string.Format("{0}{1:00}:{2:00}", (hours > 0 ? string.Format("{0:00}:", hours) : ""), minutes, seconds);
        }

        /// <summary>
        /// Returns how far playback moved since the last call and stores the new baseline in
        /// App.LastPlaybackTime. Example: baseline 30000 and position 45000 give 15000, and a
        /// repeat call at the same position gives 0. A position of 0 returns 0 and resets the
        /// baseline.
        /// </summary>
        public int getOffset()
        {
            int offset;

            if (CurrentPosition == 0)
            {
                offset = 0;
                App.LastPlaybackTime = 0;
            }
            else
            {
                var cur = this.CurrentPosition;
                offset = cur - App.LastPlaybackTime;
                App.LastPlaybackTime = cur;
            }

            return offset;
        }
    }
}
