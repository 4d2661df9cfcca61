// Stand-in for Android.OS.Parcel, IParcelable, IParcelableCreator, IBinder and Binder of Mono.Android.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using Java.Interop;

namespace Android.OS
{
	public interface IParcelable
	{
		int DescribeContents ();
		void WriteToParcel (Parcel dest, ParcelableWriteFlags flags);
	}

	public interface IParcelableCreator
	{
		Java.Lang.Object CreateFromParcel (Parcel source);
		Java.Lang.Object[] NewArray (int size);
	}

	[Flags]
	public enum ParcelableWriteFlags { None = 0, ReturnValue = 1 }

	// Values are read back in the order they were written.
	public sealed class Parcel : Java.Lang.Object
	{
		readonly List<object> _values = new List<object> ();
		int _read;

		object Next () => _values [_read++];

		public void WriteInt (int value) => _values.Add (value);
		public void WriteString (string value) => _values.Add (value);
		public void WriteDouble (double value) => _values.Add (value);
		public void WriteFloat (float value) => _values.Add (value);

		public int ReadInt () => (int)Next ();
		public string ReadString () => (string)Next ();
		public double ReadDouble () => (double)Next ();
		public float ReadFloat () => (float)Next ();

		// Writes the object's class, then its own fields; null writes only a null class.
		public void WriteParcelable (IParcelable p, ParcelableWriteFlags flags)
		{
			_values.Add (p?.GetType ());
			p?.WriteToParcel (this, flags);
		}

		// Rebuilds the object through its class's CREATOR.
		public Java.Lang.Object ReadParcelable (Java.Lang.ClassLoader loader)
		{
			var type = (Type)Next ();
			if (type == null)
				return null;
			var creatorMethod = type.GetMethods (BindingFlags.Public | BindingFlags.Static)
				.FirstOrDefault (m => m.GetCustomAttribute<ExportFieldAttribute> ()?.Name == "CREATOR");
			if (creatorMethod == null)
				throw new Java.Lang.Exception ("BadParcelableException: no CREATOR on " + type.FullName);
			var creator = (IParcelableCreator)creatorMethod.Invoke (null, null);
			return creator.CreateFromParcel (this);
		}
	}

	public interface IBinder : IDisposable
	{
	}

	public class Binder : Java.Lang.Object, IBinder
	{
	}
}
