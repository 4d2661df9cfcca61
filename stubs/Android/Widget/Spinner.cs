// Stand-in for Android.Widget.Spinner of Mono.Android: a drop-down of adapter items with one selected item.
using System;
using Android.Content;
using Android.Views;

namespace Android.Widget
{
	public class Spinner : AdapterView<IListAdapter>
	{
		IListAdapter adapter;
		int notifiedPosition = InvalidPosition;

		public Spinner (Context context) : base (context) { }

		/// <summary>Setting it selects the first item; ItemSelected reports it later on the looper, as on Android.</summary>
		public override IListAdapter Adapter {
			get { return adapter; }
			set {
				if (adapter is BaseAdapter oldAdapter)
					oldAdapter.DataSetChanged -= OnDataSetChanged;
				adapter = value;
				if (adapter is BaseAdapter newAdapter)
					newAdapter.DataSetChanged += OnDataSetChanged;
				notifiedPosition = InvalidPosition;
				SelectedItemPosition = Count > 0 ? 0 : InvalidPosition;
				CheckEmpty ();
				PostToUi (NotifyIfChanged);
			}
		}

		/// <summary>Selects the item at position (the user's pick) and raises ItemSelected when the selection changed.</summary>
		public override void SetSelection (int position)
		{
			if (position < 0 || position >= Count)
				return;
			SelectedItemPosition = position;
			NotifyIfChanged ();
		}

		void OnDataSetChanged (object sender, EventArgs e)
		{
			if (SelectedItemPosition >= Count)
				SelectedItemPosition = Count - 1;
			if (SelectedItemPosition < 0 && Count > 0)
				SelectedItemPosition = 0;
			CheckEmpty ();
			PostToUi (NotifyIfChanged);
		}

		void NotifyIfChanged ()
		{
			int position = SelectedItemPosition;
			if (position == notifiedPosition || position < 0 || adapter == null || position >= adapter.Count)
				return;
			notifiedPosition = position;
			var view = adapter.GetView (position, null, this);
			RaiseItemSelected (view, position, adapter.GetItemId (position));
		}
	}
}
