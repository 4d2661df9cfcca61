/*
 * Broadcast receiver bound to one StoryMainScreen that turns a playback error broadcast into
 * screen state changes and a message for the user. The error kind comes from the
 * PlaybackService.ExtraError extra, or -1 when it is absent, and it picks the message text.
 * Playback and connection errors reset the screen's prepared, playing and click-count state, and
 * an invalid playable clears the player. A disconnection is handled entirely in its own case: it
 * clears the player, shows a long toast, resets the play button, queues a usage record and
 * returns. Other kinds go on to an error-count check, which may reset the button, ask the service
 * to clear its player and show a short toast.
 */
using System;
using Android.App;
using Android.Content;
using Android.Media;
using Android.Views;
using Android.Widget;
using SlidingMenuSharp.App;
using SELRITRO.Droid.AsyncCom.Models;
using SELRITRO.Droid.Services;
using Android.Util;


namespace SELRITRO.Droid.BroadcastReceivers
{
    public class PlaybackErrorReceiver : BroadcastReceiver
    {
        private readonly StoryMainScreen _activity;
        private static readonly string LogTag = typeof(PlaybackErrorReceiver).Name;
        
        public PlaybackErrorReceiver(StoryMainScreen activity)
        {
            _activity = activity;
        }

        public override async void OnReceive(Context context, Intent intent)
        {
            // This default text is kept when the error kind matches no case.
            String message = _activity.GetString(Resource.String.playback_error);
            
            int errorType = intent.GetIntExtra(PlaybackService.ExtraError, -1);
            // A missing extra counts as zero, which skips the notification branch below.
            int errorNum = intent.GetIntExtra(PlaybackService.ExtraErrorCount, 0);

            switch (errorType)
            {
                case (int)PlaybackService.PlaybackServiceError.Playback:
                    message = _activity.GetString(Resource.String.playback_error_by_no_memory);
                    _activity.IsPrepared = false;
                    _activity.IsPlaying = false;
                    _activity.PlayClick = 0;
                    break;
                case (int)PlaybackService.PlaybackServiceError.Connection:
                    message = _activity.GetString(Resource.String.playback_error_by_server_down);
                    _activity.IsPrepared = false;
                    _activity.IsPlaying = false;
                    _activity.PlayClick = 0;
                    break;
                case (int)PlaybackService.PlaybackServiceError.InvalidPlayable:
                    message = _activity.GetString(Resource.String.playback_error_by_unsupported);
                    _activity.ClearPlayer();
                    break;
                case (int)PlaybackService.PlaybackServiceError.IsDisconnected:
                    // Read from the "EpisodeId" extra, or 0 when absent, and used only in the
                    // usage record below.
                    var episodeId = intent.GetIntExtra("EpisodeId", 0);
                    message = _activity.GetString(Resource.String.playback_error_by_server_down);
                    _activity.ClearPlayer();
                    Toast.MakeText(_activity, message, ToastLength.Long).Show();
                    _activity.IsPrepared = false;
                    _activity.IsPlaying = false;
                    _activity.PlayClick = 0;
                    // Posted through RunOnUiThread so that the view changes run on the activity's
                    // UI thread.
                    _activity.RunOnUiThread(ResetPlayButton);

                    // Listening time is in whole seconds since StartedPlaying, so 90.7 seconds
                    // gives 90. StartedPlaying must hold a value, or .Value throws.
                    var action = new AsyncAction
                    {
                        Created = DateTime.UtcNow,
                        Type = "PostUsage",
                        UserId = _activity.App.User.Id,
                        StoryId = _activity.Story.Id,
                        EpisodeId = episodeId,
                        Offset = _activity.getOffset(),
                        TotalListeningTime = (int)(DateTime.Now.Subtract(_activity.App.StartedPlaying.Value)).TotalSeconds
                    };
                    action.StudentId = (_activity.App.StudentId).ToString();
                    await _activity.App.AsyncActions.AddAction(action);
                    // Returning here skips the error-count check and the intent disposal below.
                    _activity.ListenTime = null;
                    return;
            }
            

            try
            {
                // The user is notified only from the second reported error on, when errorNum is 2
                // or more. A count of 0 or 1 leaves the screen as the switch set it.
                if (errorNum >= 2)
                {
                    try
                    {
                        if (_activity.IsPrepared == false || _activity.Loading.IsShowing)
                        {
                            _activity.PlayingIcon = Resource.Drawable.mm_play;
                            _activity.BtnPlayPause.SetImageResource(Resource.Drawable.mm_play);
                            _activity.PrgPlayPause.Visibility = ViewStates.Gone;
                            _activity.BtnPlayPause.Visibility = ViewStates.Visible;
                            _activity.Loading.Hide();
                            _activity.LoadingShowing = false;
                        }

                        // Asks PlaybackService to clear its player through the ServiceClearPlayer
                        // action.
                        var i = new Intent(_activity, typeof(PlaybackService));
                        i.SetAction(PlaybackService.ServiceClearPlayer);
                        _activity.StartService(i);
                        Toast.MakeText(_activity, message, ToastLength.Short).Show();
                    }
                    catch (Exception)
                    {

                    }
                }
            }
            catch (Exception)
            {

            }

            try
            {
                intent.Dispose();
            }
            catch
            {
            }
        }


        /// <summary>
        /// Performs the same button reset as the error-count branch: it shows the play icon, hides
        /// the progress view and closes the loading dialog.
        /// </summary>
        private void ResetPlayButton()
        {
            _activity.PlayingIcon = Resource.Drawable.mm_play;
            _activity.BtnPlayPause.SetImageResource(Resource.Drawable.mm_play);
            _activity.PrgPlayPause.Visibility = ViewStates.Gone;
            _activity.BtnPlayPause.Visibility = ViewStates.Visible;
            _activity.Loading.Hide();
            _activity.LoadingShowing = false;
        }
    }
}
