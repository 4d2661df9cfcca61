// Sliding-menu library: activities whose screen has a sliding menu behind it (the Menu key toggles it).
using Android.App;
using Android.OS;
using Android.Views;

namespace SlidingMenuSharp.App
{
	/// <summary>
	/// SlidingMenu is created only in OnCreate, so a subclass must call base.OnCreate before
	/// SetBehindContentView, which otherwise dereferences null.
	/// </summary>
	public class SlidingActivity : Activity
	{
		public SlidingMenu SlidingMenu { get; private set; }

		protected override void OnCreate (Bundle savedInstanceState)
		{
			base.OnCreate (savedInstanceState);
			SlidingMenu = new SlidingMenu (this);
		}

		public void SetBehindContentView (int layoutResID)
		{
			// Setting Menu removes any earlier menu view first, so a second call replaces the menu
			// rather than adding another.
			SlidingMenu.Menu = LayoutInflater.Inflate (layoutResID, null);
		}

		// Views of the menu are found too.
		public override View FindViewById (int id)
		{
			// If the content holds a view with the id, the menu is not searched.
			return base.FindViewById (id) ?? SlidingMenu?.FindViewById (id);
		}

		public override bool OnKeyUp (Keycode keyCode, KeyEvent e)
		{
			// Before OnCreate has run, the key falls through to the base, which in Activity
			// returns false.
			if (keyCode == Keycode.Menu && SlidingMenu != null) {
				SlidingMenu.Toggle ();
				return true;
			}
			return base.OnKeyUp (keyCode, e);
		}
	}

	/// <summary>
	/// The same members as SlidingActivity over a ListActivity base, kept equal to it member for
	/// member.
	/// </summary>
	public class SlidingListActivity : ListActivity
	{
		public SlidingMenu SlidingMenu { get; private set; }

		protected override void OnCreate (Bundle savedInstanceState)
		{
			base.OnCreate (savedInstanceState);
			SlidingMenu = new SlidingMenu (this);
		}

		public void SetBehindContentView (int layoutResID)
		{
			SlidingMenu.Menu = LayoutInflater.Inflate (layoutResID, null);
		}

		public override View FindViewById (int id)
		{
			return base.FindViewById (id) ?? SlidingMenu?.FindViewById (id);
		}

		public override bool OnKeyUp (Keycode keyCode, KeyEvent e)
		{
			if (keyCode == Keycode.Menu && SlidingMenu != null) {
				SlidingMenu.Toggle ();
				return true;
			}
			return base.OnKeyUp (keyCode, e);
		}
	}
}
