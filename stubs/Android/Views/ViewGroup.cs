// Stand-in for Android.Views.ViewGroup of Mono.Android: a view that holds an ordered list of child views.
using System;
using System.Collections.Generic;
using Android.Content;
using Android.Util;

namespace Android.Views
{
	/// <summary>
	/// Keeps its children in a list guarded by its own lock; the lookups by id and focus walk a
	/// copy of that list, so a handler that changes the children cannot disturb a walk already
	/// under way.
	/// </summary>
	public class ViewGroup : View
	{
		readonly List<View> children = new List<View> ();

		public ViewGroup (Context context) : base (context) { }

		public ViewGroup (Context context, IAttributeSet attrs) : base (context, attrs) { }

		public ViewGroup (Context context, IAttributeSet attrs, int defStyle) : base (context, attrs, defStyle) { }

		public int ChildCount {
			get {
				lock (children)
					return children.Count;
			}
		}

		public View GetChildAt (int index)
		{
			lock (children)
				return index >= 0 && index < children.Count ? children[index] : null;
		}

		public virtual void AddView (View child)
		{
			AddView (child, -1, child?.LayoutParameters);
		}

		public virtual void AddView (View child, int index)
		{
			// A child without layout parameters keeps null here, while Android gives it the
			// group's default parameters.
			AddView (child, index, child?.LayoutParameters);
		}

		public virtual void AddView (View child, LayoutParams @params)
		{
			AddView (child, -1, @params);
		}

		/// <summary>As on Android, a view that already has a parent must be removed from it first.</summary>
		public virtual void AddView (View child, int index, LayoutParams @params)
		{
			if (child == null)
				throw new ArgumentNullException (nameof (child));
			if (child.ParentGroup != null)
				throw new InvalidOperationException ("The specified child already has a parent. You must call RemoveView() on the child's parent first.");
			if (@params != null)
				child.LayoutParameters = @params;
			AddViewInternal (child, index);
		}

		public virtual void RemoveView (View view)
		{
			RemoveViewInternal (view);
		}

		public virtual void RemoveAllViews ()
		{
			RemoveAllViewsInternal ();
		}

		internal void AddViewInternal (View child, int index)
		{
			lock (children) {
				// An index past the end appends here, while Android appends only for a negative
				// index and throws IndexOutOfBoundsException past the count.
				if (index < 0 || index > children.Count)
					children.Add (child);
				else
					children.Insert (index, child);
			}
			child.ParentGroup = this;
		}

		internal void RemoveViewInternal (View view)
		{
			bool removed;
			lock (children)
				removed = children.Remove (view);
			if (removed)
				view.ParentGroup = null;
		}

		internal void RemoveAllViewsInternal ()
		{
			View[] old;
			lock (children) {
				old = children.ToArray ();
				children.Clear ();
			}
			foreach (var v in old)
				v.ParentGroup = null;
		}

		internal View[] ChildrenSnapshot ()
		{
			lock (children)
				return children.ToArray ();
		}

		internal override View FindViewTraversal (int id)
		{
			if (Id == id)
				return this;
			foreach (var child in ChildrenSnapshot ()) {
				var found = child.FindViewTraversal (id);
				if (found != null)
					return found;
			}
			return null;
		}

		public override View FindFocus ()
		{
			if (IsFocused)
				return this;
			foreach (var child in ChildrenSnapshot ()) {
				var found = child.FindFocus ();
				if (found != null)
					return found;
			}
			return null;
		}

		internal override View FindFocusable ()
		{
			var self = base.FindFocusable ();
			if (self != null)
				return self;
			foreach (var child in ChildrenSnapshot ()) {
				if (child.Visibility != ViewStates.Visible)
					continue;
				var found = child.FindFocusable ();
				if (found != null)
					return found;
			}
			return null;
		}

		internal override void ClearFocusInTree ()
		{
			base.ClearFocusInTree ();
			foreach (var child in ChildrenSnapshot ())
				child.ClearFocusInTree ();
		}

		public class LayoutParams : Java.Lang.Object
		{
			public LayoutParams (int width, int height)
			{
				Width = width;
				Height = height;
			}

			public int Width { get; set; }
			public int Height { get; set; }
		}

		public class MarginLayoutParams : LayoutParams
		{
			public MarginLayoutParams (int width, int height) : base (width, height) { }

			public int LeftMargin { get; set; }
		}
	}
}
