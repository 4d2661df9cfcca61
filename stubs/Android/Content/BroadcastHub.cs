// Part of the Android stand-in: the registry that delivers broadcast intents to receivers on the main looper (for Context and LocalBroadcastManager).
using System.Collections.Generic;
using System.Linq;
using Android.OS;

namespace Android.Content
{
	internal sealed class BroadcastHub
	{
		sealed class Registration
		{
			public Context Context;
			public BroadcastReceiver Receiver;
			public IntentFilter Filter;
		}

		readonly object _lock = new object ();
		readonly List<Registration> _registrations = new List<Registration> ();
		readonly Dictionary<string, Intent> _sticky = new Dictionary<string, Intent> ();

		internal Intent Register (Context context, BroadcastReceiver receiver, IntentFilter filter)
		{
			var registration = new Registration { Context = context, Receiver = receiver, Filter = filter };
			Intent sticky;
			lock (_lock) {
				_registrations.Add (registration);
				// Only the last matching sticky intent is delivered here; Android delivers every
				// sticky intent the filter matches and returns one of them.
				sticky = _sticky.Values.LastOrDefault (filter.Matches);
			}
			if (sticky != null)
				Deliver (registration, sticky);
			return sticky;
		}

		internal bool Unregister (BroadcastReceiver receiver)
		{
			lock (_lock)
				return _registrations.RemoveAll (r => r.Receiver == receiver) > 0;
		}

		internal bool Send (Intent intent, bool sticky)
		{
			List<Registration> targets;
			lock (_lock) {
				if (sticky && intent.Action != null)
					_sticky [intent.Action] = intent;
				targets = _registrations.Where (r => r.Filter.Matches (intent)).ToList ();
			}
			foreach (var registration in targets)
				Deliver (registration, intent);
			return targets.Count > 0;
		}

		internal void RemoveSticky (Intent intent)
		{
			lock (_lock) {
				if (intent.Action != null && _sticky.TryGetValue (intent.Action, out var current) && current.Action == intent.Action)
					_sticky.Remove (intent.Action);
			}
		}

		// Receivers run on the main looper; one unregistered before its turn gets nothing.
		void Deliver (Registration registration, Intent intent)
		{
			Looper.MainLooper.Post (() => {
				lock (_lock) {
					if (!_registrations.Contains (registration))
						return;
				}
				registration.Receiver.OnReceive (registration.Context, intent);
			});
		}
	}
}
