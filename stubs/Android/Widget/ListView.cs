// Stand-in for Android.Widget.AbsListView and ListView of Mono.Android: shows a window of adapter rows as its children and reports scrolling.
using System;
using System.Collections.Generic;
using Android.Content;
using Android.Views;

namespace Android.Widget
{
	public abstract class AbsListView : AdapterView<IListAdapter>
	{
		/// <summary>Rows that fit on the device's screen.</summary>
		public const int VisibleRowCount = 10;

		IListAdapter adapter;
		bool layoutNeeded;
		bool layoutPosted;
		int firstVisible;

		protected AbsListView (Context context) : base (context) { }

		public event EventHandler<ScrollEventArgs> Scroll;

		/// <summary>Setting it shows the first rows: they are bound (GetView) in a layout pass posted to the looper, as on Android.</summary>
		public override IListAdapter Adapter {
			get { return adapter; }
			set {
				if (adapter is BaseAdapter oldAdapter)
					oldAdapter.DataSetChanged -= OnDataSetChanged;
				adapter = value;
				if (adapter is BaseAdapter newAdapter)
					newAdapter.DataSetChanged += OnDataSetChanged;
				firstVisible = 0;
				CheckEmpty ();
				RequestLayout ();
			}
		}

		public int FirstVisiblePosition => firstVisible;

		public int LastVisiblePosition => firstVisible + ChildCount - 1;

		/// <summary>Scrolls so that the row at position is the first shown (as far as the list allows), then reports Scroll.</summary>
		public override void SetSelection (int position)
		{
			firstVisible = position;
			LayoutChildren ();
		}

		/// <summary>
		/// The user taps the row at position: the list first scrolls to it when it is not shown,
		/// then ItemClick is raised with the row's view and id. False when no such row or no listener.
		/// </summary>
		public bool TapItem (int position)
		{
			if (adapter == null || position < 0 || position >= adapter.Count)
				return false;
			if (layoutNeeded)
				LayoutChildren ();
			if (position < firstVisible || position >= firstVisible + ChildCount)
				SetSelection (position);
			return PerformItemClick (GetChildAt (position - firstVisible), position, adapter.GetItemId (position));
		}

		void OnDataSetChanged (object sender, EventArgs e)
		{
			CheckEmpty ();
			RequestLayout ();
		}

		void RequestLayout ()
		{
			layoutNeeded = true;
			if (layoutPosted)
				return;
			layoutPosted = true;
			PostToUi (() => {
				layoutPosted = false;
				if (layoutNeeded)
					LayoutChildren ();
			});
		}

		/// <summary>
		/// Binds the shown rows through the adapter's GetView, handing back the old rows to be
		/// reused as Android does, then reports Scroll.
		/// </summary>
		void LayoutChildren ()
		{
			layoutNeeded = false;
			var scrap = new List<View> (ChildrenSnapshot ());
			RemoveAllViewsInternal ();
			int count = adapter?.Count ?? 0;
			if (firstVisible > count - VisibleRowCount)
				firstVisible = count - VisibleRowCount;
			if (firstVisible < 0)
				firstVisible = 0;
			int end = Math.Min (count, firstVisible + VisibleRowCount);
			for (int position = firstVisible; position < end; position++) {
				View convertView = null;
				if (scrap.Count > 0) {
					convertView = scrap[0];
					scrap.RemoveAt (0);
				}
				var row = adapter.GetView (position, convertView, this);
				if (row == null)
					continue;
				row.ParentGroup?.RemoveViewInternal (row);
				AddViewInternal (row, -1);
			}
			Scroll?.Invoke (this, new ScrollEventArgs (this, firstVisible, end - firstVisible, count));
		}

		public class ScrollEventArgs : EventArgs
		{
			public ScrollEventArgs (AbsListView view, int firstVisibleItem, int visibleItemCount, int totalItemCount)
			{
				View = view;
				FirstVisibleItem = firstVisibleItem;
				VisibleItemCount = visibleItemCount;
				TotalItemCount = totalItemCount;
			}

			public AbsListView View { get; }
			public int FirstVisibleItem { get; }
			public int VisibleItemCount { get; }
			public int TotalItemCount { get; }
		}
	}

	public class ListView : AbsListView
	{
		public ListView (Context context) : base (context) { }
	}
}
