/*
 * Broadcast receiver bound to one StoryMainScreen: on any broadcast it asks that screen to clear
 * its player, then disposes the received intent and ignores any exception from doing so.
 */
using Android.App;
using Android.Content;
using SELRITRO.Droid.AsyncCom.Models;
using SELRITRO.Droid.Services;

namespace SELRITRO.Droid.BroadcastReceivers
{
    public class PlaybackCloseReceiver : BroadcastReceiver
    {
        private readonly StoryMainScreen _activity;

        public PlaybackCloseReceiver(StoryMainScreen activity)
        {
            _activity = activity;
        }

        public override void OnReceive(Context context, Intent intent)
        {
            _activity.ClearPlayer();

            try
            {
                intent.Dispose();
            }
            catch
            {
            }
        }
    }
}
