// Stand-in for Android.Views.InputMethods.InputMethodManager, ImeAction and HideSoftInputFlags of Mono.Android: the device has no soft keyboard to show.
using Android.OS;

namespace Android.Views.InputMethods
{
	public class InputMethodManager : Java.Lang.Object
	{
		/// <summary>True when the token names a window (the keyboard is then hidden).</summary>
		public bool HideSoftInputFromWindow (IBinder windowToken, HideSoftInputFlags flags)
		{
			return windowToken != null;
		}
	}

	public enum ImeAction
	{
		Done = 6
	}

	[System.Flags]
	public enum HideSoftInputFlags
	{
		NotAlways = 2
	}
}
