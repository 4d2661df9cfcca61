// Stand-in for Android.Net.ConnectivityManager, NetworkInfo and Uri of Mono.Android: the device's network state, switched by the device console.
using System;
using Android.App;

namespace Android.Net
{
	public class ConnectivityManager : Java.Lang.Object
	{
		internal ConnectivityManager () { }

		// Null when the device has no network, as on Android.
		public NetworkInfo ActiveNetworkInfo => AndroidDevice.IsNetworkOn ? new NetworkInfo (true) : null;

		public NetworkInfo[] GetAllNetworkInfo () => new[] { new NetworkInfo (AndroidDevice.IsNetworkOn) };
	}

	public class NetworkInfo : Java.Lang.Object
	{
		readonly bool _connected;

		internal NetworkInfo (bool connected) { _connected = connected; }

		public bool IsConnected => _connected;

		public State GetState () => _connected ? State.Connected : State.Disconnected;

		public enum State
		{
			Connecting,
			Connected,
			Suspended,
			Disconnecting,
			Disconnected,
			Unknown
		}
	}

	public class Uri : Java.Lang.Object
	{
		readonly string _value;

		Uri (string value) { _value = value; }

		public static Uri Parse (string uriString) => new Uri (uriString ?? throw new ArgumentNullException (nameof (uriString)));

		public override string ToString () => _value;
	}
}
