/*
 * Reacts to connectivity broadcasts for one activity. It works out whether any network is
 * connected, pushes that state into the application object and the hosting story screen, and sends
 * PlaybackService a connect or disconnect action. OnReceive first makes this activity the
 * application's current activity, because IsNetworkAvailable starts the service through it. On a
 * connected result, the screen and service are notified only on a change from disconnected. On a
 * disconnected result they are notified every time. OnReceive then starts the service again with
 * the same action.
 */
using System.Linq;
using Android.App;
using Android.Content;
using Android.Net;
using Android.OS;
using SELRITRO.Core.Models;
using SELRITRO.Droid.Services;

namespace SELRITRO.Droid.BroadcastReceivers
{
    public class NetworkStateReceiver : BroadcastReceiver
    {
        private readonly Activity _activity;
        /// <summary>
        /// Last computed state. It starts false, so the first connected broadcast counts as a
        /// change and notifies.
        /// </summary>
        private bool _isConnected;
        private readonly WelveVia _app;

        public NetworkStateReceiver(Activity activity)
        {
            _activity = activity;
            // Assumes the application object is WelveVia. Any other type throws
            // InvalidCastException when the receiver is constructed.
            _app = (WelveVia) _activity.Application;
        }

        public override void OnReceive(Context context, Intent intent)
        {
            _app.CurrentActivity = _activity;
            // IsNetworkAvailable reads the old value to detect a change before this assignment
            // stores the new result.
            _isConnected = IsNetworkAvailable(context);
            var serviceIntent = new Intent(context, typeof(PlaybackService));
            serviceIntent.SetAction(_isConnected ? PlaybackService.ServiceNetConnected : PlaybackService.ServiceNetDisconnected);
            context.StartService(serviceIntent);
        }

        private bool IsNetworkAvailable(Context context)
        {
            var connectivityManager = (ConnectivityManager)context.GetSystemService(Context.ConnectivityService);
            if (connectivityManager != null)
            {
                var netInfo = connectivityManager.GetAllNetworkInfo();
                if (netInfo != null)
                {
                    // One connected network is enough. Example: Wi-Fi down with mobile data
                    // connected gives true.
                    if (netInfo.Any(t => t.GetState() == NetworkInfo.State.Connected))
                    {
                        // Runs only on a false-to-true change, so repeated connected broadcasts
                        // don't notify the screen again.
                        if(!_isConnected) {
                            _isConnected = true;
                            _app.IsConnected = true;
                            // Exceptions from the screen update are swallowed so that the service
                            // intent below is still sent.
                            try {
                                if (_activity is StoryMainScreen) {
                                    ((StoryMainScreen)_activity).ChangeNetworkState(_isConnected);
                                } else if (_activity is StoryDetails) {
                                    ((StoryDetails)_activity).ChangeNetworkState(_isConnected);
                                }
                                
                            } catch {}
                            try {
                                var playbackIntent = new Intent(_activity, typeof(PlaybackService));
                                playbackIntent.SetAction(PlaybackService.ServiceNetConnected);            
                                _app.CurrentActivity.StartService(playbackIntent);   
                            } catch {}
                        }
                        return true;
                    }
                }
            }
            // Reached when there is no connectivity manager, no network info, or no connected
            // network.
            _isConnected = false;
             _app.IsConnected = false;
            try {
                if (_activity is StoryMainScreen) {
                    ((StoryMainScreen)_activity).ChangeNetworkState(_isConnected);
                } else if (_activity is StoryDetails) {
                    ((StoryDetails)_activity).ChangeNetworkState(_isConnected);
                }
            } catch {}
            try { 
                var playbackIntent = new Intent(_activity, typeof(PlaybackService));
                playbackIntent.SetAction(PlaybackService.ServiceNetDisconnected);            
                _app.CurrentActivity.StartService(playbackIntent);  
            } catch {}
            return false;
        }

    }
}
