// Stand-in for Java.Lang.Object of Mono.Android: the base of every bound Java type.
// As in Xamarin, Dispose releases no state the app still uses.
using System;
using Android.Runtime;

namespace Java.Lang
{
	public class Object : IDisposable
	{
		public Object () { }
		public Object (IntPtr handle, JniHandleOwnership transfer) { }

		public IntPtr Handle => IntPtr.Zero;

		// The Java class of this object; only its class loader is read.
		public Class Class => Class.Of (GetType ());

		public void Dispose ()
		{
			Dispose (true);
			GC.SuppressFinalize (this);
		}

		protected virtual void Dispose (bool disposing) { }

		public static explicit operator string (Object value) => value?.ToString ();
	}
}
