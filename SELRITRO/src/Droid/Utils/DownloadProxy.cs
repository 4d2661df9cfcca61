using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Security.Cryptography;
using System.Text;
using System.Threading;
using Android.Content;

namespace SELRITRO.Droid.Utils
{
	/// <summary>
	/// Keeps episodes for offline listening. Queued remote URLs are downloaded one at a time into
	/// the cache folder while IsConnected, written as "&lt;name&gt;.tmp" and renamed when complete, and
	/// a listener on 127.0.0.1 serves the cached files to the player at the URLs EncodeUrl gives.
	/// </summary>
	public class DownloadProxy : IDisposable
	{
		static readonly string CacheFolder = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.Personal), "cache");

		readonly List<string> _queue = new List<string>();
		readonly AutoResetEvent _wake = new AutoResetEvent(false);
		HttpListener _listener;
		string _prefix;
		bool _isConnected;
		volatile bool _disposed;

		public DownloadProxy(Context context)
		{
			DownloadingUrl = string.Empty;
		}

		/// <summary>
		/// Downloads run only while this is set; setting it resumes the queue.
		/// </summary>
		public bool IsConnected
		{
			get { return _isConnected; }
			set
			{
				_isConnected = value;
				if (value)
					_wake.Set();
			}
		}

		/// <summary>
		/// The URL being fetched, empty when idle.
		/// </summary>
		public string DownloadingUrl { get; set; }

		/// <summary>
		/// Opens the cache folder and the local listener on a free port, and starts the download worker.
		/// </summary>
		public void Start()
		{
			Directory.CreateDirectory(CacheFolder);

			var probe = new TcpListener(IPAddress.Loopback, 0);
			probe.Start();
			var port = ((IPEndPoint)probe.LocalEndpoint).Port;
			probe.Stop();

			_prefix = string.Format("http://127.0.0.1:{0}/", port);
			_listener = new HttpListener();
			_listener.Prefixes.Add(_prefix);
			_listener.Start();

			new Thread(Listen) { IsBackground = true, Name = "DownloadProxy:Listener" }.Start();
			new Thread(DownloadLoop) { IsBackground = true, Name = "DownloadProxy:Downloads" }.Start();
		}

		public void Dispose()
		{
			_disposed = true;
			_wake.Set();
			if (_listener != null)
				_listener.Close();
		}

		/// <summary>
		/// Queues a remote http(s) URL that is not cached yet. The service also hands over the local
		/// proxy URL or the cached file path it chose; those are already cached and are skipped.
		/// </summary>
		public void AddDownloadToQueue(string url)
		{
			Uri uri;
			if (string.IsNullOrEmpty(url) || !Uri.TryCreate(url, UriKind.Absolute, out uri)
				|| (uri.Scheme != Uri.UriSchemeHttp && uri.Scheme != Uri.UriSchemeHttps)
				|| (_prefix != null && url.StartsWith(_prefix, StringComparison.OrdinalIgnoreCase))
				|| IsCached(url))
				return;

			lock (_queue)
			{
				if (!_queue.Contains(url))
					_queue.Add(url);
			}
			_wake.Set();
		}

		public void AddDownloadToQueue(List<string> urls)
		{
			foreach (var url in urls)
				AddDownloadToQueue(url);
		}

		/// <summary>
		/// Deletes every cached or partly downloaded file that belongs to none of the given URLs.
		/// </summary>
		public void CleanUp(List<string> urls)
		{
			var keep = new HashSet<string>();
			foreach (var url in urls)
				if (!string.IsNullOrEmpty(url))
					keep.Add(Path.GetFileName(GetFilenameForUrl(url)));

			foreach (var file in Directory.GetFiles(CacheFolder))
			{
				var name = Path.GetFileName(file);
				if (name.EndsWith(".tmp", StringComparison.Ordinal))
					name = name.Substring(0, name.Length - 4);

				if (!keep.Contains(name))
				{
					try
					{
						File.Delete(file);
					}
					catch (IOException)
					{
					}
				}
			}
		}

		/// <summary>
		/// The address of a cached file on the local listener: http://127.0.0.1:PORT/&lt;cached file name&gt;.
		/// </summary>
		public string EncodeUrl(string url)
		{
			return _prefix + Path.GetFileName(GetFilenameForUrl(url));
		}

		public static bool IsCached(string url)
		{
			return !string.IsNullOrEmpty(url) && File.Exists(GetFilenameForUrl(url));
		}

		/// <summary>
		/// The cache path for a URL: the SHA-1 of the URL in hex plus the extension of its path, in
		/// the "cache" folder under the app's Personal folder.
		/// </summary>
		public static string GetFilenameForUrl(string url)
		{
			Uri uri;
			var extension = Uri.TryCreate(url, UriKind.Absolute, out uri) ? Path.GetExtension(uri.AbsolutePath) : string.Empty;
			var hash = Convert.ToHexString(SHA1.HashData(Encoding.UTF8.GetBytes(url))).ToLowerInvariant();
			return Path.Combine(CacheFolder, hash + extension);
		}

		void DownloadLoop()
		{
			while (!_disposed)
			{
				string url = null;
				if (IsConnected)
				{
					lock (_queue)
					{
						if (_queue.Count > 0)
						{
							url = _queue[0];
							_queue.RemoveAt(0);
						}
					}
				}

				if (url == null)
					_wake.WaitOne();
				else
					Download(url);
			}
		}

		void Download(string url)
		{
			var filename = GetFilenameForUrl(url);
			var filenameTemp = string.Format("{0}.tmp", filename);
			if (File.Exists(filename))
				return;

			DownloadingUrl = url;
			try
			{
				File.Delete(filenameTemp);
				using (var webclient = new DownloadWebClient())
				{
					webclient.DownloadFile(new Uri(url), filenameTemp);
				}
				File.Move(filenameTemp, filename);
			}
			catch (Exception)
			{
				// Nothing ever takes the cached name half-written. A download cut off by going
				// offline is queued again for the next connection; other failures are dropped until
				// the URL is queued again.
				try
				{
					File.Delete(filenameTemp);
				}
				catch (Exception)
				{
				}
				if (!IsConnected)
				{
					lock (_queue)
					{
						if (!_queue.Contains(url))
							_queue.Insert(0, url);
					}
				}
			}
			finally
			{
				if (DownloadingUrl == url)
					DownloadingUrl = string.Empty;
			}
		}

		void Listen()
		{
			while (true)
			{
				HttpListenerContext context;
				try
				{
					context = _listener.GetContext();
				}
				catch (Exception)
				{
					// Dispose closed the listener.
					return;
				}
				ThreadPool.QueueUserWorkItem(state => Serve(context));
			}
		}

		/// <summary>
		/// Sends the cached file named by the request path, or 404 when there is none.
		/// </summary>
		void Serve(HttpListenerContext context)
		{
			var response = context.Response;
			try
			{
				var name = Path.GetFileName(context.Request.Url.AbsolutePath);
				var filename = Path.Combine(CacheFolder, name);
				if (name.Length == 0 || name.EndsWith(".tmp", StringComparison.Ordinal) || !File.Exists(filename))
				{
					response.StatusCode = (int)HttpStatusCode.NotFound;
				}
				else
				{
					using (var file = File.OpenRead(filename))
					{
						response.ContentType = "application/octet-stream";
						response.ContentLength64 = file.Length;
						if (context.Request.HttpMethod != "HEAD")
							file.CopyTo(response.OutputStream);
					}
				}
			}
			catch (Exception)
			{
				// The player closed the connection.
			}
			finally
			{
				try
				{
					response.Close();
				}
				catch (Exception)
				{
				}
			}
		}
	}
}
