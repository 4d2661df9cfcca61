// Stand-in for Android.Graphics.Typeface and TypefaceStyle of Mono.Android: a font read from the app's assets.
using System.IO;
using Android.Content.Res;

namespace Android.Graphics
{
	public class Typeface : Java.Lang.Object
	{
		Typeface (string assetPath)
		{
			AssetPath = assetPath;
		}

		/// <summary>The asset the font came from.</summary>
		public string AssetPath { get; }

		/// <summary>Throws, as on Android, when the app has no asset of that name.</summary>
		public static Typeface CreateFromAsset (AssetManager mgr, string path)
		{
			try {
				using (mgr.Open (path)) { }
			} catch (IOException) {
				throw new Java.Lang.Exception ("native typeface cannot be made");
			}
			return new Typeface (path);
		}
	}

	public enum TypefaceStyle
	{
		Normal = 0,
		Bold = 1
	}
}
