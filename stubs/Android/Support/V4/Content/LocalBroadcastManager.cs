// Stand-in for Android.Support.V4.Content.LocalBroadcastManager (support library): broadcasts inside the app, delivered on the main looper.
using Android.Content;

namespace Android.Support.V4.Content
{
	public sealed class LocalBroadcastManager : Java.Lang.Object
	{
		static readonly LocalBroadcastManager instance = new LocalBroadcastManager ();

		readonly BroadcastHub _hub = new BroadcastHub ();

		LocalBroadcastManager () { }

		public static LocalBroadcastManager GetInstance (Context context) => instance;

		public void RegisterReceiver (BroadcastReceiver receiver, IntentFilter filter) => _hub.Register (Android.App.AndroidDevice.Application, receiver, filter);

		// Unregistering a receiver that is not registered does nothing.
		public void UnregisterReceiver (BroadcastReceiver receiver) => _hub.Unregister (receiver);

		public bool SendBroadcast (Intent intent) => _hub.Send (intent, false);
	}
}
