// Stand-in for Android.Content.ContentResolver of Mono.Android: the handle settings are read through.
namespace Android.Content
{
	public class ContentResolver : Java.Lang.Object
	{
		internal ContentResolver () { }
	}
}
