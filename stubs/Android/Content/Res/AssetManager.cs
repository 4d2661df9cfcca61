// Stand-in for Android.Content.Res.AssetManager of Mono.Android: opens files of the app's Assets/ folder.
using System.IO;

namespace Android.Content.Res
{
	public class AssetManager : Java.Lang.Object
	{
		/// <summary>Throws FileNotFoundException when Assets/&lt;fileName&gt; is missing, as on Android.</summary>
		public Stream Open (string fileName)
		{
			var path = Path.Combine (AppResources.Folder, "Assets", fileName);
			if (!File.Exists (path))
				throw new FileNotFoundException (fileName);
			return File.OpenRead (path);
		}
	}
}
