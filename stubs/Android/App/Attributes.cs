// Stand-in for the manifest attributes of Mono.Android (Android.App.ActivityAttribute, ServiceAttribute, ApplicationAttribute).
using System;
using Android.Content.PM;
using Android.Views;

namespace Android.App
{
	/// <summary>
	/// Mono.Android's attributes also have Label, Exported and others; here only a few remain, and
	/// ServiceAttribute has none.
	/// </summary>
	[AttributeUsage (AttributeTargets.Class, AllowMultiple = false, Inherited = false)]
	public sealed class ActivityAttribute : Attribute
	{
		public string Theme { get; set; }
		public string Icon { get; set; }
		public bool MainLauncher { get; set; }
		public bool ClearTaskOnLaunch { get; set; }
		public bool NoHistory { get; set; }
		public bool AlwaysRetainTaskState { get; set; }
		public ScreenOrientation ScreenOrientation { get; set; }
		public LaunchMode LaunchMode { get; set; }
		public SoftInput WindowSoftInputMode { get; set; }
	}

	[AttributeUsage (AttributeTargets.Class, AllowMultiple = false, Inherited = false)]
	public sealed class ServiceAttribute : Attribute
	{
	}

	[AttributeUsage (AttributeTargets.Class, AllowMultiple = false, Inherited = false)]
	public sealed class ApplicationAttribute : Attribute
	{
		public string Icon { get; set; }
		public string Name { get; set; }
	}
}
