// Stand-in for Android.App.ListActivity of Mono.Android: an activity around the list with id @android:id/list, whose row taps go to OnListItemClick.
using Android.Views;
using Android.Widget;

namespace Android.App
{
	public class ListActivity : Activity
	{
		ListView _list;

		public ListActivity () { }

		public ListView ListView {
			get {
				EnsureList ();
				return _list;
			}
		}

		public IListAdapter ListAdapter {
			get => _list?.Adapter;
			set {
				EnsureList ();
				_list.Adapter = value;
			}
		}

		protected virtual void OnListItemClick (ListView l, View v, int position, long id) { }

		internal override void OnContentChanged ()
		{
			var list = ContentView?.FindViewById (Android.Resource.Id.List) as ListView;
			if (list == null)
				throw new Java.Lang.Exception ("Your content must have a ListView whose id attribute is 'android.R.id.list'");
			if (list == _list)
				return;
			_list = list;
			var empty = ContentView.FindViewById (Android.Resource.Id.Empty);
			if (empty != null)
				_list.EmptyView = empty;
			_list.ItemClick += (sender, e) => OnListItemClick (_list, e.View, e.Position, e.Id);
		}

		// With no content set, the activity shows a plain list (as Android does).
		void EnsureList ()
		{
			if (_list != null)
				return;
			SetContentView (new ListView (this) { Id = Android.Resource.Id.List });
		}
	}
}
