/*
 * Finishes the activity it was built for when a broadcast carries a "message" extra naming an
 * event that activity should not outlive. The constructor overload chosen at compile time sets
 * whether the activity counts as login-only, and that decides whether "logout" or "login" closes
 * it. The "subscribe", "new-player" and "quit" messages are checked for every instance. Main
 * registers one of these on the application-message action, and QuitWelveVia broadcasts "quit" on
 * that action.
 */
using Android.App;
using Android.Content;
using Android.Support.V4.Content;

namespace SELRITRO.Droid.BroadcastReceivers
{
    public class LoginQuitReceiver : BroadcastReceiver
    {
        private readonly Activity _activity;
        /// <summary>
        /// True for activities passed as a plain Activity or a ListActivity. False for the
        /// AppReceiverActivity overload, so those activities close on "login" and ignore "logout".
        /// </summary>
        private readonly bool _isLoginOnlyActivity;

        public LoginQuitReceiver(AppReceiverActivity activity)
        {
            _activity = activity;
        }

        public LoginQuitReceiver (Activity activity)
        {
            _activity = activity;
            _isLoginOnlyActivity = true;
        }

        public LoginQuitReceiver (ListActivity activity)
        {
            _activity = activity;
            _isLoginOnlyActivity = true;
        }

        public override void OnReceive(Context context, Intent intent)
        {
            // A missing extra becomes null, and a null or empty message leaves the activity
            // running.
            var message = intent.HasExtra("message") ? intent.GetStringExtra("message") : null;
            if (!string.IsNullOrEmpty(message))
            {
                // Any screen except Subscribe closes on "subscribe".
                if (message.Equals("subscribe") && !(_activity is Subscribe))
                {
                    _activity.Finish ();
                }
                if (message.Equals ("new-player") && _activity is StoryMainScreen) {
                    // Defaults to 0 when the extra is absent. Example: a screen showing story 12
                    // closes for storyId 15 and stays open for 12. A screen with no Story loaded
                    // never closes here.
                    var storyId = intent.GetIntExtra("storyId", 0);
                    if (((StoryMainScreen)_activity).Story != null && ((StoryMainScreen)_activity).Story.Id != storyId) {
                        _activity.Finish ();
                    }
                }
                // Exactly one branch of this chain runs per message. "quit" reaches the last
                // branch whichever value _isLoginOnlyActivity has.
                if (_isLoginOnlyActivity && message.Equals("logout"))
                {
                    // The Logout activity itself is not finished by a logout message.
                    if(!(_activity is Logout))
                        _activity.Finish();
                }
                else if (!_isLoginOnlyActivity && message.Equals("login"))
                {
                    _activity.Finish();
                }
                else if (message.Equals("quit"))
                {
                    _activity.Finish();
                }
            }
        }
    }
}
