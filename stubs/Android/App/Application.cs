// Stand-in for Android.App.Application of Mono.Android: the app object, created once by the device before any activity.
using System;
using Android.Content;
using Android.Runtime;

namespace Android.App
{
	public class Application : Context
	{
		static Application current;

		public Application (IntPtr javaReference, JniHandleOwnership transfer)
		{
			current = this;
		}

		// The application context of the running app.
		public static Context Context => current;

		public override Context ApplicationContext => this;

		public virtual void OnCreate () { }
	}
}
