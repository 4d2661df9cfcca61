// Stand-in for Android.Util.Log and IAttributeSet of Mono.Android: log lines go to standard error, as logcat would hold them.
namespace Android.Util
{
	public static class Log
	{
		public static int Info (string tag, string msg) => Write ("I", tag, msg);
		public static int Debug (string tag, string msg) => Write ("D", tag, msg);
		public static int Debug (string tag, string format, params object[] args) => Write ("D", tag, string.Format (format, args));

		static int Write (string level, string tag, string msg)
		{
			var line = level + "/" + tag + ": " + msg;
			System.Console.Error.WriteLine (line);
			return line.Length;
		}
	}

	public interface IAttributeSet
	{
	}
}
