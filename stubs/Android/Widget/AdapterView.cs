// Stand-in for Android.Widget.AdapterView and AdapterView<T> of Mono.Android: a view whose rows come from an adapter; item clicks and selections.
using System;
using System.Threading;
using Android.Content;
using Android.Views;

namespace Android.Widget
{
	public abstract class AdapterView : ViewGroup
	{
		public const int InvalidPosition = -1;

		View emptyView;
		SynchronizationContext uiContext;

		protected AdapterView (Context context) : base (context)
		{
			uiContext = SynchronizationContext.Current;
		}

		public event EventHandler<ItemClickEventArgs> ItemClick;

		public event EventHandler<ItemSelectedEventArgs> ItemSelected;

		internal abstract IListAdapter RawAdapter { get; }

		/// <summary>
		/// Shown instead of this view while the adapter is empty: setting it, setting the adapter
		/// and the adapter's NotifyDataSetChanged show one and hide (Gone) the other.
		/// </summary>
		public View EmptyView {
			get { return emptyView; }
			set {
				emptyView = value;
				UpdateEmptyStatus ();
			}
		}

		public int Count => RawAdapter?.Count ?? 0;

		public int SelectedItemPosition { get; internal set; } = InvalidPosition;

		public Java.Lang.Object SelectedItem => GetItemAtPosition (SelectedItemPosition);

		public Java.Lang.Object GetItemAtPosition (int position)
		{
			var adapter = RawAdapter;
			return adapter == null || position < 0 || position >= adapter.Count ? null : adapter.GetItem (position);
		}

		public long GetItemIdAtPosition (int position)
		{
			var adapter = RawAdapter;
			return adapter == null || position < 0 || position >= adapter.Count ? long.MinValue : adapter.GetItemId (position);
		}

		/// <summary>Raises ItemClick; false when nothing listens.</summary>
		public virtual bool PerformItemClick (View view, int position, long id)
		{
			var handler = ItemClick;
			if (handler == null)
				return false;
			handler (this, new ItemClickEventArgs (this, view, position, id));
			return true;
		}

		public abstract void SetSelection (int position);

		internal void RaiseItemSelected (View view, int position, long id)
		{
			ItemSelected?.Invoke (this, new ItemSelectedEventArgs (this, view, position, id));
		}

		/// <summary>What the platform does when the adapter or its data changes.</summary>
		internal void CheckEmpty ()
		{
			if (emptyView != null)
				UpdateEmptyStatus ();
		}

		void UpdateEmptyStatus ()
		{
			var adapter = RawAdapter;
			bool empty = adapter == null || adapter.Count == 0;
			if (empty && emptyView != null) {
				emptyView.Visibility = ViewStates.Visible;
				Visibility = ViewStates.Gone;
			} else {
				if (emptyView != null)
					emptyView.Visibility = ViewStates.Gone;
				Visibility = ViewStates.Visible;
			}
		}

		/// <summary>Runs the action later on the thread that made the view (its looper), or now when it has none.</summary>
		internal void PostToUi (Action action)
		{
			var context = uiContext ?? (uiContext = SynchronizationContext.Current);
			if (context == null)
				action ();
			else
				context.Post (_ => action (), null);
		}

		public override void AddView (View child, int index, LayoutParams @params)
		{
			throw new NotSupportedException ("addView(View, int, LayoutParams) is not supported in AdapterView");
		}

		public override void RemoveView (View view)
		{
			throw new NotSupportedException ("removeView(View) is not supported in AdapterView");
		}

		public override void RemoveAllViews ()
		{
			throw new NotSupportedException ("removeAllViews() is not supported in AdapterView");
		}

		public class ItemClickEventArgs : EventArgs
		{
			public ItemClickEventArgs (AdapterView parent, View view, int position, long id)
			{
				Parent = parent;
				View = view;
				Position = position;
				Id = id;
			}

			public AdapterView Parent { get; }
			public View View { get; }
			public int Position { get; }
			public long Id { get; }
		}

		public class ItemSelectedEventArgs : EventArgs
		{
			public ItemSelectedEventArgs (AdapterView parent, View view, int position, long id)
			{
				Parent = parent;
				View = view;
				Position = position;
				Id = id;
			}

			public AdapterView Parent { get; }
			public View View { get; }
			public int Position { get; }
			public long Id { get; }
		}
	}

	public abstract class AdapterView<T> : AdapterView where T : class, IListAdapter
	{
		protected AdapterView (Context context) : base (context) { }

		public abstract T Adapter { get; set; }

		internal override IListAdapter RawAdapter => Adapter;
	}
}
