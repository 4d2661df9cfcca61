// Stand-in for Android.OS.Build, BuildVersionCodes and WakeLockFlags of Mono.Android: what the device reports about itself.
using System;

namespace Android.OS
{
	public static class Build
	{
		public static string Model => "Stand-in Device";
		public static string Product => "standin_device";

		public static class VERSION
		{
			public static BuildVersionCodes SdkInt => BuildVersionCodes.M;
			public static string Release => "6.0.1";
		}
	}

	public enum BuildVersionCodes { M = 23 }

	[Flags]
	public enum WakeLockFlags { Partial = 1 }
}
