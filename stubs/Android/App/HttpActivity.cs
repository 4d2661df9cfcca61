// Part of the Android stand-in: counts the HTTP requests in flight (from the runtime's HttpClient diagnostics) so the device knows when the app is idle.
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Threading;

namespace Android.App
{
	internal static class HttpActivity
	{
		const string ListenerName = "HttpHandlerDiagnosticListener";
		static int inFlight;
		static int started;

		internal static int InFlight => Volatile.Read (ref inFlight);

		internal static void Start ()
		{
			if (Interlocked.Exchange (ref started, 1) == 0)
				DiagnosticListener.AllListeners.Subscribe (new ListenerObserver ());
		}

		sealed class ListenerObserver : IObserver<DiagnosticListener>
		{
			public void OnNext (DiagnosticListener listener)
			{
				if (listener.Name == ListenerName)
					listener.Subscribe (new EventObserver (), (name, a, b) => true);
			}
			public void OnError (Exception error) { }
			public void OnCompleted () { }
		}

		sealed class EventObserver : IObserver<KeyValuePair<string, object>>
		{
			public void OnNext (KeyValuePair<string, object> e)
			{
				if (e.Key == "System.Net.Http.HttpRequestOut.Start")
					Interlocked.Increment (ref inFlight);
				else if (e.Key == "System.Net.Http.HttpRequestOut.Stop")
					Interlocked.Decrement (ref inFlight);
			}
			public void OnError (Exception error) { }
			public void OnCompleted () { }
		}
	}
}
