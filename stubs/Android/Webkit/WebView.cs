// Stand-in for Android.Webkit.WebView and WebSettings of Mono.Android: keeps the address it was told to load (the device shows it).
using Android.Content;
using Android.Views;

namespace Android.Webkit
{
	public class WebView : ViewGroup
	{
		public WebView (Context context) : base (context) { }

		public WebSettings Settings { get; } = new WebSettings ();

		/// <summary>The address last loaded, or null.</summary>
		public string Url { get; private set; }

		public void LoadUrl (string url)
		{
			Url = url;
		}
	}

	public class WebSettings : Java.Lang.Object
	{
		public bool JavaScriptEnabled { get; set; }

		public bool LoadWithOverviewMode { get; set; }
	}
}
