// Stand-in for Android.Telephony.TelephonyManager, PhoneStateListener and call states of Mono.Android (a device that gets no calls).
using System;
using System.Collections.Generic;

namespace Android.Telephony
{
	public class TelephonyManager : Java.Lang.Object
	{
		readonly Dictionary<PhoneStateListener, PhoneStateListenerFlags> _listeners = new Dictionary<PhoneStateListener, PhoneStateListenerFlags> ();

		internal TelephonyManager () { }

		/// <summary>
		/// Listeners are only kept and never called, while Android calls OnCallStateChanged at once
		/// with the current state.
		/// </summary>
		public void Listen (PhoneStateListener listener, PhoneStateListenerFlags events)
		{
			lock (_listeners) {
				if (events == PhoneStateListenerFlags.None)
					_listeners.Remove (listener);
				else
					_listeners [listener] = events;
			}
		}
	}

	public class PhoneStateListener : Java.Lang.Object
	{
		public PhoneStateListener () { }

		public virtual void OnCallStateChanged (CallState state, string incomingNumber) { }
	}

	public enum CallState
	{
		Idle = 0,
		Ringing = 1,
		Offhook = 2
	}

	[Flags]
	public enum PhoneStateListenerFlags
	{
		None = 0,
		CallState = 32
	}
}
