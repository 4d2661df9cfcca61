// Stand-in for Java.Lang.Exception of Mono.Android (a System.Exception, as in Xamarin).
namespace Java.Lang
{
	public class Exception : System.Exception
	{
		public Exception () { }
		public Exception (string message) : base (message) { }
		public Exception (string message, System.Exception inner) : base (message, inner) { }
	}
}
