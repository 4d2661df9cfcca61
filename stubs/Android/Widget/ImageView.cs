// Stand-in for Android.Widget.ImageView of Mono.Android: keeps the drawable id or downloaded image it shows.
using Android.Content;
using Android.Graphics;
using Android.Views;

namespace Android.Widget
{
	public class ImageView : View
	{
		public ImageView (Context context) : base (context) { }

		/// <summary>The drawable id last given (0 when it shows a bitmap or nothing).</summary>
		public int ImageResource { get; private set; }

		/// <summary>The bitmap last given (null when it shows a drawable id).</summary>
		public Bitmap ImageBitmap { get; private set; }

		/// <summary>The address the image is (being) loaded from by SetUrlDrawable, or null.</summary>
		public string ImageUrl { get; internal set; }

		public void SetImageResource (int resId)
		{
			ImageResource = resId;
			ImageBitmap = null;
		}

		public void SetImageBitmap (Bitmap bm)
		{
			ImageBitmap = bm;
			ImageResource = 0;
		}
	}
}
