// Stand-in for Android.Graphics.Drawables.Drawable of Mono.Android: a view background (a colour here).
namespace Android.Graphics.Drawables
{
	public class Drawable : Java.Lang.Object
	{
		internal Drawable (Color color)
		{
			Color = color;
		}

		public Color Color { get; }

		public ICallback Callback { get; private set; }

		public void SetCallback (ICallback cb)
		{
			Callback = cb;
		}

		public interface ICallback
		{
		}
	}
}
