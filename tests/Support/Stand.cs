using System;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Text.Json;
using System.Threading;
using Xunit;

[assembly: CollectionBehavior (DisableTestParallelization = true)]

namespace SELRITRO.Tests
{
	// Starts the web service stand-in once for the test run, and devices as ./run does: the device
	// console in its own process, reached through the proxy setting, driven by typed commands.
	public sealed class Server
	{
		static readonly Lazy<Server> trial = new Lazy<Server> (() => new Server (14));
		static readonly Lazy<Server> expiredTrials = new Lazy<Server> (() => new Server (0));
		readonly string stateDir;

		// New accounts get the usual trial here, and an already passed one on ExpiredTrials.
		public static Server Trial => trial.Value;
		public static Server ExpiredTrials => expiredTrials.Value;

		public string Url { get; }

		public static string Root {
			get {
				var dir = AppContext.BaseDirectory;
				while (!File.Exists (Path.Combine (dir, "SELRITRO.slnx")))
					dir = Path.GetDirectoryName (dir);
				return dir;
			}
		}

		// The configuration folder the tests were built in (bin/<Configuration>/net10.0).
		public static string Built (string project, string dll) =>
			Path.Combine (Root, project, "bin", new DirectoryInfo (AppContext.BaseDirectory).Parent.Name, "net10.0", dll);

		// Points this process's own web calls (app code called directly by a test) at this server.
		public Server Direct ()
		{
			WebRequest.DefaultWebProxy = new WebProxy (Url, true);
			System.Net.Http.HttpClient.DefaultProxy = new WebProxy (Url, true);
			return this;
		}

		public JsonElement State ()
		{
			var file = Path.Combine (stateDir, "state.json");
			for (var i = 0; ; i++) {
				try {
					using var doc = JsonDocument.Parse (File.ReadAllText (file));
					return doc.RootElement.Clone ();
				} catch (IOException) when (i < 20) {
					Thread.Sleep (50);
				}
			}
		}

		Server (int trialDays)
		{
			var listener = new TcpListener (IPAddress.Loopback, 0);
			listener.Start ();
			var port = ((IPEndPoint)listener.LocalEndpoint).Port;
			listener.Stop ();
			stateDir = Directory.CreateTempSubdirectory ("selritro-server-").FullName;
			var info = new ProcessStartInfo ("dotnet") { RedirectStandardOutput = true, RedirectStandardError = true };
			foreach (var arg in new[] { Built ("stubs/server", "Server.dll"), "--urls", $"http://127.0.0.1:{port}", "--StateDir", stateDir, "--TrialDays", trialDays.ToString () })
				info.ArgumentList.Add (arg);
			var process = Process.Start (info);
			AppDomain.CurrentDomain.ProcessExit += (s, e) => { try { process.Kill (true); } catch { } };
			process.ErrorDataReceived += (s, e) => { };
			process.BeginErrorReadLine ();
			string line;
			while ((line = process.StandardOutput.ReadLine ()) != null && !line.Contains ("Now listening on"))
				;
			if (line == null)
				throw new InvalidOperationException ("The server stand-in did not start.");
			new Thread (() => process.StandardOutput.ReadToEnd ()) { IsBackground = true }.Start ();
			Url = $"http://127.0.0.1:{port}";
		}
	}

	public sealed class Device : IDisposable
	{
		readonly Process process;
		readonly StringBuilder output = new StringBuilder ();
		readonly StringBuilder errors = new StringBuilder ();

		public string Folder { get; }
		public string Screen { get; private set; }

		// A null server stands for one that can't be reached (a proxy that refuses).
		public Device (Server server, string folder = null, bool network = true)
		{
			Folder = folder ?? Directory.CreateTempSubdirectory ("selritro-device-").FullName;
			var info = new ProcessStartInfo ("dotnet") { RedirectStandardInput = true, RedirectStandardOutput = true, RedirectStandardError = true };
			foreach (var arg in new[] { Server.Built ("stubs/device", "Device.dll"), "--folder", Folder })
				info.ArgumentList.Add (arg);
			if (!network) {
				info.ArgumentList.Add ("--network");
				info.ArgumentList.Add ("off");
			}
			info.Environment["http_proxy"] = server?.Url ?? "http://127.0.0.1:9";
			info.Environment["no_proxy"] = "127.0.0.1,localhost";
			process = Process.Start (info);
			process.ErrorDataReceived += (s, e) => { lock (errors) errors.AppendLine (e.Data); };
			process.BeginErrorReadLine ();
			new Thread (Read) { IsBackground = true }.Start ();
			Screen = Next ();
		}

		void Read ()
		{
			var buffer = new char[4096];
			int n;
			while ((n = process.StandardOutput.Read (buffer, 0, buffer.Length)) > 0)
				lock (output) {
					output.Append (buffer, 0, n);
					Monitor.PulseAll (output);
				}
			lock (output) {
				output.Append ("\n<exited>\n> ");
				Monitor.PulseAll (output);
			}
		}

		string Next ()
		{
			var until = DateTime.UtcNow.AddSeconds (90);
			lock (output) {
				while (true) {
					var text = output.ToString ();
					if (text == "> " || text.EndsWith ("\n> ")) {
						output.Clear ();
						return text.Substring (0, text.Length - 2);
					}
					if (DateTime.UtcNow > until)
						throw new TimeoutException ("No prompt from the device. Output:\n" + text + "\nErrors:\n" + errors);
					Monitor.Wait (output, 500);
				}
			}
		}

		// Types one console command and returns the screen that comes back.
		public string Do (string command)
		{
			process.StandardInput.WriteLine (command);
			process.StandardInput.Flush ();
			return Screen = Next ();
		}

		// Repeats `wait 1` until the screen holds the text (the app's own timers and retries).
		public string WaitFor (string text, int seconds = 30)
		{
			for (var i = 0; i < seconds && !Screen.Contains (text); i++)
				Do ("wait 1");
			Assert.Contains (text, Screen);
			return Screen;
		}

		// The individual sign-in from the intro screen, as a user types it.
		public string SignIn (string email, string password)
		{
			WaitFor ("=== RegistrtaionLogin ===");
			Do ("tap btnSignIn");
			Do ($"type txtEmail {email}");
			Do ($"type txtEmailConfirm {email}");
			Do ($"type txtPassword {password}");
			Do ("tap btnLogin");
			return WaitFor ("=== Main ===");
		}

		public string AndroidId => File.ReadAllText (Path.Combine (Folder, "Documents", ".android_id")).Trim ();

		public void Dispose ()
		{
			try {
				process.StandardInput.WriteLine ("quit");
				process.StandardInput.Close ();
				if (!process.WaitForExit (10000))
					process.Kill (true);
			} catch (Exception) {
			}
		}
	}
}
