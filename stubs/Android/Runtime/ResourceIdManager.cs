// Stand-in for Android.Runtime.ResourceIdManager of Mono.Android: copies the app's resource ids into its libraries once.
using System.Reflection;
using System.Threading;
using Android.Content.Res;

namespace Android.Runtime
{
	public static class ResourceIdManager
	{
		static int _state; // 0 not done, 1 running or done

		// Calls the app Resource class's static UpdateIdValues(). The designers' static
		// constructors call this again while it runs; those calls return at once.
		public static void UpdateIdValues ()
		{
			if (Interlocked.CompareExchange (ref _state, 1, 0) != 0)
				return;
			var resource = AppResources.ResourceClass;
			var method = resource?.GetMethod ("UpdateIdValues", BindingFlags.Public | BindingFlags.Static, null, System.Type.EmptyTypes, null);
			if (method == null) {
				Interlocked.Exchange (ref _state, 0); // app not loaded yet: try again later
				return;
			}
			method.Invoke (null, null);
		}
	}
}
