/*
 * Turns playback status broadcasts from PlaybackService into state and view changes on one
 * StoryMainScreen. OnReceive first checks the action extra and returns early for a network pause
 * or resume. A completion message queues a usage record and, after the last segment, restarts the
 * service at segment 0. A duration of 1 leads to a story refresh from the server and nothing else.
 * Any other broadcast copies position, playing and prepared flags into the activity, then updates
 * the seek bar, timers, segment controls, bookmark marker, play/pause button and loading overlay.
 * State is shared with the activity and the app object: StartedPlaying, IsPlaying,
 * PlayingEpisodeId and Bookmarks.
 */
using System;
using System.Linq;
using Android.App;
using Android.Content;
using Android.Opengl;
using Android.OS;
using Android.Preferences;
using Android.Views;
using Android.Widget;
using SELRITRO.Core.Models;
using SELRITRO.Droid.AsyncCom.Models;
using SELRITRO.Droid.DAL;
using SELRITRO.Droid.Services;
using Intent = Android.Content.Intent;
using static SELRITRO.Droid.Services.PlaybackService;
using Newtonsoft.Json;

namespace SELRITRO.Droid.BroadcastReceivers {
    /// <summary>
    /// Each instance is tied to the StoryMainScreen given to the constructor, and it reads and
    /// writes that activity's fields and views directly.
    /// </summary>
    public class PlaybackUpdateReceiver : BroadcastReceiver
    {
        private readonly StoryMainScreen _activity;

        public PlaybackUpdateReceiver(StoryMainScreen activity)
        {
            _activity = activity;
        }
        private static readonly string LogTag = typeof(PlaybackUpdateReceiver).Name;

        /// <summary>
        /// As an async void override, this returns to the broadcast system at the first incomplete
        /// await and the rest runs later. The outer catch is the only place its exceptions end up,
        /// and it reports them through EmailException.
        /// </summary>
        public override async void OnReceive(Context context, Intent intent)
        {
            try
            {
                // The message stays empty unless the broadcast carries ExtraMessage, so the
                // completion checks below match only when the service sent that extra.
                var message = string.Empty;
                var currentAction = intent.GetStringExtra(PlaybackService.ExtraCurrentAction);
                // A network pause clears the player and resets IsPrepared, IsPlaying and
                // PlayClick. With PlayClick at 0, the pending-click handling further down does not
                // act on a click made before the pause.
                if (currentAction == "NetworkPause")
                {
                    message = _activity.GetString(Resource.String.audio_paused_network);
                    _activity.ClearPlayer();
                    Toast.MakeText(_activity, message, ToastLength.Long).Show();
                    _activity.IsPrepared = false;
                    _activity.IsPlaying = false;
                    _activity.PlayClick = 0;

                    // The icon, spinner, button and loading overlay are changed together in one
                    // UI-thread callback, so the play button comes back as the spinner goes away.
                    _activity.RunOnUiThread(() =>
                    {
                        _activity.PlayingIcon = Resource.Drawable.btn_play;
                        _activity.BtnPlayPause.SetImageResource(Resource.Drawable.btn_play);
                        _activity.PrgPlayPause.Visibility = ViewStates.Gone;
                        _activity.BtnPlayPause.Visibility = ViewStates.Visible;

                        _activity.Loading.Hide();
                        _activity.LoadingShowing = false;
                    });
                    return;
                }

                // Only the icon and a toast change here. IsPlaying and IsPrepared are left for the
                // next regular status broadcast to set.
                if (currentAction == "NetworkPlay")
                {
                    _activity.RunOnUiThread(() =>
                    {
                        _activity.BtnPlayPause.SetImageResource(Resource.Drawable.btn_pause);
                        Toast.MakeText(_activity, "Network connected, playback resumed.", ToastLength.Long).Show();
                    });
                    return;
                }

                // A missing duration extra gives 1. Unless a completion message is present, a
                // value of 1 sends this broadcast to the story refresh branch instead of the UI
                // update.
                _activity.Duration = intent.GetIntExtra(PlaybackService.ExtraDuration, 1);
                _activity.DoToast();

                if (intent.HasExtra(PlaybackService.ExtraMessage))
                {
                    message = intent.GetStringExtra(PlaybackService.ExtraMessage);
                }

                // Poll for next Episode if current Episode/Story complete
                if (!string.IsNullOrEmpty(message) && message.Equals(PlaybackService.MessageComplete))
                {
                    // Usage is reported only when a start time exists. That time is set at the end
                    // of this method the first time a broadcast shows playback running.
                    if (_activity.App.StartedPlaying.HasValue)
                    {
                        var startedPlaying = _activity.App.StartedPlaying;
                        var episodeId = _activity.Story.Episode;
                        var lastEpisode = false;

                        // A single-episode story cannot have index 1, so Segment is put back to 0
                        // before Episodes[Segment] is read. For example, Count 1 and Segment 1
                        // would otherwise index past the end.
                        if (_activity.Story.Episodes.Count == 1 && _activity.Segment == 1)
                        {
                            _activity.Segment = 0;
                        }

                        // episodeId starts as Story.Episode and is replaced by the current
                        // segment's episode id. For example, with 3 episodes and Segment 2, the id
                        // comes from Episodes[2] and lastEpisode is true. An empty list counts as
                        // the last episode.
                        if (_activity.Story.Episodes.Count > 0)
                        {
                            episodeId = _activity.Story.Episodes[_activity.Segment].Id;

                            if (_activity.Segment == _activity.Story.Episodes.Count - 1)
                            {
                                lastEpisode = true;
                            }
                        }
                        else
                        {
                            lastEpisode = true;
                        }

                        // After the final segment, the screen returns to segment 0 with the play
                        // icon. When episodes exist, PlaybackService is started with
                        // RestartPrepare at segment 0 and offset 0. With 3 episodes the label then
                        // reads SEGMENT 1/3, Previous is invisible and Next is visible.
                        if (lastEpisode)
                        {
                            _activity.Segment = 0;
                            _activity.PlayingIcon = Resource.Drawable.btn_play;
                            _activity.BtnPlayPause.SetImageResource(Resource.Drawable.btn_play);
                            if (_activity.Story.Episodes.Count > 0)
                            {
                                var restartIntent = new Intent(_activity, typeof (PlaybackService));
                                restartIntent.SetAction(PlaybackService.RestartPrepare);
                                restartIntent.PutExtra(DAL.Story.StoryType, StoryConverter.ConvertToStory(_activity.Story));
                                restartIntent.PutExtra(PlaybackService.ExtraSegment, 0);
                                restartIntent.PutExtra(PlaybackService.ExtraSeekTo, 0);
                                _activity.StartService(restartIntent);

                                _activity.ClearBookmarks();
                                _activity.TxtSegments.Text = string.Format("SEGMENT {0}/{1}", _activity.Segment + 1,
                                    _activity.Story.Episodes.Count);
                                _activity.PreviousSegment.Visibility = _activity.Segment > 0
                                    ? ViewStates.Visible
                                    : ViewStates.Invisible;
                                _activity.NextSegment.Visibility = _activity.Segment + 1 < _activity.Story.Episodes.Count
                                    ? ViewStates.Visible
                                    : ViewStates.Invisible;
                            }
                        }

                        // Usage reporting has its own try, so a failure only sends an email and
                        // still lets the loading overlay show and StartedPlaying clear afterwards.
                        try
                        {
                            string studentId = null;
                            if (_activity.App.StudentId > 0)
                            {
                                studentId = _activity.App.StudentId.ToString();
                            }

                            // Only a positive getOffset result is queued. TotalListeningTime is
                            // the whole seconds between StartedPlaying and local now; a start 90.7
                            // s ago gives 90. Created uses UTC time.
                            var usageOffset = _activity.getOffset();
                            if (usageOffset > 0)
                            {
                                await _activity.App.AsyncActions.AddAction(new AsyncAction()
                                {
                                    Created = DateTime.UtcNow,
                                    Type = "PostUsage",
                                    UserId = _activity.App.User.Id,
                                    StoryId = _activity.Story.Id,
                                    EpisodeId = episodeId,
                                    Offset = usageOffset,
                                    TotalListeningTime = (int) DateTime.Now.Subtract(startedPlaying.Value).TotalSeconds,
                                    StudentId = studentId
                                });
                            }
                        }
                        catch (Exception e)
                        {
                            // ReferenceLoopHandling.Ignore makes Json.NET skip self references in
                            // the exception graph instead of throwing while building the report.
                            var msg = string.Format(
                                "Post Usage error.\n{0}\n\nException: {1}",
                                startedPlaying.Value,
                                JsonConvert.SerializeObject(e, Formatting.Indented,
                                    new JsonSerializerSettings {ReferenceLoopHandling = ReferenceLoopHandling.Ignore}
                                    ));
                            _activity.App.EmailException(msg);
                        }
                    }

                    // This runs for every completion message, even without a start time. Clearing
                    // StartedPlaying lets the next broadcast that shows playback running record a
                    // fresh start. The method then goes on to the UI update below.
                    _activity.Loading.Show();
                    _activity.LoadingShowing = true;
                    _activity.App.StartedPlaying = null;
                }
                // Poll if current Episode/Story timed out
                else if (_activity.Duration == 1)
                {
                    // The story is fetched again only when connected and both User and Story are
                    // set. A null result keeps the old story, errors are ignored, and the return
                    // skips every UI update.
                    try
                    {
                        if (_activity.App.IsConnected)
                        {
                            if (_activity.App.User != null && _activity.Story != null)
                            {
                                var result =
                                    await _activity.App.Services.GetStory(_activity.App.User.Id, _activity.Story.Id,
                                        _activity.Story.Episode, null);
                                if (result != null)
                                {
                                    _activity.Story = result;
                                }
                            }
                        }
                    }
                    catch (Exception)
                    {
                    }

                    return;
                }

                // Missing extras default to position 0, not playing and not prepared.
                _activity.CurrentPosition = intent.GetIntExtra(PlaybackService.ExtraPosition, 0);
                _activity.IsPlaying = intent.GetBooleanExtra(PlaybackService.ExtraIsPlaying, false);
                _activity.IsPrepared = intent.GetBooleanExtra(PlaybackService.ExtraIsPrepared, false);
                // Without ExtraCurrentSegment the service's segment counts as 0, which replaces
                // Segment below once playback is prepared.
                var intentSegment = 0;

                if (intent.HasExtra(PlaybackService.ExtraCurrentSegment))
                {
                    intentSegment = intent.GetIntExtra(PlaybackService.ExtraCurrentSegment, 0);
                }

                // Set Elapsed & Remaining
                var played = "00:00:00";
                // These placeholder timers are shown unless playback is prepared with a positive
                // duration.
                var remaining = "-00:00:00";
                var isVisibleControls = false;
                var hasSegments = _activity.Story.Episodes.Count > 1;
                var updateBookmark = false;
                var hasBookmark = false;
                var offset = 0;

                // Once prepared, the activity follows the service's segment and shows segment
                // controls. A negative position is clamped to 0. For example, duration 300000 and
                // position 120000 give MilliSecondsToTimer(120000) as elapsed, and a minus sign
                // before MilliSecondsToTimer(180000) as remaining.
                if (_activity.Duration > 0 && _activity.IsPrepared)
                {
                    if (_activity.Segment != intentSegment)
                    {
                        _activity.Segment = intentSegment;
                    }

                    isVisibleControls = true;

                    try
                    {
                        var position = _activity.CurrentPosition > 0 ? _activity.CurrentPosition : 0;
                        played = _activity.MilliSecondsToTimer(position);
                        remaining = string.Format("-{0}", _activity.MilliSecondsToTimer(_activity.Duration - position));
                    }
                    catch (Exception)
                    {
                        played = "00:00:00";
                        remaining = "-00:00:00";
                    }
                }
                else
                {
                    played = "00:00:00";
                    remaining = "-00:00:00";
                }

                // When controls are already visible on a single-episode story, isVisibleControls
                // is forced true so that the branch further down hides them.
                if (_activity.SegmentControls.Visibility == ViewStates.Visible && !hasSegments)
                {
                    isVisibleControls = true;
                }

                // Bookmarks
                if (_activity.App.Bookmarks == null)
                {
                    // Bookmarks are loaded on demand and awaited, so the checks below read the
                    // reloaded list.
                    await _activity.App.ReloadBookmarks(_activity);
                }

                if (_activity.Story != null && _activity.App.Bookmarks != null &&
                    _activity.App.Bookmarks.Stories != null && _activity.App.Bookmarks.Stories.Count > 0 &&
                    _activity.App.Bookmarks.Stories.Any(s => s.Id == _activity.Story.Id))
                {
                    // First returns the earliest entry with this story id. Stories with several
                    // segments narrow that choice further below.
                    var storyBookmark = _activity.App.Bookmarks.Stories.First(s => s.Id == _activity.Story.Id);
                    // In a story with several segments, only a bookmark on the current segment's
                    // episode counts. Without one, storyBookmark becomes null.
                    if (_activity.Story.Episodes.Count > 1)
                    {
                        if (_activity.App.Bookmarks.Stories.Any(
                            s => s.Id == _activity.Story.Id && s.Episode == _activity.Story.Episodes[_activity.Segment].Id))
                        {
                            storyBookmark = _activity.App.Bookmarks.Stories.First(s => s.Id == _activity.Story.Id && s.Episode == _activity.Story.Episodes[_activity.Segment].Id);
                        }
                        else
                        {
                            storyBookmark = null;
                        }
                    }

                    // A story with one episode or none uses its bookmark offset whatever episode
                    // the bookmark names. storyBookmark is not nulled on this path.
                    if (_activity.Story != null && _activity.Story.Episodes.Count <= 1)
                    {
                        offset = storyBookmark.Offset;
                        updateBookmark = true;
                        hasBookmark = true;
                    }
                    else if (storyBookmark != null && _activity.Story.Episodes[_activity.Segment].Id == storyBookmark.Episode)
                    {
                        offset = storyBookmark.Offset;
                        updateBookmark = true;
                        hasBookmark = true;
                    }

                    // When there is no bookmark for this segment but a marker is still drawn,
                    // updateBookmark with hasBookmark false makes the code below clear it.
                    if (!hasBookmark && _activity.Bookmark1.Visibility == ViewStates.Visible)
                    {
                        updateBookmark = true;
                        hasBookmark = false;
                    }
                }
                else if (_activity.Bookmark1.Visibility == ViewStates.Visible)
                {
                    updateBookmark = true;
                    hasBookmark = false;
                }

                //Set Active Story - when returning to Story Main Screen after navigating away
                if (_activity.Story.Episodes.Count > 1)
                {
                    // Segment was updated from the service above when prepared, so this id follows
                    // the segment the service reports.
                    _activity.App.PlayingEpisodeId = _activity.Story.Episodes[_activity.Segment].Id;
                }


                // Check state in case of killed app while playing
                if (_activity.IsPlaying && !_activity.App.IsPlaying)
                {
                    // App.IsPlaying is only raised here and only lowered by a completion message.
                    // A broadcast with IsPlaying false and no completion leaves it unchanged.
                    _activity.App.IsPlaying = _activity.IsPlaying;
                }
                else if (!string.IsNullOrEmpty(message) && message.Equals(PlaybackService.MessageComplete))
                {
                    _activity.App.IsPlaying = false;
                }

                // Update UI
                if (_activity.Duration > 0 && _activity.SeekBar.Max != _activity.Duration)
                {
                    _activity.SeekBar.Max = _activity.Duration;
                }

                // Progress is not pushed while ChangingProgress is set, so it does not overwrite a
                // value being changed on the activity.
                if (!_activity.ChangingProgress)
                {
                    _activity.RunOnUiThread(() => _activity.SeekBar.Progress = _activity.CurrentPosition);
                }

                // Both timer labels are written only when the elapsed text changes. Remaining is
                // updated in the same callback.
                if (_activity.TxtElapsed.Text != played)
                {
                    _activity.RunOnUiThread(() =>
                    {
                        _activity.TxtElapsed.Text = played;
                        _activity.TxtRemaining.Text = remaining;
                    });
                }

                // With 3 episodes and Segment 0, the label reads SEGMENT 1/3, Previous is
                // invisible and Next is visible. At Segment 2, Next becomes invisible.
                if (isVisibleControls && hasSegments)
                {
                    _activity.TxtSegments.Visibility = ViewStates.Visible;
                    _activity.SegmentControls.Visibility = ViewStates.Visible;
                    _activity.TxtSegments.Text = string.Format("SEGMENT {0}/{1}", _activity.Segment + 1,
                        _activity.Story.Episodes.Count);
                    _activity.PreviousSegment.Visibility = _activity.Segment > 0
                        ? ViewStates.Visible
                        : ViewStates.Invisible;
                    _activity.NextSegment.Visibility = _activity.Segment + 1 < _activity.Story.Episodes.Count
                        ? ViewStates.Visible
                        : ViewStates.Invisible;
                }
                else if (isVisibleControls)
                {
                    _activity.TxtSegments.Visibility = ViewStates.Invisible;
                    _activity.SegmentControls.Visibility = ViewStates.Gone;
                }

                if (updateBookmark)
                {
                    // The marker position is the offset as a fraction of the seek bar's Max. For
                    // example, offset 60000 with Max 240000 gives 0.25.
                    if (hasBookmark)
                    {
                        _activity.ShowBookmark(((float) offset)/((float) _activity.SeekBar.Max));
                    }
                    else
                    {
                        _activity.ClearBookmarks();
                    }
                }

                // PlayClick moves from 1 to 2 on one broadcast. On the next one, at 2, the icon is
                // set from IsPlaying, the button replaces the spinner, and PlayClick goes back to
                // 0. Outside that sequence the icon is corrected only when PlayingIcon differs.
                if (_activity.PlayClick == 1)
                {
                    _activity.PlayClick = 2;
                }
                else if (_activity.PlayClick == 2)
                {
                    if (_activity.IsPlaying)
                    {
                        _activity.PlayClick = 0;
                        _activity.BtnPlayPause.SetImageResource(Resource.Drawable.btn_pause);
                        _activity.BtnPlayPause.Visibility = ViewStates.Visible;
                        _activity.PrgPlayPause.Visibility = ViewStates.Gone;
                    }
                    else if (!_activity.IsPlaying)
                    {
                        _activity.PlayClick = 0;
                        _activity.BtnPlayPause.SetImageResource(Resource.Drawable.btn_play);
                        _activity.BtnPlayPause.Visibility = ViewStates.Visible;
                        _activity.PrgPlayPause.Visibility = ViewStates.Gone;
                    }
                }
                else if (_activity.IsPlaying && _activity.PlayingIcon != Resource.Drawable.btn_pause)
                {
                    _activity.BtnPlayPause.SetImageResource(Resource.Drawable.btn_pause);
                }
                else if (!_activity.IsPlaying && _activity.PlayingIcon != Resource.Drawable.btn_play)
                {
                    _activity.BtnPlayPause.SetImageResource(Resource.Drawable.btn_play);
                }

                // The loading overlay is hidden once playback is prepared, except for next,
                // previous and seek-drag actions, where a later broadcast hides it.
                if (!currentAction.Equals(ServicePlayNext) && !currentAction.Equals(ServicePlayPrevious) &&
                    !currentAction.Equals(ServiceSeekToDrag) && _activity.IsPrepared)
                {
                    if (_activity.LoadingShowing)
                    {
                        _activity.RunOnUiThread(() =>
                        {
                            _activity.Loading.Hide();
                            _activity.LoadingShowing = false;
                        });
                    }
                }

                // The first broadcast showing playback running after StartedPlaying was cleared
                // records the start time and may queue a usage record. Because the time was just
                // set, its TotalListeningTime is 0 or close to it.
                if (_activity.IsPlaying && _activity.Story != null)
                {
                    if (!_activity.App.StartedPlaying.HasValue)
                    {
                        _activity.App.StartedPlaying = DateTime.Now;
                        int episodeId = _activity.Story.Episode;
                        if (_activity.Story.Episodes.Count > 0)
                        {
                            episodeId = _activity.Story.Episodes[_activity.Segment].Id;
                        }

                        try
                        {
                            string studentId = null;
                            if (_activity.App.StudentId > 0)
                            {
                                studentId = _activity.App.StudentId.ToString();
                            }

                            var usageOffset = _activity.getOffset();
                            if (usageOffset > 0)
                            {
                                await _activity.App.AsyncActions.AddAction(new AsyncAction()
                                {
                                    Created = DateTime.UtcNow,
                                    Type = "PostUsage",
                                    UserId = _activity.App.User.Id,
                                    StoryId = _activity.Story.Id,
                                    EpisodeId = episodeId,
                                    Offset = usageOffset,
                                    TotalListeningTime =
                                        (int) DateTime.Now.Subtract(_activity.App.StartedPlaying.Value).TotalSeconds,
                                    StudentId = studentId
                                });
                            }
                        }
                        catch (Exception exc)
                        {
                            var msg = string.Format(
                                "General Error Handler\n\nException: {0}\n{1}",
                                exc.Message, exc.StackTrace);
                            _activity.App.EmailException(msg);
                        }
                    }
                }
            }
            catch (Exception exc)
            {
                var msg = string.Format(
                    "General Error Handler\n\nException: {0}\n{1}",
                    exc.Message, exc.StackTrace);
                _activity.App.EmailException(msg);
            }

            // The intent is disposed in its own try, and any failure there is swallowed, so
            // disposal cannot raise out of OnReceive.
            try
            {
                intent.Dispose();
            }
            catch { }
        }
    }
}
