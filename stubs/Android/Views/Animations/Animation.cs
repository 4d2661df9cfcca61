// Stand-in for Android.Views.Animations.Animation and AnimationUtils of Mono.Android: animations are kept on the view, not played.
using Android.Content;

namespace Android.Views.Animations
{
	public class Animation : Java.Lang.Object
	{
	}

	public static class AnimationUtils
	{
		/// <summary>The platform's "child slides in from the bottom" animation.</summary>
		public static Animation MakeInChildBottomAnimation (Context c)
		{
			return new Animation ();
		}
	}
}
