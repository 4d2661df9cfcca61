// Stand-in for Android.Net.Wifi.WifiManager and WifiInfo of Mono.Android: the Wi-Fi MAC as Android 6+ reports it.
using Android.App;

namespace Android.Net.Wifi
{
	public class WifiManager : Java.Lang.Object
	{
		internal WifiManager () { }

		public WifiInfo ConnectionInfo => new WifiInfo ();
	}

	public class WifiInfo : Java.Lang.Object
	{
		internal WifiInfo () { }

		public string MacAddress => AndroidDevice.WifiMacAddress;
	}
}
