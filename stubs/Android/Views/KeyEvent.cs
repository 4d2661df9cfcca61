// Stand-in for Android.Views.KeyEvent, Keycode and KeyEventActions of Mono.Android (hardware key events).
namespace Android.Views
{
	public enum Keycode
	{
		Menu = 82
	}

	public enum KeyEventActions
	{
		Down = 0,
		Up = 1
	}

	public class KeyEvent : Java.Lang.Object
	{
		public KeyEvent (KeyEventActions action, Keycode code)
		{
			Action = action;
			KeyCode = code;
		}

		public KeyEventActions Action { get; }

		public Keycode KeyCode { get; }
	}
}
