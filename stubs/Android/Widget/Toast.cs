// Stand-in for Android.Widget.Toast and ToastLength of Mono.Android: a shown toast's text is queued for the device's screen.
using System.Collections.Concurrent;
using Android.Content;
using Android.Content.Res;

namespace Android.Widget
{
	public class Toast : Java.Lang.Object
	{
		/// <summary>Texts of the toasts shown, oldest first; the device console drains it.</summary>
		public static readonly ConcurrentQueue<string> Shown = new ConcurrentQueue<string> ();

		readonly string text;

		Toast (string text, ToastLength duration)
		{
			this.text = text ?? string.Empty;
			Duration = duration;
		}

		public ToastLength Duration { get; }

		public static Toast MakeText (Context context, string text, ToastLength duration)
		{
			return new Toast (text, duration);
		}

		public static Toast MakeText (Context context, int resId, ToastLength duration)
		{
			return new Toast (AppResources.GetString (resId), duration);
		}

		public void Show ()
		{
			Shown.Enqueue (text);
		}
	}

	public enum ToastLength
	{
		Short = 0,
		Long = 1
	}
}
