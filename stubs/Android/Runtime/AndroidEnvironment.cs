// Stand-in for Android.Runtime.AndroidEnvironment and RaiseThrowableEventArgs of Mono.Android: the hook for exceptions that reach the main looper.
using System;

namespace Android.Runtime
{
	public static class AndroidEnvironment
	{
		public static event EventHandler<RaiseThrowableEventArgs> UnhandledExceptionRaiser;

		// True when a handler marked the exception handled.
		internal static bool Raise (Exception exception)
		{
			var handlers = UnhandledExceptionRaiser;
			if (handlers == null)
				return false;
			var args = new RaiseThrowableEventArgs (exception);
			handlers (null, args);
			return args.Handled;
		}
	}

	public class RaiseThrowableEventArgs : EventArgs
	{
		public RaiseThrowableEventArgs (Exception e) { Exception = e; }
		public Exception Exception { get; }
		public bool Handled { get; set; }
	}

	public static class Extensions
	{
		// Xamarin's JavaCast: the same object seen as another Java type.
		public static TResult JavaCast<TResult> (this Java.Lang.Object instance) where TResult : class
		{
			if (instance == null)
				return null;
			if (instance is TResult result)
				return result;
			throw new InvalidCastException ($"Unable to convert instance of type '{instance.GetType ().FullName}' to type '{typeof (TResult).FullName}'.");
		}
	}
}
