// Stand-in for Android.OS.Handler, HandlerThread and Message of Mono.Android: messages and actions run on a looper's thread.
using System;

namespace Android.OS
{
	public class Handler : Java.Lang.Object
	{
		readonly Looper _looper;

		public Handler (Looper looper)
		{
			_looper = looper ?? throw new ArgumentNullException (nameof (looper));
		}

		public virtual void HandleMessage (Message msg) { }

		public Message ObtainMessage () => new Message { Target = this };

		public bool SendMessage (Message msg)
		{
			msg.Target = this;
			return _looper.Post (() => HandleMessage (msg));
		}

		public bool Post (Action action) => _looper.Post (action);
	}

	public sealed class Message : Java.Lang.Object
	{
		public int Arg1 { get; set; }
		public Java.Lang.Object Obj { get; set; }
		internal Handler Target { get; set; }
	}

	public class HandlerThread : Java.Lang.Object
	{
		readonly string _name;
		Looper _looper;

		public HandlerThread (string name) { _name = name; }

		public void Start ()
		{
			// A second Start throws InvalidOperationException here, while Android's Thread.start
			// throws IllegalThreadStateException instead.
			if (_looper != null)
				throw new InvalidOperationException ("Thread already started.");
			_looper = Looper.StartThread (_name, false);
		}

		// Null before Start, as on Android.
		public Looper Looper => _looper;
	}
}
