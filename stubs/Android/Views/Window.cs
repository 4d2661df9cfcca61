// Stand-in for Android.Views.Window of Mono.Android: keeps the pixel format and flags an activity asks for.
using Android.Graphics;

namespace Android.Views
{
	public class Window : Java.Lang.Object
	{
		public Format Format { get; private set; }

		public WindowManagerFlags Flags { get; private set; }

		public void SetFormat (Format format)
		{
			Format = format;
		}

		public void AddFlags (WindowManagerFlags flags)
		{
			Flags |= flags;
		}
	}

	[System.Flags]
	public enum WindowManagerFlags
	{
		KeepScreenOn = 0x80,
		Dither = 0x1000,
		DitherEnable = 0x1000,
		Secure = 0x2000
	}
}
