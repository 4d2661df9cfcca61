// Stand-in for Android.Widget.FrameLayout, LinearLayout, RelativeLayout (+LayoutParams) and TableRow of Mono.Android: view groups; nothing is measured.
using Android.Content;
using Android.Util;
using Android.Views;

namespace Android.Widget
{
	/// <summary>
	/// Each group adds only constructors to ViewGroup, so children are kept in order and none is
	/// arranged.
	/// </summary>
	public class FrameLayout : ViewGroup
	{
		public FrameLayout (Context context) : base (context) { }

		public FrameLayout (Context context, IAttributeSet attrs) : base (context, attrs) { }

		public FrameLayout (Context context, IAttributeSet attrs, int defStyle) : base (context, attrs, defStyle) { }
	}

	public class LinearLayout : ViewGroup
	{
		public LinearLayout (Context context) : base (context) { }
	}

	public class TableRow : LinearLayout
	{
		public TableRow (Context context) : base (context) { }
	}

	public class RelativeLayout : ViewGroup
	{
		public RelativeLayout (Context context) : base (context) { }

		public new class LayoutParams : ViewGroup.MarginLayoutParams
		{
			public LayoutParams (int w, int h) : base (w, h) { }
		}
	}
}
