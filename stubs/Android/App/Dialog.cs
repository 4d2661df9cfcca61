// Stand-in for Android.App.Dialog, AlertDialog (+Builder) and ProgressDialog of Mono.Android: windows over an activity that keep their title, message, buttons and view for the device screen.
using System;
using Android.Content;
using Android.OS;
using Android.Views;

namespace Android.App
{
	public class Dialog : Java.Lang.Object
	{
		bool _created; // shown once: later Show calls only make it visible again, as on Android
		bool _visible;

		public Dialog (Context context) { Context = context; }

		public Context Context { get; }

		public string Title { get; private set; }

		// The view the dialog shows (an alert dialog's SetView).
		public View ContentView { get; internal set; }

		public bool Cancelable { get; private set; } = true;

		// Raised (on the main looper) when the dialog is first shown.
		public event EventHandler ShowEvent;

		public bool IsShowing => _created && _visible;

		public void SetTitle (string title) => Title = title;

		public void SetCancelable (bool flag) => Cancelable = flag;

		public void Show ()
		{
			_visible = true;
			if (_created)
				return;
			_created = true;
			AndroidDevice.DialogShown (this);
			Looper.MainLooper.Post (() => ShowEvent?.Invoke (this, EventArgs.Empty));
		}

		// Hides the window but keeps the dialog; Show makes it visible again.
		public void Hide () => _visible = false;

		public void Dismiss ()
		{
			if (!_created)
				return;
			_created = false;
			_visible = false;
			AndroidDevice.DialogDismissed (this);
		}

		public T FindViewById<T> (int id) where T : View => ContentView?.FindViewById<T> (id);
	}

	public class AlertDialog : Dialog
	{
		EventHandler<DialogClickEventArgs> _positive, _negative;

		protected AlertDialog (Context context) : base (context) { }

		public string Message { get; private set; }

		public string PositiveButtonText { get; private set; }

		public string NegativeButtonText { get; private set; }

		public virtual void SetMessage (string message) => Message = message;

		// Presses a button: its handler runs, then the dialog closes. False when the dialog has no such button.
		public bool PerformButtonClick (DialogButtonType which)
		{
			var text = which == DialogButtonType.Positive ? PositiveButtonText : NegativeButtonText;
			if (text == null || !IsShowing)
				return false;
			var handler = which == DialogButtonType.Positive ? _positive : _negative;
			handler?.Invoke (this, new DialogClickEventArgs ((int)which));
			Dismiss ();
			return true;
		}

		public class Builder : Java.Lang.Object
		{
			readonly Context _context;
			string _title, _message, _positiveText, _negativeText;
			EventHandler<DialogClickEventArgs> _positive, _negative;
			bool _cancelable = true;
			View _view;

			public Builder (Context context) { _context = context; }

			public Builder SetTitle (string title) { _title = title; return this; }

			public Builder SetMessage (string message) { _message = message; return this; }

			public Builder SetCancelable (bool cancelable) { _cancelable = cancelable; return this; }

			// Only changes the colours of the window; kept for the caller's sake.
			public Builder SetInverseBackgroundForced (bool useInverseBackground) => this;

			public Builder SetView (View view) { _view = view; return this; }

			public Builder SetPositiveButton (string text, EventHandler<DialogClickEventArgs> handler)
			{
				_positiveText = text;
				_positive = handler;
				return this;
			}

			public Builder SetNegativeButton (string text, EventHandler<DialogClickEventArgs> handler)
			{
				_negativeText = text;
				_negative = handler;
				return this;
			}

			public AlertDialog Create ()
			{
				var dialog = new AlertDialog (_context) {
					ContentView = _view,
					PositiveButtonText = _positiveText,
					NegativeButtonText = _negativeText,
					_positive = _positive,
					_negative = _negative,
				};
				dialog.SetTitle (_title);
				dialog.SetMessage (_message);
				dialog.SetCancelable (_cancelable);
				return dialog;
			}

			public AlertDialog Show ()
			{
				var dialog = Create ();
				dialog.Show ();
				return dialog;
			}
		}
	}

	public class ProgressDialog : AlertDialog
	{
		public ProgressDialog (Context context) : base (context) { }

		// As on Android, a dialog shown this way cannot be cancelled.
		public static ProgressDialog Show (Context context, string title, string message, bool indeterminate)
		{
			var dialog = new ProgressDialog (context);
			dialog.SetTitle (title);
			dialog.SetMessage (message);
			dialog.SetCancelable (false);
			dialog.Show ();
			return dialog;
		}
	}
}
