// Stand-in for Android.Views.View of Mono.Android: a view that holds its id, visibility, click handlers and focus.
using System;
using Android.Content;
using Android.Graphics;
using Android.Graphics.Drawables;
using Android.Util;
using Android.Views.Animations;

namespace Android.Views
{
	public class View : Java.Lang.Object
	{
		public const int NoId = -1;

		static Android.OS.IBinder windowToken;

		EventHandler click;
		bool focused;

		public View (Context context)
		{
			Context = context;
			Id = NoId;
		}

		public View (Context context, IAttributeSet attrs) : this (context) { }

		public View (Context context, IAttributeSet attrs, int defStyle) : this (context) { }

		public Context Context { get; }

		public int Id { get; set; }

		public ViewStates Visibility { get; set; }

		/// <summary>Set by the layout's android:clickable, and by adding a Click handler, as on Android.</summary>
		public bool Clickable { get; set; }

		/// <summary>android:contentDescription of the layout: what the view shows, for a reader of the screen.</summary>
		public string ContentDescription { get; set; }

		public Drawable Background { get; set; }

		public Animation Animation { get; private set; }

		public ViewGroup.LayoutParams LayoutParameters { get; set; }

		/// <summary>The group this view was added to; null for a root.</summary>
		internal ViewGroup ParentGroup { get; set; }

		public event EventHandler Click {
			add { click += value; Clickable = true; }
			remove { click -= value; }
		}

		/// <summary>Calls the Click handlers; false when there are none.</summary>
		public virtual bool PerformClick ()
		{
			var handler = click;
			if (handler == null)
				return false;
			handler (this, EventArgs.Empty);
			return true;
		}

		public virtual View FindViewById (int id)
		{
			return id == NoId ? null : FindViewTraversal (id);
		}

		internal virtual View FindViewTraversal (int id)
		{
			return Id == id ? this : null;
		}

		/// <summary>As in Xamarin, a view of another type is an invalid cast.</summary>
		public T FindViewById<T> (int id) where T : View => As<T> (FindViewById (id), id);

		internal static T As<T> (View view, int id) where T : View
		{
			if (view == null)
				return null;
			if (view is T typed)
				return typed;
			throw new InvalidCastException (string.Format ("The view {0} is a {1}, not a {2}.",
				Android.Content.Res.AppResources.IdName (id) ?? id.ToString (), view.GetType ().Name, typeof (T).Name));
		}

		public void SetBackgroundColor (Color color)
		{
			Background = new Drawable (color);
		}

		public void StartAnimation (Animation animation)
		{
			Animation = animation;
		}

		/// <summary>The screen's width in pixels. Only across is laid out, and views take no width: a view sits at
		/// its parent's left edge plus its left margin, or, aligned right in a RelativeLayout, at the screen's right
		/// edge (groups reach it). Every view reports the top of the screen.</summary>
		internal const int ScreenWidth = 480;

		/// <summary>android:layout_alignParentRight of the layout.</summary>
		internal bool AlignParentRight { get; set; }

		public void GetLocationOnScreen (int[] location)
		{
			location[0] = ScreenX;
			location[1] = 0;
		}

		int ScreenX => ParentGroup == null ? 0 : AlignParentRight && ParentGroup is Android.Widget.RelativeLayout ? ScreenWidth
			: ParentGroup.ScreenX + ((LayoutParameters as ViewGroup.MarginLayoutParams)?.LeftMargin ?? 0);

		/// <summary>The token of the window the view is in (one window here).</summary>
		public Android.OS.IBinder WindowToken => windowToken ?? (windowToken = new Android.OS.Binder ());

		/// <summary>Views that take focus on a touch screen (text fields).</summary>
		internal virtual bool FocusableInTouchMode => false;

		public bool IsFocused => focused;

		/// <summary>Gives focus to this view, or to the first descendant that can take it; the rest of the tree loses it.</summary>
		public virtual bool RequestFocus ()
		{
			var target = FindFocusable ();
			if (target == null || target.Visibility != ViewStates.Visible)
				return false;
			View root = target;
			while (root.ParentGroup != null)
				root = root.ParentGroup;
			root.ClearFocusInTree ();
			target.focused = true;
			return true;
		}

		public void ClearFocus ()
		{
			focused = false;
		}

		/// <summary>The view in this tree that has focus, or null.</summary>
		public virtual View FindFocus ()
		{
			return focused ? this : null;
		}

		internal virtual View FindFocusable ()
		{
			return FocusableInTouchMode ? this : null;
		}

		internal virtual void ClearFocusInTree ()
		{
			focused = false;
		}
	}
}
