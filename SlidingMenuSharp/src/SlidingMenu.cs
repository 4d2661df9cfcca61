// Sliding-menu library: a view that holds the menu (behind) view and slides it in over the screen.
using Android.Content;
using Android.Views;
using Android.Widget;

namespace SlidingMenuSharp
{
	public class SlidingMenu : FrameLayout
	{
		View _menu;

		public SlidingMenu (Context context) : base (context) { }

		// The behind view; FindViewById looks in it.
		public View Menu {
			get { return _menu; }
			set {
				if (_menu != null)
					RemoveView (_menu);
				_menu = value;
				if (_menu != null)
					AddView (_menu);
			}
		}

		public bool IsMenuShowing { get; private set; }

		// Whether a swipe may open or close the menu; Toggle and ShowMenu still work.
		public bool IsSlidingEnabled { get; set; } = true;

		public int ShadowDrawableRes { get; set; }

		public int ShadowWidthRes { get; set; }

		public int BehindOffsetRes { get; set; }

		public float FadeDegree { get; set; }

		public TouchMode TouchModeAbove { get; set; } = TouchMode.Margin;

		public void ShowMenu ()
		{
			IsMenuShowing = true;
		}

		void ShowContent ()
		{
			IsMenuShowing = false;
		}

		public void Toggle ()
		{
			if (IsMenuShowing)
				ShowContent ();
			else
				ShowMenu ();
		}
	}

	public enum TouchMode
	{
		Margin = 0,
		Fullscreen = 1,
		None = 2
	}
}
