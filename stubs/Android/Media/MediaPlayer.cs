// Stand-in for Android.Media.MediaPlayer (+ listeners, MediaError, MediaInfo, Stream) of Mono.Android: a player that fetches the source, reads a WAV's length from its header and plays by the clock.
using System;
using System.Diagnostics;
using System.IO;
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;
using Android.Content;
using Android.OS;

namespace Android.Media
{
	public class MediaPlayer : Java.Lang.Object
	{
		public interface IOnPreparedListener { void OnPrepared (MediaPlayer mp); }
		public interface IOnSeekCompleteListener { void OnSeekComplete (MediaPlayer mp); }
		public interface IOnBufferingUpdateListener { void OnBufferingUpdate (MediaPlayer mp, int percent); }
		public interface IOnCompletionListener { void OnCompletion (MediaPlayer mp); }
		public interface IOnErrorListener { bool OnError (MediaPlayer mp, MediaError what, int extra); }
		public interface IOnInfoListener { bool OnInfo (MediaPlayer mp, MediaInfo what, int extra); }

		enum PlayerState { Idle, Initialized, Preparing, Prepared, Started, Paused, Stopped, Completed, Error, End }

		const int ErrorIo = -1004;
		const int ErrorUnsupported = -1010;

		// The default handler honours http_proxy / no_proxy.
		static readonly HttpClient http = new HttpClient ();

		readonly object _lock = new object ();
		/// <summary>
		/// No audio is produced; the playing position is this stopwatch's elapsed time added to
		/// _position.
		/// </summary>
		readonly Stopwatch _clock = new Stopwatch ();
		PlayerState _state = PlayerState.Idle;
		Android.Net.Uri _source;
		int _duration;      // ms
		int _position;      // ms, when the clock started or stopped
		int _token;         // changes whenever pending work (fetch, end of track) becomes stale
		Timer _endTimer;

		IOnPreparedListener _prepared;
		IOnSeekCompleteListener _seekComplete;
		IOnBufferingUpdateListener _buffering;
		IOnCompletionListener _completion;
		IOnErrorListener _error;
		/// <summary>
		/// Kept but never called in this stub, while Android reports info events to this listener.
		/// </summary>
		IOnInfoListener _info;

		public MediaPlayer () { }

		public void SetOnPreparedListener (IOnPreparedListener listener) => _prepared = listener;
		public void SetOnSeekCompleteListener (IOnSeekCompleteListener listener) => _seekComplete = listener;
		public void SetOnBufferingUpdateListener (IOnBufferingUpdateListener listener) => _buffering = listener;
		public void SetOnCompletionListener (IOnCompletionListener listener) => _completion = listener;
		public void SetOnErrorListener (IOnErrorListener listener) => _error = listener;
		public void SetOnInfoListener (IOnInfoListener listener) => _info = listener;

		// No CPU sleeps here; the wake lock has nothing to hold.
		public void SetWakeMode (Context context, WakeLockFlags mode) { }

		/// <summary>
		/// The stream type is ignored here; Android routes the player's audio to that stream.
		/// </summary>
		public void SetAudioStreamType (Stream streamtype) { }

		public bool IsPlaying {
			get { lock (_lock) return _state == PlayerState.Started; }
		}

		public int CurrentPosition {
			get { lock (_lock) return PositionNow (); }
		}

		public int Duration {
			get { lock (_lock) return _duration; }
		}

		public void Reset ()
		{
			lock (_lock) {
				Invalidate ();
				_state = PlayerState.Idle;
				_source = null;
				_duration = _position = 0;
			}
		}

		public void Release ()
		{
			lock (_lock) {
				Invalidate ();
				_state = PlayerState.End;
			}
		}

		public void SetDataSource (Context context, Android.Net.Uri uri)
		{
			lock (_lock) {
				if (_state != PlayerState.Idle)
					throw new Java.Lang.Exception ("IllegalStateException: setDataSource called in state " + _state);
				_source = uri;
				_state = PlayerState.Initialized;
			}
		}

		public void PrepareAsync ()
		{
			int token;
			Android.Net.Uri source;
			lock (_lock) {
				if (_state != PlayerState.Initialized && _state != PlayerState.Stopped)
					throw new Java.Lang.Exception ("IllegalStateException: prepareAsync called in state " + _state);
				_state = PlayerState.Preparing;
				token = ++_token;
				source = _source;
			}
			Task.Run (async () => {
				int duration;
				try {
					// Only RIFF WAV sources get prepared; any other format, such as MP3, which
					// Android would decode, ends in Fail with ErrorUnsupported.
					duration = await ReadWavDurationAsync (source.ToString ());
				} catch (NotSupportedException) {
					Fail (token, ErrorUnsupported);
					return;
				} catch (Exception) {
					Fail (token, ErrorIo);
					return;
				}
				lock (_lock) {
					if (token != _token || _state != PlayerState.Preparing)
						return;
					_duration = duration;
					_position = 0;
					_state = PlayerState.Prepared;
				}
				Looper.MainLooper.Post (() => {
					// Buffering is reported once, at 100 percent, just before OnPrepared; Android
					// reports progress repeatedly while a network stream buffers.
					_buffering?.OnBufferingUpdate (this, 100);
					_prepared?.OnPrepared (this);
				});
			});
		}

		// A call in a state where it is not valid does nothing.
		public void Start ()
		{
			lock (_lock) {
				if (_state == PlayerState.Completed)
					_position = 0;
				else if (_state != PlayerState.Prepared && _state != PlayerState.Paused && _state != PlayerState.Started)
					return;
				if (_state == PlayerState.Started)
					return;
				_state = PlayerState.Started;
				_clock.Restart ();
				ScheduleEnd ();
			}
		}

		public void Pause ()
		{
			lock (_lock) {
				if (_state != PlayerState.Started)
					return;
				_position = PositionNow ();
				_clock.Stop ();
				_state = PlayerState.Paused;
				CancelEnd ();
			}
		}

		public void Stop ()
		{
			lock (_lock) {
				if (_state != PlayerState.Prepared && _state != PlayerState.Started && _state != PlayerState.Paused && _state != PlayerState.Completed && _state != PlayerState.Stopped)
					return;
				_position = PositionNow ();
				_clock.Stop ();
				_state = PlayerState.Stopped;
				CancelEnd ();
			}
		}

		public void SeekTo (int msec)
		{
			lock (_lock) {
				if (_state != PlayerState.Prepared && _state != PlayerState.Started && _state != PlayerState.Paused && _state != PlayerState.Completed)
					return;
				_position = Math.Max (0, Math.Min (msec, _duration));
				if (_state == PlayerState.Started) {
					_clock.Restart ();
					ScheduleEnd ();
				}
			}
			Looper.MainLooper.Post (() => _seekComplete?.OnSeekComplete (this));
		}

		int PositionNow ()
		{
			if (_state == PlayerState.Started)
				return (int)Math.Min (_duration, _position + _clock.ElapsedMilliseconds);
			return _position;
		}

		void Invalidate ()
		{
			_token++;
			_clock.Reset ();
			CancelEnd ();
		}

		void CancelEnd ()
		{
			_endTimer?.Dispose ();
			_endTimer = null;
		}

		// Called with the lock held while playing.
		void ScheduleEnd ()
		{
			CancelEnd ();
			var token = ++_token;
			var remaining = Math.Max (0, _duration - PositionNow ());
			_endTimer = new Timer (_ => OnEnd (token), null, remaining, Timeout.Infinite);
		}

		void OnEnd (int token)
		{
			lock (_lock) {
				if (token != _token || _state != PlayerState.Started)
					return;
				_position = _duration;
				_clock.Stop ();
				_state = PlayerState.Completed;
				CancelEnd ();
			}
			Looper.MainLooper.Post (() => _completion?.OnCompletion (this));
		}

		// As on Android, an error not handled by the error listener ends in OnCompletion.
		void Fail (int token, int extra)
		{
			lock (_lock) {
				if (token != _token || _state != PlayerState.Preparing)
					return;
				_state = PlayerState.Error;
			}
			Looper.MainLooper.Post (() => {
				var handled = _error != null && _error.OnError (this, MediaError.Unknown, extra);
				if (!handled)
					_completion?.OnCompletion (this);
			});
		}

		// Reads the RIFF header: the byte rate of the "fmt " chunk and the size of the "data" chunk.
		static async Task<int> ReadWavDurationAsync (string source)
		{
			System.IO.Stream stream;
			long? length = null;
			HttpResponseMessage response = null;
			if (source.StartsWith ("http://", StringComparison.OrdinalIgnoreCase) || source.StartsWith ("https://", StringComparison.OrdinalIgnoreCase)) {
				// Without the device's network only the device itself (the app's local proxy) is reached.
				if (!Android.App.AndroidDevice.IsNetworkOn && !new System.Uri (source).IsLoopback)
					throw new HttpRequestException ("No network.");
				response = await http.GetAsync (source, HttpCompletionOption.ResponseHeadersRead);
				response.EnsureSuccessStatusCode ();
				length = response.Content.Headers.ContentLength;
				stream = await response.Content.ReadAsStreamAsync ();
			} else {
				var path = source.StartsWith ("file://", StringComparison.OrdinalIgnoreCase) ? new System.Uri (source).LocalPath : source;
				stream = File.OpenRead (path);
				length = stream.Length;
			}
			using (response)
			using (stream) {
				var header = new byte [12];
				await ReadExactlyAsync (stream, header);
				if (System.Text.Encoding.ASCII.GetString (header, 0, 4) != "RIFF" || System.Text.Encoding.ASCII.GetString (header, 8, 4) != "WAVE")
					throw new NotSupportedException ("not a WAV file");
				long offset = 12;
				int byteRate = 0;
				var chunk = new byte [8];
				while (true) {
					await ReadExactlyAsync (stream, chunk);
					offset += 8;
					var id = System.Text.Encoding.ASCII.GetString (chunk, 0, 4);
					var size = BitConverter.ToUInt32 (chunk, 4);
					if (id == "data") {
						if (byteRate <= 0)
							throw new NotSupportedException ("WAV data before its format");
						long dataSize = size;
						if ((size == 0 || size == uint.MaxValue) && length.HasValue)
							dataSize = length.Value - offset;
						return (int)(dataSize * 1000 / byteRate);
					}
					var body = new byte [size + (size & 1)];
					await ReadExactlyAsync (stream, body);
					offset += body.Length;
					if (id == "fmt " && size >= 12)
						byteRate = BitConverter.ToInt32 (body, 8);
				}
			}
		}

		static async Task ReadExactlyAsync (System.IO.Stream stream, byte[] buffer)
		{
			var read = 0;
			while (read < buffer.Length) {
				var n = await stream.ReadAsync (buffer, read, buffer.Length - read);
				if (n == 0)
					throw new EndOfStreamException ();
				read += n;
			}
		}
	}

	public enum MediaError
	{
		Unknown = 1,
		ServerDied = 100
	}

	public enum MediaInfo
	{
		Unknown = 1
	}

	public enum Stream
	{
		Music = 3
	}
}
