// Stand-in for Android.OS.Looper of Mono.Android: a thread that runs queued work in order; the main looper carries a SynchronizationContext.
using System;
using System.Collections.Generic;
using System.Threading;

namespace Android.OS
{
	public sealed class Looper : Java.Lang.Object
	{
		static readonly Lazy<Looper> main = new Lazy<Looper> (() => StartThread ("main", true));
		static readonly List<Looper> all = new List<Looper> ();

		readonly object _lock = new object ();
		readonly Queue<Action> _queue = new Queue<Action> ();
		bool _quit;
		bool _busy;
		Thread _thread;

		Looper () { }

		public static Looper MainLooper => main.Value;

		internal Thread Thread => _thread;

		internal bool IsCurrentThread => Thread.CurrentThread == _thread;

		// True when nothing is queued or running.
		internal bool IsIdle {
			get { lock (_lock) return _queue.Count == 0 && !_busy; }
		}

		internal long LastWorkTicks;

		// True when every looper (the main one and handler threads) has nothing queued or running.
		internal static bool AllIdle {
			get {
				lock (all) {
					foreach (var looper in all)
						if (!looper.IsIdle)
							return false;
				}
				return true;
			}
		}

		// When any looper last took or finished work.
		internal static long LastWorkTicksOfAll {
			get {
				long last = 0;
				lock (all) {
					foreach (var looper in all)
						last = Math.Max (last, Interlocked.Read (ref looper.LastWorkTicks));
				}
				return last;
			}
		}

		// As on Android, quitting drops the work still queued.
		public void Quit ()
		{
			lock (_lock) {
				_quit = true;
				_queue.Clear ();
				Monitor.PulseAll (_lock);
			}
		}

		internal bool Post (Action action)
		{
			lock (_lock) {
				if (_quit)
					return false;
				_queue.Enqueue (action);
				LastWorkTicks = Environment.TickCount64;
				Monitor.PulseAll (_lock);
			}
			return true;
		}

		// Runs the action on this looper and waits for it (at once when already on it).
		internal void Send (Action action)
		{
			if (IsCurrentThread) {
				action ();
				return;
			}
			System.Exception error = null;
			using (var done = new ManualResetEventSlim ()) {
				if (!Post (() => { try { action (); } catch (System.Exception e) { error = e; } finally { done.Set (); } }))
					throw new InvalidOperationException ("The looper has quit.");
				done.Wait ();
			}
			if (error != null)
				System.Runtime.ExceptionServices.ExceptionDispatchInfo.Capture (error).Throw ();
		}

		internal static Looper StartThread (string name, bool isMain)
		{
			var looper = new Looper ();
			lock (all)
				all.Add (looper);
			using (var ready = new ManualResetEventSlim ()) {
				var thread = new Thread (() => {
					looper._thread = Thread.CurrentThread;
					if (isMain)
						SynchronizationContext.SetSynchronizationContext (new LooperSynchronizationContext (looper));
					ready.Set ();
					looper.Loop ();
				}) { IsBackground = true, Name = name };
				thread.Start ();
				ready.Wait ();
			}
			return looper;
		}

		void Loop ()
		{
			while (true) {
				Action action;
				lock (_lock) {
					while (_queue.Count == 0 && !_quit)
						Monitor.Wait (_lock);
					if (_quit)
						return;
					action = _queue.Dequeue ();
					_busy = true;
				}
				try {
					action ();
				} catch (System.Exception e) {
					// As on Android, an exception that escapes the looper ends the app unless
					// the app's handler takes it.
					if (!Android.Runtime.AndroidEnvironment.Raise (e))
						Android.App.AndroidDevice.OnCrash (e);
				} finally {
					lock (_lock) {
						_busy = false;
						LastWorkTicks = Environment.TickCount64;
					}
				}
			}
		}

		sealed class LooperSynchronizationContext : SynchronizationContext
		{
			readonly Looper _looper;

			public LooperSynchronizationContext (Looper looper) { _looper = looper; }

			public override void Post (SendOrPostCallback d, object state) => _looper.Post (() => d (state));

			public override void Send (SendOrPostCallback d, object state) => _looper.Send (() => d (state));

			public override SynchronizationContext CreateCopy () => this;
		}
	}
}
