// Stand-in for Android.Widget.IListAdapter, BaseAdapter and ArrayAdapter<T> of Mono.Android: the rows a list or spinner shows.
using System;
using System.Collections.Generic;
using Android.Content;
using Android.Views;

namespace Android.Widget
{
	public interface IListAdapter : IDisposable
	{
		int Count { get; }
		Java.Lang.Object GetItem (int position);
		long GetItemId (int position);
		View GetView (int position, View convertView, ViewGroup parent);
		bool HasStableIds { get; }
		int ViewTypeCount { get; }
	}

	public abstract class BaseAdapter : Java.Lang.Object, IListAdapter
	{
		/// <summary>Raised by NotifyDataSetChanged; the list showing the adapter listens.</summary>
		internal event EventHandler DataSetChanged;

		public abstract int Count { get; }

		public abstract Java.Lang.Object GetItem (int position);

		public abstract long GetItemId (int position);

		public abstract View GetView (int position, View convertView, ViewGroup parent);

		public virtual bool HasStableIds => false;

		public virtual int ViewTypeCount => 1;

		public virtual void NotifyDataSetChanged ()
		{
			DataSetChanged?.Invoke (this, EventArgs.Empty);
		}
	}

	/// <summary>Shows each item's text in a row inflated from a layout whose root is a TextView.</summary>
	public class ArrayAdapter<T> : BaseAdapter
	{
		readonly Context context;
		readonly int resource;
		readonly List<T> objects;

		public ArrayAdapter (Context context, int textViewResourceId, IList<T> objects)
		{
			this.context = context;
			resource = textViewResourceId;
			this.objects = new List<T> (objects);
		}

		public override int Count => objects.Count;

		/// <summary>The item as a Java object (a string becomes a Java.Lang.String).</summary>
		public override Java.Lang.Object GetItem (int position)
		{
			object item = objects[position];
			return item as Java.Lang.Object ?? (item == null ? null : new Java.Lang.String (item.ToString ()));
		}

		public override long GetItemId (int position) => position;

		public override View GetView (int position, View convertView, ViewGroup parent)
		{
			var view = convertView ?? LayoutInflater.From (context).Inflate (resource, parent, false);
			var text = view as TextView;
			if (text == null)
				throw new InvalidOperationException ("ArrayAdapter requires the resource ID to be a TextView");
			object item = objects[position];
			text.Text = item?.ToString () ?? string.Empty;
			return view;
		}
	}
}
