// Stand-in for Android.App.Activity of Mono.Android: a screen the device creates, runs through its lifecycle and keeps on the back stack.
using System;
using System.Collections.Generic;
using Android.Content;
using Android.OS;
using Android.Views;

namespace Android.App
{
	public class Activity : Context
	{
		readonly Dictionary<int, Dialog> _dialogs = new Dictionary<int, Dialog> ();
		Window _window;

		public Activity () { }

		public Application Application { get; internal set; }

		public Intent Intent { get; set; }

		public Window Window => _window ?? (_window = new Window ());

		public LayoutInflater LayoutInflater => LayoutInflater.From (this);

		// The view set by SetContentView.
		public View ContentView { get; private set; }

		public View CurrentFocus => ContentView?.FindFocus ();

		public bool IsFinishing { get; internal set; }

		internal ActivityState State { get; set; }

		internal bool AttachedToWindow { get; set; }

		protected virtual void OnCreate (Bundle savedInstanceState) { }

		protected virtual void OnPostCreate (Bundle savedInstanceState) { }

		protected virtual void OnResume () { }

		protected virtual void OnDestroy () { }

		protected virtual void OnSaveInstanceState (Bundle outState) { }

		protected virtual void OnRestoreInstanceState (Bundle savedInstanceState) { }

		protected virtual Dialog OnCreateDialog (int id, Bundle args) => null;

		protected virtual void OnActivityResult (int requestCode, Result resultCode, Intent data) { }

		public virtual bool OnKeyUp (Keycode keyCode, KeyEvent e) => false;

		public virtual void OnBackPressed () => Finish ();

		public virtual void OnAttachedToWindow () { }

		public virtual void OnDetachedFromWindow () { }

		public virtual void SetContentView (int layoutResID)
		{
			SetContentView (LayoutInflater.From (this).Inflate (layoutResID, null));
		}

		public virtual void SetContentView (View view)
		{
			ContentView = view;
			OnContentChanged ();
		}

		internal virtual void OnContentChanged () { }

		public virtual View FindViewById (int id) => ContentView?.FindViewById (id);

		// As in Xamarin, a view of another type is an invalid cast.
		public T FindViewById<T> (int id) where T : View => View.As<T> (FindViewById (id), id);

		public void Finish () => AndroidDevice.FinishActivity (this);

		// Creates the dialog for this id once (OnCreateDialog) and shows it.
		public void ShowDialog (int id)
		{
			if (!_dialogs.TryGetValue (id, out var dialog)) {
				dialog = OnCreateDialog (id, null);
				if (dialog == null)
					throw new Java.Lang.Exception ("Activity#onCreateDialog did not create a dialog for id " + id);
				_dialogs [id] = dialog;
			}
			dialog.Show ();
		}

		// Runs at once on the main thread, otherwise queues it there.
		public void RunOnUiThread (Action action)
		{
			if (Looper.MainLooper.IsCurrentThread)
				action ();
			else
				Looper.MainLooper.Post (action);
		}

		// Lifecycle calls made by the device.
		internal void PerformCreate () { OnCreate (null); OnPostCreate (null); }
		internal void PerformResume () { OnResume (); }
		internal void PerformSaveInstanceState () => OnSaveInstanceState (new Bundle ());
		internal void PerformDestroy () => OnDestroy ();
	}

	internal enum ActivityState { Created, Resumed, Paused, Stopped, Destroyed }
}
