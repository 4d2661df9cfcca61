// Stand-in for Android.Content.Intent, IntentFilter and ActivityFlags of Mono.Android: an action, a target, flags, categories and extras.
using System;
using System.Collections.Generic;
using System.Linq;

namespace Android.Content
{
	public class Intent : Java.Lang.Object
	{
		public const string ActionMain = "android.intent.action.MAIN";
		public const string CategoryHome = "android.intent.category.HOME";

		readonly Dictionary<string, object> _extras = new Dictionary<string, object> ();
		readonly List<string> _categories = new List<string> ();

		public Intent () { }

		public Intent (string action) { Action = action; }

		public Intent (Context packageContext, Type type) { Component = type; }

		public Intent (Intent o)
		{
			Action = o.Action;
			Component = o.Component;
			Flags = o.Flags;
			_categories.AddRange (o._categories);
			foreach (var pair in o._extras)
				_extras [pair.Key] = pair.Value is string[] array ? (string[])array.Clone () : pair.Value;
		}

		public string Action { get; private set; }

		// The class this intent names (its component), or null.
		internal Type Component { get; private set; }

		internal ActivityFlags Flags { get; private set; }

		public Intent SetAction (string action) { Action = action; return this; }

		public Intent SetFlags (ActivityFlags flags) { Flags = flags; return this; }

		public Intent AddFlags (ActivityFlags flags) { Flags |= flags; return this; }

		public Intent AddCategory (string category)
		{
			if (!_categories.Contains (category))
				_categories.Add (category);
			return this;
		}

		internal bool HasCategory (string category) => _categories.Contains (category);

		public Intent PutExtra (string name, string value) { _extras [name] = value; return this; }
		public Intent PutExtra (string name, int value) { _extras [name] = value; return this; }
		public Intent PutExtra (string name, bool value) { _extras [name] = value; return this; }
		public Intent PutExtra (string name, Android.OS.IParcelable value) { _extras [name] = value; return this; }
		public Intent PutExtra (string name, string[] value) { _extras [name] = value; return this; }

		public bool HasExtra (string name) => _extras.ContainsKey (name);

		// As on Android, an extra of another type reads as the default.
		public string GetStringExtra (string name) => _extras.TryGetValue (name, out var v) ? v as string : null;
		public int GetIntExtra (string name, int defaultValue) => _extras.TryGetValue (name, out var v) && v is int i ? i : defaultValue;
		public bool GetBooleanExtra (string name, bool defaultValue) => _extras.TryGetValue (name, out var v) && v is bool b ? b : defaultValue;
		public Java.Lang.Object GetParcelableExtra (string name) => _extras.TryGetValue (name, out var v) ? v as Java.Lang.Object : null;
		public string[] GetStringArrayExtra (string name) => _extras.TryGetValue (name, out var v) ? v as string[] : null;

		/// <summary>
		/// Android prints flg= in hex and cmp= as package/class; here flags print as enum names and
		/// the component as the bare type name.
		/// </summary>
		public override string ToString ()
		{
			var parts = new List<string> ();
			if (Action != null) parts.Add ("act=" + Action);
			if (_categories.Count > 0) parts.Add ("cat=[" + string.Join (",", _categories) + "]");
			if (Flags != 0) parts.Add ("flg=" + Flags);
			if (Component != null) parts.Add ("cmp=" + Component.Name);
			if (_extras.Count > 0) parts.Add ("(has extras)");
			return "Intent { " + string.Join (" ", parts) + " }";
		}
	}

	public class IntentFilter : Java.Lang.Object
	{
		readonly List<string> _actions = new List<string> ();

		public IntentFilter (string action) { _actions.Add (action); }

		/// <summary>
		/// Matches by action alone; Android's filter also rejects an intent that carries any
		/// category the filter lacks, and this filter holds no categories.
		/// </summary>
		internal bool Matches (Intent intent) => intent?.Action != null && _actions.Contains (intent.Action);
	}

	[Flags]
	public enum ActivityFlags
	{
		ReorderToFront = 0x00020000,
		ClearTop = 0x04000000,
		NewTask = 0x10000000
	}
}
