// Stand-in for the UrlImageViewHelper library: SetUrlDrawable shows a default drawable, downloads the image and gives it to the ImageView.
using System;
using System.Collections.Concurrent;
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;
using Android.Graphics;

namespace UrlImageViewHelper
{
	static class ImageCache
	{
		// The default handler takes its proxy from http_proxy/https_proxy/no_proxy, as the app's other calls do.
		static readonly HttpClient client = new HttpClient { Timeout = TimeSpan.FromSeconds (60) };
		static readonly ConcurrentDictionary<string, Lazy<Task<Bitmap>>> images = new ConcurrentDictionary<string, Lazy<Task<Bitmap>>> ();

		/// <summary>The image at url, fetched once; null when it cannot be fetched or decoded (and then tried again next time).</summary>
		public static Task<Bitmap> Get (string url)
		{
			var entry = images.GetOrAdd (url, u => new Lazy<Task<Bitmap>> (() => Fetch (u)));
			var task = entry.Value;
			task.ContinueWith (t => {
				if (t.IsFaulted || t.Result == null)
					images.TryRemove (url, out _);
			}, TaskScheduler.Default);
			return task;
		}

		static async Task<Bitmap> Fetch (string url)
		{
			try {
				var bytes = await client.GetByteArrayAsync (url).ConfigureAwait (false);
				return BitmapFactory.Decode (bytes);
			} catch (Exception) {
				return null;
			}
		}
	}
}

namespace Android.Widget
{
	public static class UrlImageViewHelperExtensions
	{
		/// <summary>
		/// Shows defaultResource at once, then the image at url once it is downloaded (on the
		/// thread that called, the UI thread). A later call for the same view wins over an
		/// earlier download; a failed download leaves the default.
		/// </summary>
		public static void SetUrlDrawable (this ImageView imageView, string url, int defaultResource)
		{
			imageView.SetImageResource (defaultResource);
			imageView.ImageUrl = url;
			if (string.IsNullOrEmpty (url))
				return;
			var ui = SynchronizationContext.Current;
			UrlImageViewHelper.ImageCache.Get (url).ContinueWith (t => {
				var bitmap = t.Result;
				if (bitmap == null)
					return;
				Action give = () => {
					if (imageView.ImageUrl == url)
						imageView.SetImageBitmap (bitmap);
				};
				if (ui != null)
					ui.Post (_ => give (), null);
				else
					give ();
			}, TaskScheduler.Default);
		}
	}
}
