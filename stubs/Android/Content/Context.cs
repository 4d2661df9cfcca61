// Stand-in for Android.Content.Context of Mono.Android: the app's handle on the device (services, activities, broadcasts, resources).
using System;
using Android.App;
using Android.Content.Res;
using Android.OS;

namespace Android.Content
{
	public abstract class Context : Java.Lang.Object
	{
		public const string NotificationService = "notification";
		public const string ConnectivityService = "connectivity";
		public const string LayoutInflaterService = "layout_inflater";
		public const string WifiService = "wifi";
		public const string TelephonyService = "phone";
		public const string InputMethodService = "input_method";

		protected Context () { }

		public virtual Context ApplicationContext => AndroidDevice.Application ?? this;

		public Resources Resources => AndroidDevice.Resources;

		public AssetManager Assets => AndroidDevice.Assets;

		public Looper MainLooper => Looper.MainLooper;

		public ContentResolver ContentResolver => AndroidDevice.ContentResolver;

		public string GetString (int resId) => Resources.GetString (resId);

		public Java.Lang.Object GetSystemService (string name) => AndroidDevice.GetSystemService (this, name);

		public void StartActivity (Intent intent) => AndroidDevice.StartActivity (this, intent);

		public void StartActivity (Type type) => StartActivity (new Intent (this, type));

		/// <summary>
		/// Android's StartService returns the started service's ComponentName; this one returns
		/// nothing.
		/// </summary>
		public void StartService (Intent service) => AndroidDevice.StartService (service);

		// Returns the last sticky broadcast that matches the filter; that broadcast is also delivered to the receiver.
		public Intent RegisterReceiver (BroadcastReceiver receiver, IntentFilter filter) => AndroidDevice.Broadcasts.Register (this, receiver, filter);

		public void UnregisterReceiver (BroadcastReceiver receiver)
		{
			// Android throws an IllegalArgumentException here; this stub throws a plain
			// Java.Lang.Exception.
			if (!AndroidDevice.Broadcasts.Unregister (receiver))
				throw new Java.Lang.Exception ("Receiver not registered: " + receiver);
		}

		public void SendBroadcast (Intent intent) => AndroidDevice.Broadcasts.Send (intent, false);

		public void SendStickyBroadcast (Intent intent) => AndroidDevice.Broadcasts.Send (intent, true);

		public void RemoveStickyBroadcast (Intent intent) => AndroidDevice.Broadcasts.RemoveSticky (intent);
	}
}
