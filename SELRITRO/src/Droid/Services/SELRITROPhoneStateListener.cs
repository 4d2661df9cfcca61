/*
 * Pauses playback when a call rings or is answered, and resumes it a little earlier once the line
 * goes idle. The IsPausedInCall flag on the shared PlaybackService carries state between the
 * separate call-state callbacks.
 */
using System;
using Android.Telephony;
using Object = Java.Lang.Object;
using Math = System.Math;

namespace SELRITRO.Droid.Services
{
    public class SELRITROPhoneStateListener : PhoneStateListener
    {
        private const int ResumeRewindTime = 3000; //Milliseconds

        private readonly PlaybackService _playback;

        public SELRITROPhoneStateListener(PlaybackService playback)
            : base()
        {
            _playback = playback;
        }

        public override void OnCallStateChanged(CallState state, string incomingNumber)
        {
            switch (state)
            {
                case CallState.Ringing:
                case CallState.Offhook:
                    // Only playback this listener paused is marked, so Idle never resumes audio
                    // the listener had not paused.
                    if (_playback.IsPlaying())
                    {
                        _playback.Pause();
                        _playback.IsPausedInCall = true;
                    }
                    break;
                case CallState.Idle:
                    if (_playback.IsPausedInCall)
                    {
                        _playback.IsPausedInCall = false;
                        // Resumes 3000 ms before the stop point, clamped at zero: a pause at 2000
                        // ms gives Max(0, -1000) = 0, so the track restarts from its beginning.
                        _playback.SeekTo(Math.Max(0, _playback.GetPosition() - ResumeRewindTime));
                        _playback.Play();
                    }
                    break;
            }
        }

        protected override void Dispose(bool disposing)
        {
            base.Dispose(disposing);
            // Disposing this listener also disposes the PlaybackService passed to its constructor.
            _playback.Dispose();
        }
    }
}
