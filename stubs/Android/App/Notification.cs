// Stand-in for Android.App.Notification, NotificationManager and PendingIntent of Mono.Android: the status-bar notifications the device keeps.
using System;
using System.Collections.Generic;
using System.Linq;
using Android.Content;

namespace Android.App
{
	public class Notification : Java.Lang.Object
	{
		public Notification (int icon, string tickerText, long when)
		{
			Icon = icon;
			TickerText = tickerText;
			When = when;
		}

		public int Icon { get; }
		public string TickerText { get; }
		public long When { get; }
		public NotificationFlags Flags { get; set; }

		public string ContentTitle { get; private set; }
		public string ContentText { get; private set; }
		public PendingIntent ContentIntent { get; private set; }

		public void SetLatestEventInfo (Context context, string contentTitle, string contentText, PendingIntent contentIntent)
		{
			ContentTitle = contentTitle;
			ContentText = contentText;
			ContentIntent = contentIntent;
		}
	}

	[Flags]
	public enum NotificationFlags
	{
		OngoingEvent = 2,
		NoClear = 32
	}

	public class NotificationManager : Java.Lang.Object
	{
		readonly SortedDictionary<int, Notification> _shown = new SortedDictionary<int, Notification> ();

		internal NotificationManager () { }

		public void Notify (int id, Notification notification)
		{
			lock (_shown)
				_shown [id] = notification;
		}

		/// <summary>
		/// Android's NotificationManager.Cancel is public; here it is internal.
		/// </summary>
		internal void Cancel (int id)
		{
			lock (_shown)
				_shown.Remove (id);
		}

		public void CancelAll ()
		{
			lock (_shown)
				_shown.Clear ();
		}

		internal IReadOnlyList<Notification> Shown {
			get { lock (_shown) return _shown.Values.ToList (); }
		}
	}

	public sealed class PendingIntent : Java.Lang.Object
	{
		PendingIntent (Intent intent) { Intent = intent; }

		internal Intent Intent { get; }

		/// <summary>
		/// Ignores requestCode and flags and always makes a new PendingIntent; Android reuses a
		/// matching one, and UpdateCurrent replaces that one's extras.
		/// </summary>
		public static PendingIntent GetActivity (Context context, int requestCode, Intent intent, PendingIntentFlags flags) => new PendingIntent (new Intent (intent));
	}

	[Flags]
	public enum PendingIntentFlags
	{
		UpdateCurrent = 0x08000000
	}
}
