/*
 * Runs each queued message on the looper's thread, passing its Arg1 and Intent on to the playback
 * service.
 */
using Android.OS;

namespace SELRITRO.Droid.Services
{
    public class ServiceHandler : Handler
    {
        readonly PlaybackService _playback;

        public ServiceHandler(PlaybackService playback, Looper looper): base(looper)
        {
            _playback = playback;
        }

        public override void HandleMessage(Message msg)
        {
            // StartId is set first so that OnHandleIntent already sees this message's value.
            _playback.StartId = msg.Arg1;
            _playback.OnHandleIntent((Android.Content.Intent)msg.Obj);
            msg.Dispose();
        }

        protected override void Dispose(bool disposing)
        {
            base.Dispose(disposing);
            _playback.Dispose();
        }
    }
}
