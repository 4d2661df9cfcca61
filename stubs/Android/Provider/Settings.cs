// Stand-in for Android.Provider.Settings.Secure of Mono.Android: the device's secure settings (its Android ID).
using Android.Content;

namespace Android.Provider
{
	public class Settings
	{
		public class Secure
		{
			public const string AndroidId = "android_id";

			public static string GetString (ContentResolver resolver, string name) =>
				name == AndroidId ? Android.App.AndroidDevice.AndroidId : null;
		}
	}
}
