// Stand-in for Android.App.Service of Mono.Android: a started service the device creates once and hands each start intent.
using Android.Content;
using Android.OS;

namespace Android.App
{
	public abstract class Service : Context
	{
		int? _foregroundId;

		protected Service () { }

		public Application Application { get; internal set; }

		// The start id of the latest StartService call.
		internal int LastStartId { get; set; }

		public virtual void OnCreate () { }

		public virtual StartCommandResult OnStartCommand (Intent intent, StartCommandFlags flags, int startId) => StartCommandResult.Sticky;

		public abstract IBinder OnBind (Intent intent);

		public virtual void OnDestroy () { }

		// As on Android, the notification is shown while the service is in the foreground.
		public void StartForeground (int id, Notification notification)
		{
			_foregroundId = id;
			AndroidDevice.Notifier.Notify (id, notification);
		}

		public void StopForeground (bool removeNotification)
		{
			if (removeNotification && _foregroundId.HasValue)
				AndroidDevice.Notifier.Cancel (_foregroundId.Value);
			_foregroundId = null;
		}

		// Stops the service only when startId is the latest start request.
		public bool StopSelfResult (int startId) => AndroidDevice.StopService (this, startId);

		internal void OnStopped () => StopForeground (true);
	}
}
