/*
 * Runs story audio playback as an Android started service around one MediaPlayer, streaming from a
 * URL, a proxy-encoded URL or a cached file. OnStartCommand posts each intent to a handler on a
 * worker HandlerThread, and OnHandleIntent dispatches it by its action string. Each command sets
 * the shared _currentStory, _segment, _seekToPosition and _currentAction, then calls Prepare or
 * PrepareThenPlay, which reset the player and start async preparation. OnPrepared reads that state
 * to seek, start or only stay prepared, and OnSeekComplete starts playback after a pending seek. A
 * one-second timer, completion and error callbacks broadcast progress and errors and drive segment
 * advance and retries, with player access partly serialized by lock(this).
 */
using System;
using System.Linq;
using Android.App;
using Android.Content;
using Android.Media;
using Android.Net;
using Android.OS;
using Android.Telephony;
using Android.Util;
using System.Timers;
using SELRITRO.Droid.DAL;
using System.IO;
using SELRITRO.Droid.Utils;

namespace SELRITRO.Droid.Services
{
    /// <summary>
    /// The class implements every MediaPlayer listener interface itself, so OnCreate can register
    /// this one instance for all player callbacks.
    /// </summary>
    [Service]
    public class PlaybackService : Service, MediaPlayer.IOnPreparedListener, MediaPlayer.IOnSeekCompleteListener, 
        MediaPlayer.IOnBufferingUpdateListener, MediaPlayer.IOnCompletionListener, MediaPlayer.IOnErrorListener, 
        MediaPlayer.IOnInfoListener
    {
        /// <summary>
        /// Tag for the Log.Info calls in OnCompletion and OnInfo.
        /// </summary>
        private static readonly string LogTag = "SELRITRO.PlaybackService";
        #region Service Constants

        // prefixes
        private const string ServicePrefix = "com.cyritro.playback.";

        //set of encoded urls
        public static string ServiceCacheCleanup = ServicePrefix + "PROXY_CLEANUP";
        /// <summary>
        /// Handled before the normal commands, so it does not replace _currentAction.
        /// </summary>
        public static string ServiceProxyEnqueue = ServicePrefix + "PROXY_ENQUEUE";

        //async download of file/url
        public static string ServiceSegmentDownload = ServicePrefix + "SEGMENT_DOWNLOAD";

        //network available changed
        public static string ServiceNetConnected = ServicePrefix + "NET_CON";
        /// <summary>
        /// NetConnected and NetDisconnected set IsConnected from the action, and only NetConnected
        /// can resume playback paused by a network loss.
        /// </summary>
        public static string ServiceNetDisconnected = ServicePrefix + "NET_DIS";
        /// <summary>
        /// Marks the service and proxy as connected without trying to resume playback.
        /// </summary>
        public static string ServiceNotifyNetConnected = ServicePrefix + "NET_NOT_CONN";

        // Broadcasts and Intents
        public static string ServiceChangeName = ServicePrefix + "CHANGE";
        /// <summary>
        /// The close broadcast is sent from OnDestroy with the last action in ExtraCurrentAction.
        /// </summary>
        public static string ServiceCloseName = ServicePrefix + "CLOSE";
        /// <summary>
        /// Update broadcasts come from UpdateProgress every timer tick, from OnCompletion, and with
        /// "NetworkPlay" or "NetworkPause" as the current action when the network state changes
        /// playback.
        /// </summary>
        public static string ServiceUpdateName = ServicePrefix + "UPDATE";
        /// <summary>
        /// Error broadcasts carry a PlaybackServiceError as an int in ExtraError and the error
        /// count in ExtraErrorCount.
        /// </summary>
        public static string ServiceErrorName = ServicePrefix + "ERROR";

        // Incoming Commands
        // single story, no playlist
        public static string ServicePlaySingle = ServicePrefix + "PLAY_SINGLE";

        //right click -> play story or play single episode
        public static string ServicePlayEntry = ServicePrefix + "PLAY_ENTRY";
        /// <summary>
        /// Pauses when IsPlaying is true, otherwise resumes the current story or the one carried by
        /// the intent.
        /// </summary>
        public static string ServiceTogglePlay = ServicePrefix + "TOGGLE_PLAY";
        /// <summary>
        /// Carries a Story parcel plus optional ExtraSegment and ExtraSeekTo. The seek defaults to
        /// the story's Offset.
        /// </summary>
        public static string ServicePlayBookmark = ServicePrefix + "SERVICE_PLAY_BOOKMARK";
        /// <summary>
        /// Calls ResumePlaying, which does nothing when there is no current story.
        /// </summary>
        public static string ServiceResumePlaying = ServicePrefix + "RESUME_PLAYING";

        // pause
        public static string ServicePause = ServicePrefix + "PAUSE";

        // back 30 seconds
        public static string ServiceBack30 = ServicePrefix + "BACK_30";

        // forward 30 seconds
        public static string ServiceForward30 = ServicePrefix + "FORWARD_30";

        // to drag the bar
        public static string ServiceSeekToDrag = ServicePrefix + "SEEK_TO_DRAG";

        // seek to
        public static string ServiceSeekTo = ServicePrefix + "SEEK_TO";

        // go to next part/album
        public static string ServicePlayNext = ServicePrefix + "PLAYNEXT";

        // go to previous part/album
        public static string ServicePlayPrevious = ServicePrefix + "PLAYPREVIOUS";

        // stop
        public static string ServiceStopPlayback = ServicePrefix + "STOP_PLAYBACK";

        // Status request, files number/total files, etc.
        public static string ServiceStatus = ServicePrefix + "STATUS";

        // Clear player
        public static string ServiceClearPlayer = ServicePrefix + "CLEAR_PLAYER";

        // Saved
        public static string SavedPrepare = ServicePrefix + "SAVED_PREPARE";

        // Set the current set of albums
        public static string ServicePrepare = ServicePrefix + "PREPARE";

        // Set the current set of albums
        public static string RestartPrepare = ServicePrefix + "RESTART_PREPARE";

        // Set the current set of albums
        public static string ServiceStopPlaybackPrepare = ServicePrefix + "STOP_PLAYBACK_PREPARE";
        #endregion

        #region Service Extras
        // Extra's used by the service
        public static string ExtraCurrentAction = ServicePrefix + "CURRENT_ACTION";
        /// <summary>
        /// Holds the current story's Id, or -1 when there is no story.
        /// </summary>
        public static string ExtraId = ServicePrefix + "ID";
        /// <summary>
        /// Holds the last percentage reported to OnBufferingUpdate.
        /// </summary>
        public static string ExtraDownloaded = ServicePrefix + "DOWNLOADED";
        /// <summary>
        /// Duration and position extras are MediaPlayer values in milliseconds.
        /// </summary>
        public static string ExtraDuration = ServicePrefix + "DURATION";
        public static string ExtraPosition = ServicePrefix + "POSITION";
        /// <summary>
        /// Read as an int in milliseconds by the play, bookmark, saved-prepare and seek commands,
        /// with 0 meaning no seek.
        /// </summary>
        public static string ExtraSeekTo = ServicePrefix + "SEEK_TO";
        /// <summary>
        /// Written in every update, and read by SavedPrepare to choose between auto-start and
        /// prepare-only.
        /// </summary>
        public static string ExtraIsPlaying = ServicePrefix + "IS_PLAYING";
        public static string ExtraIsPrepared = ServicePrefix + "IS_PREPARED";
        /// <summary>
        /// Outgoing updates use this key for the segment index. Incoming commands read ExtraSegment
        /// instead.
        /// </summary>
        public static string ExtraCurrentSegment = ServicePrefix + "SEGMENT";
        public static string ExtraKeepAudioFocus = ServicePrefix + "KEEP_AUDIO_FOCUS";
        /// <summary>
        /// Set to MessageComplete in the first update after a segment completes.
        /// </summary>
        public static string ExtraMessage = ServicePrefix + "EXTRA_MESSAGE";
        public static string ExtraSegment = ServicePrefix + "EXTRA_SEGMENT";
        /// <summary>
        /// Plain value with no prefix, because it is the content of ExtraMessage and not a key.
        /// </summary>
        public static string MessageComplete = "COMPLETE";
        public static string ExtraError = ServicePrefix + "ERROR";
        /// <summary>
        /// In the disconnected case this is sent as 0. Otherwise it is the running _errorCount.
        /// </summary>
        public static string ExtraErrorCount = ServicePrefix + "ERROR_COUNT";
        #endregion

        #region private variables
        /// <summary>
        /// Set by GetCachedUrl when it pauses playback because no network or cached file is
        /// available. It is cleared on reconnect, or when a fresh connectivity check finds a
        /// network.
        /// </summary>
        private bool _networkPause = false;
        /// <summary>
        /// Created in OnCreate and recreated on demand by the Proxy getter.
        /// </summary>
        private DownloadProxy _proxy = null;
        #endregion

        #region Service Implementation

        /// <summary>
        /// These values are sent as plain ints in ExtraError, so renumbering them changes what
        /// receivers get.
        /// </summary>
        public enum PlaybackServiceError
        {
            Connection = 0,
            Playback = 1,
            InvalidPlayable = 2,
            IsDisconnected = 3
        }

        // our public members
        public int StartId;
        public bool IsPausedInCall;
        /// <summary>
        /// One player is used for the whole service life. Each new URL goes through Reset,
        /// SetDataSource and PrepareAsync, and OnDestroy sets the field to null.
        /// </summary>
        private MediaPlayer _mediaPlayer;
        /// <summary>
        /// True from OnPrepared until Stop, error, completion or a next, previous or stop command.
        /// GetPosition, IsPlaying and UpdateProgress check it before querying the player.
        /// </summary>
        private bool _isPrepared;
        /// <summary>
        /// Shared by the PlayCurrent retry loop and OnError, so a media error retry continues the
        /// same count.
        /// </summary>
        private int _errorCount;
        /// <summary>
        /// Wait in milliseconds between connection retries, multiplied by five per failure in
        /// HandleConnectionError.
        /// </summary>
        private int _connectionErrorWaitTime;
        private const int ErrorRetryCount = 3; // Media errors
        /// <summary>
        /// Also caps _connectionErrorWaitTime.
        /// </summary>
        private const int RetrySleepTime = 30000; // 30 seconds
        /// <summary>
        /// Pending seek in milliseconds. A value above 0 makes OnPrepared seek instead of starting,
        /// and then OnSeekComplete starts playback. UpdateProgress writes the current position into
        /// it on each prepared tick.
        /// </summary>
        private int _seekToPosition;
        /// <summary>
        /// Ticks every 1000 ms on a thread-pool thread and calls UpdateProgress. It is enabled in
        /// OnCreate, so ticks happen before any playback.
        /// </summary>
        private System.Timers.Timer _updateProgressTimer;
        private bool _mediaPlayerHasStarted; // must be released
        /// <summary>
        /// Set by OnCompletion and reset by the next UpdateProgress, which adds MessageComplete
        /// once.
        /// </summary>
        private bool _isComplete;
        /// <summary>
        /// Updated only while prepared, and reported as ExtraDownloaded.
        /// </summary>
        private int _lastBufferPercent;
        /// <summary>
        /// The command being served. OnPrepared, StartPlaying and the broadcasts read it, and
        /// RestartPrepare here suppresses auto-start.
        /// </summary>
        private string _currentAction;
        /// <summary>
        /// Unparcelled from the intent's Story.StoryType extra. When Episodes is non-empty, the
        /// episode at _segment is played. Otherwise AudioUrl is played.
        /// </summary>
        private Story _currentStory;

        // current segment
        private int _segment;
        /// <summary>
        /// Sticky change broadcast carrying the playing story. Play removes the old one before
        /// sending a new one, and OnDestroy removes it.
        /// </summary>
        private Intent _lastChangeBroadcast;
        /// <summary>
        /// Update intent built while the player is not prepared. While it is non-null, the
        /// unprepared branch of UpdateProgress sends nothing more.
        /// </summary>
        private Intent _lastUpdateBroadcast;
        /// <summary>
        /// Used only for call-state listening, started in OnCreate and stopped in OnDestroy.
        /// </summary>
        private TelephonyManager _telephonyManager;
        private PhoneStateListener _listener;
        /// <summary>
        /// Looper of the worker thread that runs queued commands. OnDestroy quits it.
        /// </summary>
        private Looper _serviceLooper;
        private ServiceHandler _serviceHandler;

        /// <summary>
        /// Plain accessor over _networkPause with no side effects.
        /// </summary>
        public bool NetworkPause
        {
            get
            {
                return _networkPause;
            }
            set
            {
                _networkPause = value;
            }
        }

        /// <summary>
        /// Starts false, so the first command on a new service always goes through the
        /// ConnectivityManager check in OnHandleIntent.
        /// </summary>
        public bool IsConnected { get; set; }

        /// <summary>
        /// The proxy is started first, because GetCachedUrl and the command branches rely on it.
        /// The player, call-state listener, worker thread and progress timer are then set up in
        /// that order.
        /// </summary>
        public override void OnCreate()
        {
            base.OnCreate();

            // create proxy
            _proxy = new DownloadProxy(this);
            _proxy.Start();

            // Releases any earlier player before a new one replaces it.
            if (null != _mediaPlayer)
            {
                _mediaPlayer.Release();
                _mediaPlayer.Dispose();
            }

            _mediaPlayer = new MediaPlayer();
            _mediaPlayer.SetOnBufferingUpdateListener(this);
            _mediaPlayer.SetOnCompletionListener(this);
            _mediaPlayer.SetOnErrorListener(this);
            _mediaPlayer.SetOnInfoListener(this);
            _mediaPlayer.SetOnPreparedListener(this);
            _mediaPlayer.SetOnSeekCompleteListener(this);
            // A partial wake lock keeps the CPU running while the player plays with the screen
            // off.
            _mediaPlayer.SetWakeMode(ApplicationContext, WakeLockFlags.Partial);
            // Puts the new player into the Idle state that SetDataSource requires.
            _mediaPlayer.Reset();

            _telephonyManager = (TelephonyManager)GetSystemService(TelephonyService);
            _listener = new SELRITROPhoneStateListener(this);
            // Call-state changes go to the listener, which gets this service instance.
            _telephonyManager.Listen(_listener, PhoneStateListenerFlags.CallState);

            // Commands run on this background thread, so OnStartCommand returns quickly on the
            // main thread and the blocking Thread.Sleep in retries does not stall the UI.
            HandlerThread thread = new HandlerThread("PlaybackService:WorkerThread");
            thread.Start();

            // Get the HandlerThread's Looper and use it for our Handler 
            _serviceLooper = thread.Looper;
            // The handler is given the worker looper, so its messages are processed on that thread
            // in the order they are sent.
            _serviceHandler = new ServiceHandler(this, _serviceLooper);

            _updateProgressTimer = new System.Timers.Timer(1000);
            _updateProgressTimer.Elapsed += UpdateProgressTimerOnElapsed;
            // The timer starts ticking at once, so status broadcasts begin before anything plays.
            _updateProgressTimer.Enabled = true;
        }

        /// <summary>
        /// Each start request becomes one message, so commands are handled one at a time in arrival
        /// order. A Sticky result lets the system restart the service after it is killed, and such
        /// a restart can deliver a null intent.
        /// </summary>
        public override StartCommandResult OnStartCommand(Android.Content.Intent intent, Android.App.StartCommandFlags flags, int startId)
        {
            // For each start request, send a message to start a job and deliver the 
            // start ID so we know which request we're stopping when we finish the job 
            Message msg = _serviceHandler.ObtainMessage();
            // The start id travels in Arg1 and the intent travels in Obj.
            msg.Arg1 = startId;
            msg.Obj = intent;
            _serviceHandler.SendMessage(msg);

            // If we get killed, after returning from here, restart 
            return StartCommandResult.Sticky;
        }

        // Handle actions from remote requests
        public void OnHandleIntent(Intent intent)
        {
            // Covers the null intent of a sticky restart and the empty-action intent that
            // ServiceTogglePlay sends to itself.
            if (null == intent || string.IsNullOrEmpty(intent.Action))
                return;

            // When the service thinks it is offline, it asks the system again. ActiveNetworkInfo
            // is null with no network, and then the member access throws, the empty catch swallows
            // it, and the flags stay as they were.
            if (_networkPause || !IsConnected)
            {
                try
                {
                    using (var networkInfo = ((ConnectivityManager)Application.Context.GetSystemService(Context.ConnectivityService)).ActiveNetworkInfo)
                    {
                        if (networkInfo.IsConnected)
                        {
                            _networkPause = false;
                            IsConnected = true;
                            Proxy.IsConnected = true;
                        }
                    }
                }
                catch
                {
                }
            }
            // Determine the action, IE, can you perform it
            var action = intent.Action;

            // Only updates the flags. Unlike ServiceNetConnected, it never calls Play.
            if (action.Equals(ServiceNotifyNetConnected))
            {
                // set status
                _networkPause = false;
                IsConnected = true;
                Proxy.IsConnected = true;
            }

            else if (action.Equals(ServiceNetConnected) || action.Equals(ServiceNetDisconnected))
            {
                // Connected sets true and Disconnected sets false, and the proxy gets the same
                // value.
                IsConnected = action.Equals(ServiceNetConnected);
                Proxy.IsConnected = IsConnected;

                // if just reconnected, check and resume playback, if required
                if (_networkPause && IsConnected)
                {
                    // Playback that stopped because of a network pause restarts here only on
                    // ServiceNetConnected. The flag is cleared after Play.
                    Play();
                    _networkPause = false;

                    // broadcast that we resumed play
                    Intent broadcastIntent = new Intent(ServiceUpdateName);
                    // Receivers can tell this resume apart from user commands by the "NetworkPlay"
                    // action.
                    broadcastIntent.PutExtra(ExtraCurrentAction, "NetworkPlay");
                    ApplicationContext.SendBroadcast(broadcastIntent);
                }

            }

            // check cleanup
            else if (action.Equals(ServiceCacheCleanup))
            {
                // The listed URLs are handed to the proxy's cleanup.
                Proxy.CleanUp(intent.GetStringArrayExtra("urls").ToList());
            }

            // enqueue
            else if (action.Equals(ServiceProxyEnqueue))
            {
                // The listed URLs are added to the proxy's download queue.
                Proxy.AddDownloadToQueue(intent.GetStringArrayExtra("urls").ToList());
            }

            // normal commands
            else 
            {
                // Any other action string is recorded as the current action, including unknown
                // ones. The branches below may overwrite it.
                _currentAction = action;

                // Clearing _isPrepared first stops position and status queries on the old item
                // while the next or previous entry is loaded.
                if (action.Equals(ServicePlayNext) || action.Equals(ServicePlayPrevious))
                {
                    _isPrepared = false;
                    if (_mediaPlayer != null && _mediaPlayer.IsPlaying)
                        _mediaPlayer.Stop();
                }

                // Single stories need to be played from their stories object, not the cached list
                if (action.Equals(ServicePlaySingle) || action.Equals(ServicePlayEntry))
                {
                    // PlayCurrent starts the retry loop with no errors and a 1 ms base wait.
                    // _segment is not reset here, so a story with episodes starts at whatever
                    // segment the last command left.
                    _currentAction = action;

                    _currentStory = intent.GetParcelableExtra(Story.StoryType) as Story;
                    _seekToPosition = intent.GetIntExtra(ExtraSeekTo, 0);
                    
                    PlayCurrent(0, 1);
                }
                else if (action.Equals(ServicePlayBookmark))
                {
                    // The intent will also have the specific position it can pass to the player
                    _currentStory = intent.GetParcelableExtra(Story.StoryType) as Story;

                    // Rewritten to ServicePlayEntry so that OnPrepared starts playback instead of
                    // treating the bookmark as a prepare.
                    _currentAction = ServicePlayEntry;

                    _segment = intent.GetIntExtra(ExtraSegment, 0);
                    // A bookmark with no ExtraSeekTo resumes at the story's saved Offset, and a
                    // positive value is applied in OnPrepared.
                    _seekToPosition = intent.GetIntExtra(ExtraSeekTo, _currentStory.Offset);

                    if (null != _mediaPlayer && _mediaPlayer.IsPlaying)
                        _mediaPlayer.Stop();

                    // Stories with no episodes play their own AudioUrl. Otherwise the episode at
                    // the given segment plays.
                    PrepareThenPlay(_currentStory.Episodes.Count == 0 ? _currentStory.AudioUrl : _currentStory.Episodes[_segment].AudioUrl);
                }

                else if (action.Equals(SavedPrepare))
                {
                    _currentAction = action;

                    _segment = intent.GetIntExtra(ExtraSegment, 0);
                    _seekToPosition = intent.GetIntExtra(ExtraSeekTo, 0);
                    _currentStory = intent.GetParcelableExtra(Story.StoryType) as Story;
                    // With no ExtraIsPlaying in the intent, the player's current state is used as
                    // the default.
                    var isPlaying = intent.GetBooleanExtra(ExtraIsPlaying, _mediaPlayer != null && _mediaPlayer.IsPlaying);

                    // RestartPrepare makes OnPrepared prepare without auto-starting when no seek
                    // is pending. It is chosen when the saved state says the story was paused.
                    if (!isPlaying)
                        _currentAction = RestartPrepare;
                     
                    // Episodes take precedence. If there are none and AudioUrl is empty, nothing
                    // is prepared and the player keeps its previous source.
                    if (_currentStory.Episodes.Count > 0)
                        Prepare(_currentStory.Episodes[_segment].AudioUrl);
                    else if (!string.IsNullOrEmpty(_currentStory.AudioUrl))
                        Prepare(_currentStory.AudioUrl);
                }

                // story prepare
                else if (action.Equals(ServicePrepare) || action.Equals(RestartPrepare))
                {
                    // ServicePrepare auto-starts in OnPrepared because the seek is 0, while
                    // RestartPrepare only prepares.
                    _currentAction = action;

                    // Any prepare starts the story from its first segment at position 0.
                    _segment = 0;
                    _seekToPosition = 0;

                    _currentStory = intent.GetParcelableExtra(Story.StoryType) as Story;

                    if (_currentStory.Episodes.Count > 0)
                        Prepare(_currentStory.Episodes[_segment].AudioUrl);
                    else if (!string.IsNullOrEmpty(_currentStory.AudioUrl))
                        Prepare(_currentStory.AudioUrl);
                }
                else if (action.Equals(ServiceTogglePlay))
                {
                    // Pause if playing, play if paused
                    if (IsPlaying())
                    {
                        // The IsPlaying check above requires a prepared player, so this branch
                        // only pauses real playback.
                        Pause();
                        // StopForeground(true) also removes the foreground notification.
                        StopForeground(true); // Return from notification, if paused
                        Intent restartIntent = new Intent(intent);
                        restartIntent.SetAction(string.Empty);
                        // A copy of the intent is sent back with an empty action. OnHandleIntent
                        // ignores it, so the only effect is another start request for this
                        // service.
                        StartService(restartIntent);
                    }
                    else
                    {
                        // If we were never passed a story, this must be a notification-instigated play
                        // Use the current story and resume playback
                        if (null == _currentStory)
                        {
                            _currentAction = action;
                            // The story comes from the intent only when none is current, so an
                            // already loaded story is never replaced by a toggle.
                            _currentStory = intent.GetParcelableExtra(Story.StoryType) as Story;
                        }

                        // The first branch has just set _currentStory if it was null, so the else
                        // below is reached only when the intent carried no Story either. In that
                        // case PlayFirstSegment finds no story and plays nothing.
                        if (null != _currentStory)
                            ResumePlaying();
                        else
                        {
                            // Recorded as ServicePlayEntry so that a later OnPrepared starts
                            // playback.
                            _currentAction = ServicePlayEntry;
                            if (_isPrepared)
                                Play();
                            else
                                // Resume from current segment
                                PlayFirstSegment();
                        }
                    }
                }
                // No stories, so just resume playing the current story
                else if (action.Equals(ServiceResumePlaying))
                {
                    // Plays the loaded story, and Play prepares the current segment first when the
                    // player is not prepared.
                    ResumePlaying();
                }

                else if (action.Equals(ServicePause))
                {
                    // A pause while not playing does nothing.
                    if (IsPlaying())
                        Pause();
                }

                // back 30 seconds
                else if (action.Equals(ServiceBack30))
                    SeekRelative(-30000);

                // forward 30 seconds
                else if (action.Equals(ServiceForward30))
                    SeekRelative(30000);

                // seek to a time
                else if (action.Equals(ServiceSeekTo) || action.Equals(ServiceSeekToDrag))
                {
                    // Missing extras seek to 0. A 0 target does not restart playback in
                    // OnSeekComplete.
                    SeekTo(intent.GetIntExtra(ExtraSeekTo, 0));
                }
                else if (action.Equals(ServicePlayNext))
                {
                    // The player is stopped even when not playing.
                    _seekToPosition = 0;
                    _isPrepared = false;
                    if (null != _mediaPlayer)
                        _mediaPlayer.Stop();

                    _seekToPosition = 0;
                    _currentAction = ServicePlayNext;

                    // At the last segment PlayNextEntry plays nothing, and the player stays
                    // stopped.
                    PlayNextEntry();
                }

                else if (action.Equals(ServicePlayPrevious))
                {
                    _seekToPosition = 0;
                    _isPrepared = false;
                    if (null != _mediaPlayer)
                        _mediaPlayer.Stop();

                    _seekToPosition = 0;
                    // Recorded as ServicePlayNext, which OnPrepared handles the same way as
                    // ServicePlayPrevious.
                    _currentAction = ServicePlayNext;

                    PlayPreviousEntry();
                }

                // Stop playback
                else if (action.Equals(ServiceStopPlayback))
                {
                    try
                    {
                        // Only stops the player. The story, segment and notification are left as
                        // they are.
                        _isPrepared = false;
                        if (null != _mediaPlayer)
                            _mediaPlayer.Stop();
                    }
                    catch (Exception ex)
                    {
                    }
                }

                else if (action.Equals(ServiceStopPlaybackPrepare))
                {
                    try
                    {
                        if (null != _mediaPlayer)
                            _mediaPlayer.Stop();

                        // The action is forced to ServicePrepare, so OnPrepared starts the newly
                        // loaded story at once. An exception, such as a missing Story extra, is
                        // swallowed and leaves the player stopped.
                        _currentAction = ServicePrepare;
                        _segment = 0;
                        _seekToPosition = 0;

                        _currentStory = intent.GetParcelableExtra(Story.StoryType) as Story;

                        if (_currentStory.Episodes.Count > 0)
                            Prepare(_currentStory.Episodes[_segment].AudioUrl);
                        else if (!string.IsNullOrEmpty(_currentStory.AudioUrl))
                            Prepare(_currentStory.AudioUrl);
                    }
                    catch (Exception ex)
                    {
                    }
                }

                // broadcast an update
                else if (action.Equals(ServiceStatus))
                {
                    // Sends an update at once instead of waiting for the next timer tick.
                    UpdateProgress();
                }

                // clear
                else if (action.Equals(ServiceClearPlayer))
                {
                    try
                    {
                        // The player is stopped before the service asks to stop itself, so no
                        // audio runs while OnDestroy tears down.
                        if (null != _mediaPlayer)
                            _mediaPlayer.Stop();

                        // StartId is the start request's id, which ServiceHandler sets.
                        StopSelfResult(StartId); // commit suicide
                    }
                    catch (Exception ex)
                    {

                    }
                }

            }
        }

        /// <summary>
        /// Restarts the current story at segment 0 and auto-plays it, unless the current action is
        /// RestartPrepare.
        /// </summary>
        private void PlayFirstSegment()
        {
            if (null == _currentStory)
                return;

            _segment = 0;

            // Uses the same choice as the bookmark branch: AudioUrl when there are no episodes,
            // otherwise the episode at index 0.
            PrepareThenPlay(_currentStory.Episodes.Count == 0 ? _currentStory.AudioUrl : _currentStory.Episodes[_segment].AudioUrl);
        }

        /// <summary>
        /// Moves to the next episode if one exists. With 3 episodes at segment 2, _segment becomes
        /// 3, which is not below 3, so it goes back to 2 and nothing is prepared.
        /// </summary>
        private void PlayNextEntry()
        {
            _segment++;

            if (_segment < _currentStory.Episodes.Count)
            {
                PrepareThenPlay(_currentStory.Episodes[_segment].AudioUrl);
            }
            else
            {
                _segment = _currentStory.Episodes.Count - 1;
            }
        }

        /// <summary>
        /// Moves to the previous episode. At segment 0, _segment becomes -1, is reset to 0, and
        /// nothing is prepared.
        /// </summary>
        private void PlayPreviousEntry()
        {
            _segment--;

            if (_segment >= 0)
            {
                PrepareThenPlay(_currentStory.Episodes[_segment].AudioUrl);
            }
            else
            {
                _segment = 0;
            }
        }

        /// <summary>
        /// Returns null, so clients cannot bind and every interaction goes through start intents
        /// and broadcasts.
        /// </summary>
        public override IBinder OnBind(Intent intent)
        {
            return null;
        }

        /// <summary>
        /// With a player present, Play either starts at once or prepares the current segment first.
        /// PlayCurrent with its retry loop is used only when the player has been nulled.
        /// </summary>
        private void ResumePlaying()
        {
            if (null != _currentStory)
            {
                if (null != _mediaPlayer)
                    Play();
                else
                    // Resume from current segment
                    PlayCurrent(0, 1);
            }
        }

        /// <summary>
        /// Gets the playback position.
        /// </summary>
        /// <value>The position.</value>
        protected internal int GetPosition()
        {
            // Locking on this serializes this read with the timer thread and the worker thread,
            // which take the same lock in the player methods.
            lock (this)
            {
                if (_isPrepared)
                {
                    return _mediaPlayer.CurrentPosition;
                }
                else
                {
                    return 0;
                }
            }
        }

        /// <summary>
        /// Gets a value indicating whether this instance is playing.
        /// </summary>
        /// <returns><c>true</c> if this instance is playing; otherwise, <c>false</c>.</returns>
        internal bool IsPlaying()
        {
            lock (this)
            {
                // Returns false without touching the player when it is not prepared.
                return _isPrepared && _mediaPlayer.IsPlaying;
            }
        }

        /// <summary>
        /// Clearing _seekToPosition means OnSeekComplete does not call StartPlaying, so a paused
        /// player stays paused. For example, at 45000 ms Back30 seeks to 15000 ms.
        /// </summary>
        private void SeekRelative(int pos)
        {
            lock (this)
            {
                if (null != _mediaPlayer)
                {
                    _seekToPosition = 0;
                    _mediaPlayer.SeekTo(_mediaPlayer.CurrentPosition + pos);
                }
            }
        }

        /// <summary>
        /// Runs once PrepareAsync finishes. Next, previous and drag actions become ServicePlayEntry
        /// here, so later prepares of the same story auto-start normally.
        /// </summary>
        public void OnPrepared(MediaPlayer mp)
        {
            if (_currentAction.Equals(ServicePlayNext) ||
                _currentAction.Equals(ServicePlayPrevious) ||
                _currentAction.Equals(ServiceSeekToDrag))
                _currentAction = ServicePlayEntry;

            lock (this)
            {
                if (null != _mediaPlayer)
                    _isPrepared = true;
            }

            // For example, a bookmark with offset 120000 seeks first, and playback starts in
            // OnSeekComplete. With no seek, playback starts now unless the action is
            // RestartPrepare.
            if (_seekToPosition > 0)
                mp.SeekTo(_seekToPosition);
            else if (_currentAction != RestartPrepare)
                StartPlaying();
        }

        /// <summary>
        /// Storing the target as pending makes OnSeekComplete call StartPlaying, so seeking a
        /// paused story to a positive position resumes it.
        /// </summary>
        internal void SeekTo(int pos)
        {
            lock (this)
            {
                if (null != _mediaPlayer)
                {
                    _seekToPosition = pos;
                    _mediaPlayer.SeekTo(pos);
                    _currentAction = ServicePlayEntry;
                }
            }
        }

        /// <summary>
        /// Downloads the URL to the proxy's cache filename through a ".tmp" file that is renamed
        /// when done, so the final name never holds a partial download. The proxy's DownloadingUrl
        /// is claimed only when it is empty, and released only if it still names this URL.
        /// </summary>
        async private void AsyncFileDownload(object state)
        {
            var url = (string)state;
            // current downloading url
            if (Proxy.DownloadingUrl != url)
            {
                if (string.IsNullOrEmpty(Proxy.DownloadingUrl))
                    Proxy.DownloadingUrl = url;

                var filename = DownloadProxy.GetFilenameForUrl(url);
                var filenameTemp = string.Format("{0}.tmp", filename);

                // A file already present under the final name is treated as cached, and nothing is
                // downloaded.
                if (!File.Exists(filename))
                {
                    // A leftover temporary file from an interrupted download is deleted before
                    // starting over.
                    if (File.Exists(filenameTemp))
                        File.Delete(filenameTemp);

                    using (var webclient = new DownloadWebClient())
                    {
                        webclient.DownloadFile(new System.Uri(url), filenameTemp);
                    }

                    if (File.Exists(filenameTemp))
                    {
                        File.Move(filenameTemp, filename);
                    }

                    if (Proxy.DownloadingUrl == url)
                    {
                        Proxy.DownloadingUrl = string.Empty;
                    }
                }
            }
        }

        /// <summary>
        /// Picks the source to play. Online, a cached URL is rewritten to the proxy address, and an
        /// uncached one is queued and streamed as is. Offline, a cached URL becomes the local file
        /// path. Otherwise playback is paused and the original URL is returned.
        /// </summary>
        private string GetCachedUrl(string url)
        {
            if (IsConnected)
            {
                var isCached = DownloadProxy.IsCached(url);
                
                if (isCached)
                {
                    url = Proxy.EncodeUrl(url); // localhost proxy
                }
                else
                {
                    Proxy.AddDownloadToQueue(url);
                }
            }

            else
            {
                // Check cache cleanup - it should be available
                if (DownloadProxy.IsCached(url))
                    url = DownloadProxy.GetFilenameForUrl(url);

                // no network, not ready for playback, pause
                else if (!IsConnected)
                {
                    // Pause playback
                    if (IsPlaying())
                    {
                        // Only real playback is paused. _networkPause is what makes a later
                        // ServiceNetConnected resume it.
                        Pause();
                        _networkPause = true;

                        // Broadcast intent
                        Intent broadcastIntent = new Intent(ServiceUpdateName);
                        // Receivers see this pause as "NetworkPause" in the current action.
                        broadcastIntent.PutExtra(ExtraCurrentAction, "NetworkPause");
                        ApplicationContext.SendBroadcast(broadcastIntent);
                    }
                }
            }

            return url;
        }

        /// <summary>
        /// Same as Prepare except that it stops the current item first, which clears _isPrepared
        /// and removes the notification. Whether playback then starts is decided in OnPrepared by
        /// _currentAction and _seekToPosition.
        /// </summary>
        private void PrepareThenPlay(string url)
        {
            Stop();

            // Select encoded url if not connected
            url = GetCachedUrl(url);

            lock (this)
            {
                // SetDataSource is only valid on an Idle player, and Reset returns the player to
                // Idle from any state.
                _mediaPlayer.Reset();// important. Hours lost before we remembered this.
                var uri = Android.Net.Uri.Parse(url);
                _mediaPlayer.SetDataSource(this, uri);
                _mediaPlayer.SetAudioStreamType(Android.Media.Stream.Music);
                // This returns immediately. OnPrepared or OnError follows later, so exceptions
                // reaching PlayCurrent come only from the setup calls above.
                _mediaPlayer.PrepareAsync();
                
                // The URL passed on is the one GetCachedUrl chose, which may be the proxy address
                // or a local path.
                Proxy.AddDownloadToQueue(url);                            
            }
        }

        /// <summary>
        /// Loads the URL without stopping first, and is used by the prepare commands.
        /// </summary>
        private void Prepare(string url)
        {
            // We need to have a music file to play
            url = GetCachedUrl(url);

            lock (this)
            {
                _mediaPlayer.Reset(); // Important. Hours lost before we remembered this.
                var uri = Android.Net.Uri.Parse(url);

                _mediaPlayer.SetDataSource(this, uri);
                _mediaPlayer.SetAudioStreamType(Android.Media.Stream.Music);
                _mediaPlayer.PrepareAsync();

                Proxy.AddDownloadToQueue(url);
            }
        }

        /// <summary>
        /// Plays this instance.
        /// </summary>
        internal void Play()
        {
            // When the player is not prepared, it queues preparation and returns. OnPrepared then
            // calls StartPlaying, which comes back here once prepared, unless the action is
            // RestartPrepare.
            lock (this)
            {
                if (null == _currentStory)
                    return;

                if (!_isPrepared)
                {
                    // Resubmit the current item for preparation
                    PrepareThenPlay(_currentStory.Episodes.Count > 0 ? _currentStory.Episodes[_segment].AudioUrl : _currentStory.AudioUrl);
                    return;
                }

                // _mediaPlayerHasStarted decides in OnDestroy whether Release is called.
                _mediaPlayer.Start();
                _mediaPlayerHasStarted = true;

                // Shows the ongoing notification and moves the service to the foreground for as
                // long as playback runs.
                PresentPlayingNotification();

                // Make sure the current story is up to date
                if (null != _lastChangeBroadcast)
                    ApplicationContext.RemoveStickyBroadcast(_lastChangeBroadcast);

                // Only one sticky change broadcast exists at a time, holding the story now
                // playing.
                _lastChangeBroadcast = new Intent(ServiceChangeName);
                _lastChangeBroadcast.PutExtra(Story.StoryType, _currentStory);
                ApplicationContext.SendStickyBroadcast(_lastChangeBroadcast);
            }
        }

        /// <summary>
        /// Retries starting the current item until _errorCount reaches ErrorRetryCount. Each
        /// exception goes to HandleConnectionError, which may sleep, raise the count or end the
        /// loop. Called with (0, 1) by commands and with the running count by OnError.
        /// </summary>
        private void PlayCurrent(int startingErrorCount, int startingWaitTime)
        {
            _errorCount = startingErrorCount;
            _connectionErrorWaitTime = startingWaitTime;

            while (_errorCount < ErrorRetryCount)
            {
                try
                {
                    // A missing story is reported as InvalidPlayable, and no retry is made.
                    if (_currentStory == null)
                    {
                        Intent broadcastIntent = new Intent(ServiceErrorName);
                        broadcastIntent.PutExtra(ExtraCurrentAction, _currentAction);
                        broadcastIntent.PutExtra(ExtraError, (int)PlaybackServiceError.InvalidPlayable);
                        broadcastIntent.PutExtra(ExtraErrorCount, _errorCount);
                        ApplicationContext.SendBroadcast(broadcastIntent);

                        return;
                    }
                    // Success here only means preparation was queued. Later media failures arrive
                    // through OnError.
                    PrepareThenPlay(_currentStory.Episodes.Count > 0 ? _currentStory.Episodes[_segment].AudioUrl : _currentStory.AudioUrl);
                    return; // No exception, return
                }
                catch (Exception ex)
                {
                    if (null != _currentStory)
                    {
                    }
                    HandleConnectionError();
                }
            }
        }

        private void HandleConnectionError()
        {
            // The wait grows five-fold per failure: 1, 5, 25, 125, 625, 3125, 15625 ms, and then
            // past 30000 ms. Each time the cap is passed an error is broadcast, the count goes up
            // and the player is reset. Retries end after three such rounds, or at once offline.
            if (IsConnected)
            {
                _connectionErrorWaitTime *= 5;
                if (_connectionErrorWaitTime > RetrySleepTime)
                {
                    Intent broadcastIntent = new Intent(ServiceErrorName);
                    broadcastIntent.PutExtra(ExtraCurrentAction, _currentAction);
                    broadcastIntent.PutExtra(ExtraError, (int)PlaybackServiceError.Connection);
                    broadcastIntent.PutExtra(ExtraErrorCount, _errorCount);
                    ApplicationContext.SendBroadcast(broadcastIntent);
                    _errorCount++;

                    // Resetting to the cap means the next failure multiplies 30000 to 150000,
                    // which is over the cap again, so each later failure waits 30 s and counts as
                    // an error.
                    _connectionErrorWaitTime = RetrySleepTime;
                    _isPrepared = false;
                    _mediaPlayer.Reset(); // Prepare again
                }
                // Blocks the calling thread, which is the worker thread for commands or the
                // player's callback thread for OnError.
                System.Threading.Thread.Sleep(_connectionErrorWaitTime);
            }
            else // no connection, continue with playback play filename
            {
                // Retrying cannot help while offline, so the PlayCurrent loop ends here.
                _errorCount = ErrorRetryCount;
                Intent broadcastIntent = new Intent(ServiceErrorName);
                broadcastIntent.PutExtra(ExtraCurrentAction, _currentAction);
                broadcastIntent.PutExtra(ExtraError, (int)PlaybackServiceError.IsDisconnected);
                broadcastIntent.PutExtra(ExtraErrorCount, 0);
                ApplicationContext.SendBroadcast(broadcastIntent);
                Pause();
            }
        }

        /// <summary>
        /// Posts an ongoing notification that the user cannot clear. Tapping it opens
        /// StoryMainScreen with ClearTop. The same id 1 is used for StartForeground, so one
        /// notification serves both.
        /// </summary>
        private void PresentPlayingNotification()
        {
            NotificationManager nm = (NotificationManager)GetSystemService(NotificationService);
            Notification notification = new Notification(Resource.Drawable.icon48,
                                                        "Audio Started",
                                                        DateTimeOffset.UtcNow.ToUnixTimeMilliseconds());
            notification.Flags = NotificationFlags.OngoingEvent | NotificationFlags.NoClear;

            Intent updateIntent = new Intent(this, typeof(StoryMainScreen));
            updateIntent.AddFlags(ActivityFlags.ClearTop);

            PendingIntent contentIntent = PendingIntent.GetActivity(this,
                                                                    0,
                                                                    updateIntent,
                                                                    0);

            // Reads _currentStory.Name, so this is only called after Play has checked that the
            // story is not null.
            notification.SetLatestEventInfo(this, "Now Playing", _currentStory.Name, contentIntent);
            nm.Notify(1, notification);

            // make playback service not to be killed till it exits
            StartForeground(1, notification);
        }

        /// <summary>
        /// CancelAll removes every notification this app has posted, not only id 1.
        /// </summary>
        private void HidePlayingNotification()
        {
            NotificationManager nm = (NotificationManager)GetSystemService(NotificationService);
            nm.CancelAll();
        }

        /// <summary>
        /// Pause this instance.
        /// </summary>
        internal void Pause()
        {
            // StopForeground runs even when nothing is playing, so a pause always leaves
            // foreground state.
            lock (this)
            {
                if ((null != _mediaPlayer) && _mediaPlayer.IsPlaying)
                {
                    _mediaPlayer.Pause();
                    StopForeground(true); // Return from notification, if paused
                    HidePlayingNotification();
                }
                StopForeground(true); // Return from notification, if paused
            }
        }

        /// <summary>
        /// Does nothing unless prepared, so a second Stop or a Stop before any prepare is harmless.
        /// _isPrepared is cleared before the player stops, so callers on other threads stop
        /// querying it.
        /// </summary>
        private void Stop()
        {
            lock (this)
            {
                if (_isPrepared && (null != _mediaPlayer))
                {
                    _isPrepared = false;
                    _mediaPlayer.Stop();
                    StopForeground(true); // Return from notification, if paused
                    HidePlayingNotification();
                }
            }
        }

        /// <summary>
        /// Starts playback only for seeks that set a positive pending position, which are
        /// OnPrepared seeks and SeekTo. SeekRelative clears it first, so it never starts playback
        /// here.
        /// </summary>
        public void OnSeekComplete(MediaPlayer mp)
        {
            if (_seekToPosition > 0)
            {
                _seekToPosition = 0;

                StartPlaying();
            }
        }

        /// <summary>
        /// Starting an already enabled timer has no extra effect. The drag action is normalized so
        /// the next prepare is treated as a normal play.
        /// </summary>
        private void StartPlaying()
        {
            Play();

            if (_currentAction.Equals(ServiceSeekToDrag))
                _currentAction = ServicePlayEntry;

            _updateProgressTimer.Start();
        }

        /// <summary>
        /// Runs on a thread-pool thread, not the worker thread.
        /// </summary>
        private void UpdateProgressTimerOnElapsed(object sender, ElapsedEventArgs elapsedEventArgs)
        {
            UpdateProgress();
        }

        /// <summary>
        /// Stops playback before the proxy and timer are shut down. The player is then released and
        /// detached from this instance, and the worker looper is quit, which drops any queued
        /// commands.
        /// </summary>
        public override void OnDestroy()
        {
            base.OnDestroy();

            // Stop playback, release
            Stop();

            Proxy.Dispose();

            if (null != _updateProgressTimer)
                _updateProgressTimer.Stop();

            lock (this)
            {
                if (null != _mediaPlayer)
                {
                    // Release is skipped for a player that never started. Clearing the listeners
                    // removes this service as the target of player callbacks.
                    if (_mediaPlayerHasStarted)
                        _mediaPlayer.Release();
                    _mediaPlayer.SetOnBufferingUpdateListener(null);
                    _mediaPlayer.SetOnCompletionListener(null);
                    _mediaPlayer.SetOnErrorListener(null);
                    _mediaPlayer.SetOnInfoListener(null);
                    _mediaPlayer.SetOnPreparedListener(null);
                    _mediaPlayer.SetOnSeekCompleteListener(null);
                    _mediaPlayer.Dispose();
                    _mediaPlayer = null;
                }
            }

            // Cleanup the playing notification
            _serviceLooper.Quit();
            StopForeground(true); // Return from notification, if stopped

            // Remove the current story from the holder...killing the service will clear the mediaPlayer
            if (_lastChangeBroadcast != null)
                ApplicationContext.RemoveStickyBroadcast(_lastChangeBroadcast);

            // we're going away, let the interested know that we closed
            Intent broadcastIntent = new Intent(ServiceCloseName);

            // let listeners know we closed
            broadcastIntent.PutExtra(ExtraCurrentAction, _currentAction);
            ApplicationContext.SendBroadcast(broadcastIntent);

            // stop listening service
            _telephonyManager.Listen(_listener, PhoneStateListenerFlags.None);
            // The listener is unregistered before the manager is disposed.
            _telephonyManager.Dispose();
        }

        /// <summary>
        /// The progress value is the percentage of the media buffered. Reports that arrive while
        /// unprepared are ignored.
        /// </summary>
        public void OnBufferingUpdate(MediaPlayer mp, int progress)
        {
            if (_isPrepared)
            {
                _lastBufferPercent = progress;
            }
        }

        /// <summary>
        /// When prepared, it sends a full update with duration, buffer, position, state and
        /// segment. When not prepared, it sends one short update and then stays silent until a
        /// prepared pass clears _lastUpdateBroadcast.
        /// </summary>
        private void UpdateProgress()
        {
            if (null == _mediaPlayer)
                return;

            if (_isPrepared && (null != _mediaPlayer))
            {
                // Clearing the stored unprepared update lets the next unprepared period send one
                // again.
                if (null != _lastUpdateBroadcast)
                {
                    ApplicationContext.RemoveStickyBroadcast(_lastUpdateBroadcast);
                    _lastUpdateBroadcast = null;
                }
                try
                {
                    var duration = _mediaPlayer.Duration;
                    // The current position also becomes _seekToPosition, so a later prepare of
                    // this item can resume near it.
                    _seekToPosition = _mediaPlayer.CurrentPosition;

                    Intent broadcastIntent = new Intent(ServiceUpdateName);
                    broadcastIntent.PutExtra(ExtraCurrentAction, _currentAction);
                    broadcastIntent.PutExtra(ExtraId, _currentStory != null ? _currentStory.Id : -1);

                    broadcastIntent.PutExtra(ExtraDuration, duration);
                    broadcastIntent.PutExtra(ExtraDownloaded, _lastBufferPercent);
                    broadcastIntent.PutExtra(ExtraPosition, _seekToPosition);
                    broadcastIntent.PutExtra(ExtraIsPlaying, _mediaPlayer != null && _mediaPlayer.IsPlaying);
                    broadcastIntent.PutExtra(ExtraIsPrepared, _isPrepared);
                    broadcastIntent.PutExtra(ExtraCurrentSegment, _segment);

                    // The completion flag is consumed by the first update that sees it, so
                    // receivers get MessageComplete once.
                    if (_isComplete)
                    {
                        _isComplete = false;
                        broadcastIntent.PutExtra(ExtraMessage, MessageComplete);
                    }

                    ApplicationContext.SendBroadcast(broadcastIntent);
                }
                catch (Exception ex)
                {
                }
            }

            else // extract the media info
            {
                // For example, ten idle timer ticks produce a single broadcast, not ten.
                if (null == _lastUpdateBroadcast)
                {
                    _lastUpdateBroadcast = new Intent(ServiceUpdateName);
                    _lastUpdateBroadcast.PutExtra(ExtraCurrentAction, _currentAction);
                    _lastUpdateBroadcast.PutExtra(ExtraId, _currentStory != null ? _currentStory.Id : -1);
                    _lastUpdateBroadcast.PutExtra(ExtraIsPlaying, _mediaPlayer != null && _mediaPlayer.IsPlaying);

                    if (_isComplete)
                    {
                        _isComplete = false;
                        _lastUpdateBroadcast.PutExtra(ExtraMessage, MessageComplete);
                    }

                    ApplicationContext.SendBroadcast(_lastUpdateBroadcast);
                }
            }
        }

        /// <summary>
        /// For stories with episodes, it reports the finished segment with position equal to
        /// duration and the complete message, then advances. For a single-URL story, only the
        /// notification is removed.
        /// </summary>
        public void OnCompletion(MediaPlayer mp)
        {
            Log.Info(LogTag, "onComplete()");

            // Check if we're prepared...buffer and complete occurences can happen anywhere
            lock (this)
            {
                if (!_isPrepared)
                {
                    Log.Info(LogTag, "MediaPlayer refused to play current item. Bailing on prepare.");
                }
            }
            // Clears any pending seek so the next segment starts at 0 without a seek.
            _seekToPosition = 0;

            if ((null != _currentStory) && (_currentStory.Episodes.Count > 0))
            {
                if (_segment < _currentStory.Episodes.Count)
                {
                    // The duration is read before _isPrepared is cleared, and reported as both
                    // duration and position.
                    var duration = _mediaPlayer.Duration;
                    _isPrepared = false;
                    var broadcastIntent = new Intent(ServiceUpdateName);
                    broadcastIntent.PutExtra(ExtraId, _currentStory != null ? _currentStory.Id : -1);

                    broadcastIntent.PutExtra(ExtraDuration, duration);
                    broadcastIntent.PutExtra(ExtraDownloaded, _lastBufferPercent);
                    broadcastIntent.PutExtra(ExtraPosition, duration);
                    broadcastIntent.PutExtra(ExtraIsPlaying, _mediaPlayer != null && _mediaPlayer.IsPlaying);
                    broadcastIntent.PutExtra(ExtraIsPrepared, _isPrepared);
                    broadcastIntent.PutExtra(ExtraCurrentSegment, _segment);
                    broadcastIntent.PutExtra(ExtraMessage, MessageComplete);

                    _isComplete = true;
                    _seekToPosition = 0;
                    // ServicePlayNext is turned into ServicePlayEntry in OnPrepared, so the next
                    // segment starts automatically.
                    _currentAction = ServicePlayNext;

                    PlayNextEntry();
                }
            }

            // Runs even when PlayNextEntry has just queued the next segment, whose Play then shows
            // the notification again.
            HidePlayingNotification();
        }

        /// <summary>
        /// Shares _errorCount with the connection retries. The Playback error is broadcast only
        /// once the count reaches ErrorRetryCount.
        /// </summary>
        private void IncrementErrorCount()
        {
            _errorCount++;

            if (_errorCount >= ErrorRetryCount)
            {
                Intent broadcastIntent = new Intent(ServiceErrorName);
                broadcastIntent.PutExtra(ExtraCurrentAction, _currentAction);
                broadcastIntent.PutExtra(ExtraError, (int)PlaybackServiceError.Playback);
                broadcastIntent.PutExtra(ExtraErrorCount, _errorCount);
                ApplicationContext.SendBroadcast(broadcastIntent);
            }
        }

        /// <summary>
        /// Returning true tells MediaPlayer the error is handled. On the final error it returns
        /// false, and MediaPlayer then calls OnCompletion. For example, the first error raises the
        /// count from 0 to 1 and retries with PlayCurrent(1, 1), and the third broadcasts and
        /// returns false.
        /// </summary>
        public bool OnError(MediaPlayer mp, MediaError what, int extra)
        {
            _isPrepared = false; // Reset
            IncrementErrorCount();

            if (_errorCount < ErrorRetryCount)
            {
                PlayCurrent(_errorCount, 1);
                return true;
            }

            return false;
        }

        /// <summary>
        /// Raises the info event.
        /// </summary>
        /// <param name="mp">Mp.</param>
        /// <param name="what">What.</param>
        /// <param name="extra">Extra.</param>
        public bool OnInfo(MediaPlayer mp, MediaInfo what, int extra)
        {
            // Returning false marks the info event as not handled. It is only logged.
            Log.Info(LogTag, string.Format("onInfo({0}, {1})", what, extra));
            return false;
        }

        /// <summary>
        /// Gets the proxy.
        /// </summary>
        /// <returns>The proxy.</returns>
        public DownloadProxy Proxy
        {
            // OnCreate normally creates the proxy already. This getter only rebuilds and starts
            // one when the field is null.
            get
            {
                // create or retrieve proxy
                if (_proxy == null)
                {
                    _proxy = new DownloadProxy(this);
                    _proxy.Start();
                }
                return _proxy;
            }
        }
        #endregion

    }
}
