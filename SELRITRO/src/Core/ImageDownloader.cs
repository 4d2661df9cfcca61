using System.IO;

namespace SELRITRO.Core
{
	/// <summary>
	/// Base of the platform image downloaders. Images are fetched through a ThrottledHttp that lets
	/// the given number of requests wait for a response at once; each platform decodes the stream
	/// into its own image type in LoadImage.
	/// </summary>
	public abstract class ImageDownloader
	{
		readonly ThrottledHttp _http;

		protected ImageDownloader(int maxConcurrentDownloads)
		{
			_http = new ThrottledHttp(maxConcurrentDownloads);
		}

		protected abstract object LoadImage(Stream stream);
	}
}
