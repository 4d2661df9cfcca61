// Stand-in for Android.Graphics.Format of Mono.Android (window pixel formats).
namespace Android.Graphics
{
	public enum Format
	{
		Translucent = -3,
		Rgba8888 = 1
	}
}
