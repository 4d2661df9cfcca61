// Part of the Android stand-in: the device itself (app start, activity stack, services, dialogs, notifications, network), with the static entry the device console drives.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Threading;
using Android.Content;
using Android.Content.Res;
using Android.Net;
using Android.Net.Wifi;
using Android.OS;
using Android.Runtime;
using Android.Telephony;
using Android.Views;
using Android.Views.InputMethods;

namespace Android.App
{
	public static class AndroidDevice
	{
		internal const string ConnectivityAction = "android.net.conn.CONNECTIVITY_CHANGE";

		static readonly object gate = new object ();
		static readonly List<Activity> stack = new List<Activity> ();          // bottom .. top
		static readonly Dictionary<Type, Service> services = new Dictionary<Type, Service> ();
		static readonly List<Dialog> dialogs = new List<Dialog> ();              // shown, oldest first
		static readonly Lazy<Resources> resources = new Lazy<Resources> (() => new Resources ());
		static readonly Lazy<AssetManager> assets = new Lazy<AssetManager> (() => new AssetManager ());
		static readonly Lazy<string> androidId = new Lazy<string> (LoadAndroidId);
		static int startIds;

		internal static readonly BroadcastHub Broadcasts = new BroadcastHub ();
		internal static readonly NotificationManager Notifier = new NotificationManager ();
		internal static readonly ConnectivityManager Connectivity = new ConnectivityManager ();
		internal static readonly WifiManager Wifi = new WifiManager ();
		internal static readonly TelephonyManager Telephony = new TelephonyManager ();
		internal static readonly ContentResolver ContentResolver = new ContentResolver ();

		static AndroidDevice ()
		{
			HttpActivity.Start ();
		}

		// ---- what the device console uses ----

		public static Application Application { get; private set; }

		// The activity on the screen; null when the device shows home.
		public static Activity CurrentActivity {
			get { lock (gate) return IsHome ? null : stack.LastOrDefault (); }
		}

		// The app's activities, bottom first.
		public static IReadOnlyList<Activity> BackStack {
			get { lock (gate) return stack.ToList (); }
		}

		// The dialog on the screen (the last one shown that is still visible over the current activity).
		public static Dialog OpenDialog {
			get {
				var current = CurrentActivity;
				if (current == null)
					return null;
				lock (gate)
					return dialogs.LastOrDefault (d => d.IsShowing && (d.Context == current || !(d.Context is Activity)));
			}
		}

		public static IReadOnlyList<Notification> Notifications => Notifier.Shown;

		// True when the app has left the screen (home intent, or no activity left).
		public static bool IsHome { get; private set; } = true;

		public static bool IsNetworkOn { get; private set; } = true;

		// The exception that ended the app, if one did.
		public static Exception Crash { get; private set; }

		// The device's storage folder: the app's Personal folder (under HOME); Launch makes sure it exists.
		internal static string Folder => Environment.GetFolderPath (Environment.SpecialFolder.Personal, Environment.SpecialFolderOption.DoNotVerify);

		internal static string AndroidId => androidId.Value;

		internal static string WifiMacAddress => "02:00:00:00:00:00";

		// Starts the app as the launcher does: the [Application] class is created and its OnCreate run,
		// then the [Activity(MainLauncher = true)] activity is started. A second call brings the app back to the screen.
		public static void Launch (Assembly appAssembly = null)
		{
			var types = (appAssembly != null ? new[] { appAssembly } : AppDomain.CurrentDomain.GetAssemblies ())
				.Where (a => !a.IsDynamic)
				.SelectMany (a => { try { return a.GetTypes (); } catch (ReflectionTypeLoadException e) { return e.Types.Where (t => t != null); } })
				.ToList ();
			var appType = types.FirstOrDefault (t => typeof (Application).IsAssignableFrom (t) && t.GetCustomAttribute<ApplicationAttribute> () != null);
			var mainType = types.FirstOrDefault (t => typeof (Activity).IsAssignableFrom (t) && t.GetCustomAttribute<ActivityAttribute> ()?.MainLauncher == true);
			if (mainType == null)
				throw new InvalidOperationException ("No activity is marked MainLauncher.");

			System.IO.Directory.CreateDirectory (Folder);
			Looper.MainLooper.Send (() => {
				if (Application == null) {
					Broadcasts.Send (ConnectivityIntent (), true);
					try {
						Application = appType != null
							? (Application)Activator.CreateInstance (appType, IntPtr.Zero, JniHandleOwnership.DoNotTransfer)
							: null;
					} catch (TargetInvocationException e) {
						System.Runtime.ExceptionServices.ExceptionDispatchInfo.Capture (e.InnerException).Throw ();
					}
					Application?.OnCreate ();
				}
				Activity top;
				lock (gate)
					top = stack.LastOrDefault ();
				if (top != null) {
					IsHome = false;
					Resume (top);
				} else {
					Launch (new Intent (Application, mainType).SetAction (Intent.ActionMain));
				}
			});
		}

		// Switches the device's network; the sticky CONNECTIVITY_CHANGE broadcast is sent.
		public static void SetNetwork (bool on)
		{
			IsNetworkOn = on;
			Broadcasts.Send (ConnectivityIntent (), true);
		}

		// Queues an action on the main looper (where the console drives views).
		public static void Post (Action action) => Looper.MainLooper.Post (action);

		// The back key: cancels a cancelable open dialog, otherwise goes to the activity.
		public static void Back ()
		{
			Post (() => {
				var dialog = OpenDialog;
				if (dialog != null) {
					if (dialog.Cancelable)
						dialog.Dismiss ();
					return;
				}
				CurrentActivity?.OnBackPressed ();
			});
		}

		// The menu key.
		public static void Menu ()
		{
			Post (() => CurrentActivity?.OnKeyUp (Keycode.Menu, new KeyEvent (KeyEventActions.Up, Keycode.Menu)));
		}

		// Waits until the main looper (and the app's handler threads) have had nothing to do and no
		// web request has been in flight for a short settle time. False when the timeout passes first.
		public static bool WaitIdle (int timeoutMilliseconds = 15000)
		{
			const int settle = 300;
			var deadline = Environment.TickCount64 + timeoutMilliseconds;
			var quietSince = Environment.TickCount64;
			while (Environment.TickCount64 < deadline) {
				var now = Environment.TickCount64;
				if (Crash != null)
					return true;
				if (!Looper.AllIdle || HttpActivity.InFlight > 0)
					quietSince = now;
				else if (now - quietSince >= settle && now - Looper.LastWorkTicksOfAll >= settle)
					return true;
				Thread.Sleep (20);
			}
			return false;
		}

		// ---- the device's own work ----

		internal static Resources Resources => resources.Value;

		internal static AssetManager Assets => assets.Value;

		internal static void OnCrash (Exception e)
		{
			Crash = e;
			Console.Error.WriteLine ("FATAL EXCEPTION: main");
			Console.Error.WriteLine (e);
			Looper.MainLooper.Quit ();
		}

		internal static Java.Lang.Object GetSystemService (Context context, string name)
		{
			switch (name) {
			case Context.NotificationService: return Notifier;
			case Context.ConnectivityService: return Connectivity;
			case Context.WifiService: return Wifi;
			case Context.TelephonyService: return Telephony;
			case Context.LayoutInflaterService: return LayoutInflater.From (context);
			case Context.InputMethodService: return new InputMethodManager ();
			default: return null;
			}
		}

		static Intent ConnectivityIntent ()
		{
			var intent = new Intent (ConnectivityAction);
			if (!IsNetworkOn)
				intent.PutExtra ("noConnectivity", true);
			return intent;
		}

		static string LoadAndroidId ()
		{
			var path = System.IO.Path.Combine (Folder, ".android_id");
			try {
				var saved = System.IO.File.ReadAllText (path).Trim ();
				if (saved.Length > 0)
					return saved;
			} catch (System.IO.IOException) {
			}
			var bytes = new byte [8];
			System.Security.Cryptography.RandomNumberGenerator.Fill (bytes);
			var id = Convert.ToHexString (bytes).ToLowerInvariant ();
			System.IO.Directory.CreateDirectory (Folder);
			System.IO.File.WriteAllText (path, id);
			return id;
		}

		// ---- activities ----

		internal static void StartActivity (Context from, Intent intent)
		{
			var home = intent.Action == Intent.ActionMain && intent.HasCategory (Intent.CategoryHome);
			if (!home && intent.Component == null)
				throw new Java.Lang.Exception ("ActivityNotFoundException: No Activity found to handle " + intent);
			var copy = new Intent (intent);
			Post (() => {
				if (home)
					GoHome ();
				else
					Launch (copy);
			});
		}

		static void GoHome ()
		{
			Activity top;
			lock (gate)
				top = stack.LastOrDefault ();
			IsHome = true;
			if (top != null) {
				Pause (top);
				Leave (top);
			}
		}

		static void Launch (Intent intent)
		{
			var type = intent.Component;
			var attribute = type.GetCustomAttribute<ActivityAttribute> ();
			var wasHome = IsHome;
			IsHome = false;
			Activity top;
			int existing;
			lock (gate) {
				top = stack.LastOrDefault ();
				existing = stack.FindLastIndex (a => a.GetType () == type && !a.IsFinishing);
			}

			if (existing >= 0 && intent.Flags.HasFlag (ActivityFlags.ClearTop)) {
				Activity target;
				List<Activity> above;
				lock (gate) {
					target = stack [existing];
					above = stack.Skip (existing + 1).Reverse ().ToList ();
				}
				foreach (var activity in above)
					Destroy (activity, false);
				if (attribute?.LaunchMode == Android.Content.PM.LaunchMode.SingleTop) {
					Resume (target);
					return;
				}
				Destroy (target, false);
				lock (gate)
					top = stack.LastOrDefault ();
			} else if (existing >= 0 && intent.Flags.HasFlag (ActivityFlags.ReorderToFront)) {
				Activity target;
				lock (gate) {
					target = stack [existing];
					if (target != top) {
						stack.Remove (target);
						stack.Add (target);
					}
				}
				if (target != top && top != null)
					Pause (top);
				Resume (target);
				if (target != top && top != null && !wasHome)
					Leave (top);
				return;
			} else if (top != null && !top.IsFinishing && top.GetType () == type && attribute?.LaunchMode == Android.Content.PM.LaunchMode.SingleTop) {
				Resume (top);
				return;
			}

			var created = (Activity)Activator.CreateInstance (type);
			created.Application = Application;
			created.Intent = intent;
			if (top != null)
				Pause (top);
			lock (gate)
				stack.Add (created);
			created.State = ActivityState.Created;
			created.PerformCreate ();
			// An activity that finishes in OnCreate is never resumed; the one below stays.
			if (created.IsFinishing)
				return;
			Resume (created);
			if (top != null && !wasHome)
				Leave (top);
		}

		static void Resume (Activity activity)
		{
			if (activity.State == ActivityState.Resumed || activity.State == ActivityState.Destroyed)
				return;
			activity.State = ActivityState.Resumed;
			activity.PerformResume ();
			if (!activity.AttachedToWindow) {
				activity.AttachedToWindow = true;
				activity.OnAttachedToWindow ();
			}
		}

		static void Pause (Activity activity)
		{
			if (activity.State == ActivityState.Resumed)
				activity.State = ActivityState.Paused;
		}

		// The activity is no longer seen: a NoHistory one finishes, others save their state and stop.
		static void Leave (Activity activity)
		{
			if (activity.State == ActivityState.Destroyed || activity.State == ActivityState.Stopped)
				return;
			if (activity.GetType ().GetCustomAttribute<ActivityAttribute> ()?.NoHistory == true) {
				activity.IsFinishing = true;
				Destroy (activity);
				return;
			}
			if (!activity.IsFinishing)
				activity.PerformSaveInstanceState ();
			activity.State = ActivityState.Stopped;
		}

		internal static void FinishActivity (Activity activity)
		{
			if (activity.IsFinishing)
				return;
			activity.IsFinishing = true;
			Post (() => Destroy (activity));
		}

		// Takes the activity off the stack (the one below comes back, unless told not to) and destroys it.
		static void Destroy (Activity activity, bool resumeBelow = true)
		{
			if (activity.State == ActivityState.Destroyed)
				return;
			activity.IsFinishing = true;
			bool wasTop;
			Activity below;
			lock (gate) {
				wasTop = stack.LastOrDefault () == activity;
				stack.Remove (activity);
				below = stack.LastOrDefault ();
			}
			Pause (activity);
			if (wasTop) {
				if (below != null && !IsHome && resumeBelow)
					Resume (below);
				else if (below == null)
					IsHome = true;
			}
			List<Dialog> owned;
			lock (gate)
				owned = dialogs.Where (d => d.Context == activity).ToList ();
			foreach (var dialog in owned)
				dialog.Dismiss ();
			activity.State = ActivityState.Destroyed;
			if (activity.AttachedToWindow) {
				activity.AttachedToWindow = false;
				activity.OnDetachedFromWindow ();
			}
			activity.PerformDestroy ();
		}

		internal static void DialogShown (Dialog dialog)
		{
			lock (gate) {
				dialogs.Remove (dialog);
				dialogs.Add (dialog);
			}
		}

		internal static void DialogDismissed (Dialog dialog)
		{
			lock (gate)
				dialogs.Remove (dialog);
		}

		// ---- services ----

		internal static void StartService (Intent intent)
		{
			var type = intent.Component;
			if (type == null || !typeof (Service).IsAssignableFrom (type))
				throw new Java.Lang.Exception ("Service Intent must be explicit: " + intent);
			var copy = new Intent (intent);
			Post (() => {
				Service service;
				bool created = false;
				lock (gate) {
					if (!services.TryGetValue (type, out service)) {
						service = (Service)Activator.CreateInstance (type);
						service.Application = Application;
						services [type] = service;
						created = true;
					}
					service.LastStartId = ++startIds;
				}
				if (created)
					service.OnCreate ();
				service.OnStartCommand (copy, 0, service.LastStartId);
			});
		}

		internal static bool StopService (Service service, int startId)
		{
			lock (gate) {
				if (service.LastStartId != startId || !services.TryGetValue (service.GetType (), out var running) || running != service)
					return false;
				services.Remove (service.GetType ());
			}
			Post (() => {
				service.OnStopped ();
				service.OnDestroy ();
			});
			return true;
		}
	}
}
