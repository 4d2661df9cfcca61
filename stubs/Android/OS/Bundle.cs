// Stand-in for Android.OS.Bundle of Mono.Android: a map of saved values.
using System.Collections.Generic;

namespace Android.OS
{
	public sealed class Bundle : Java.Lang.Object
	{
		readonly Dictionary<string, object> _values = new Dictionary<string, object> ();

		public void PutParcelable (string key, IParcelable value) => _values [key] = value;
		public Java.Lang.Object GetParcelable (string key) => _values.TryGetValue (key, out var v) ? v as Java.Lang.Object : null;

		public void PutInt (string key, int value) => _values [key] = value;
		public int GetInt (string key, int defaultValue) => _values.TryGetValue (key, out var v) && v is int i ? i : defaultValue;

		public void PutBoolean (string key, bool value) => _values [key] = value;
		public bool GetBoolean (string key, bool defaultValue) => _values.TryGetValue (key, out var v) && v is bool b ? b : defaultValue;
	}
}
