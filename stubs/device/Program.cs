// The device console of the Android stand-in: stands in for the device's launcher and its user — starts the app, prints its screen, and runs the user's commands from stdin.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using Android.App;
using Android.Content;
using Android.Content.Res;
using Android.Views;
using Android.Widget;

namespace Device
{
	static class Program
	{
		static int Main (string[] args)
		{
			string folder = null;
			var networkOn = true;
			for (int i = 0; i < args.Length; i++) {
				if (args [i] == "--folder" && i + 1 < args.Length)
					folder = args [++i];
				else if (args [i] == "--network" && i + 1 < args.Length && (args [i + 1] == "on" || args [i + 1] == "off"))
					networkOn = args [++i] == "on";
				else {
					Console.Error.WriteLine ("usage: Device [--folder DIR] [--network on|off]");
					return 2;
				}
			}
			// The device's storage: HOME is set before the app (or the stand-in) reads it.
			folder = Path.GetFullPath (folder ?? Path.Combine (RepoRoot (), ".device"));
			Directory.CreateDirectory (folder);
			Environment.SetEnvironmentVariable ("HOME", folder);

			var app = Assembly.LoadFrom (Path.Combine (AppContext.BaseDirectory, "SELRITRO.dll"));
			if (!networkOn)
				AndroidDevice.SetNetwork (false);
			try {
				AndroidDevice.Launch (app);
			} catch (Exception e) {
				Console.Error.WriteLine (e);
				Console.WriteLine ("crash: " + e.GetType ().FullName + ": " + e.Message);
				Console.Out.Flush ();
				Environment.Exit (1);
			}
			Settle ();
			Show (null);

			string line;
			while ((line = Console.ReadLine ()) != null) {
				var words = line.Trim ().Split (' ', 3, StringSplitOptions.RemoveEmptyEntries);
				if (words.Length > 0 && words [0] == "quit")
					break;
				var said = words.Length == 0 ? null : Command (words);
				Settle ();
				Show (said);
			}
			Environment.Exit (0);
			return 0;
		}

		// Runs one command; returns what to say before the screen (null when it went as asked).
		static string Command (string[] words)
		{
			string Arg (int i) => i < words.Length ? words [i] : null;
			var command = words [0];
			switch (command) {
			case "screen":
				return null;
			case "tap":
				int? nth = null;
				if (Arg (2) != null) {
					if (!int.TryParse (Arg (2), out var n) || n < 0)
						return "usage: tap <id> [<n>]";
					nth = n;
				}
				// As a touch does, the tap goes to the view, or to the nearest clickable group around it.
				return WithView<View> (Arg (1), (view, path) => {
					var target = path.LastOrDefault (v => v.Clickable) ?? view;
					return target.PerformClick () ? null : Arg (1) + " does nothing when tapped";
				}, nth);
			case "type":
				var typed = Arg (2) ?? "";
				return WithView<EditText> (Arg (1), field => { field.TypeText (typed); return null; });
			case "pick":
				if (!int.TryParse (Arg (2), out var position))
					return "usage: pick <id> <position>";
				return WithView<AdapterView> (Arg (1), view => {
					if (view is AbsListView list)
						return list.TapItem (position) ? null : "no row " + position + " in " + Arg (1);
					if (view is Spinner spinner && position >= 0 && position < spinner.Count) {
						spinner.SetSelection (position);
						return null;
					}
					return "no item " + position + " in " + Arg (1);
				});
			case "dialog":
				if (Arg (1) != "positive" && Arg (1) != "negative")
					return "usage: dialog positive|negative";
				return OnMain (() => {
					if (!(AndroidDevice.OpenDialog is AlertDialog dialog))
						return "no dialog";
					var which = Arg (1) == "positive" ? DialogButtonType.Positive : DialogButtonType.Negative;
					return dialog.PerformButtonClick (which) ? null : "the dialog has no " + Arg (1) + " button";
				});
			case "back":
				AndroidDevice.Back ();
				return null;
			case "key":
				if (Arg (1) != "menu")
					return "usage: key menu";
				AndroidDevice.Menu ();
				return null;
			case "seek":
				if (!int.TryParse (Arg (2), out var progress))
					return "usage: seek <id> <progress>";
				return WithView<SeekBar> (Arg (1), bar => { bar.SetProgressFromUser (progress); return null; });
			case "rate":
				if (!float.TryParse (Arg (2), NumberStyles.Float, CultureInfo.InvariantCulture, out var stars))
					return "usage: rate <id> <stars>";
				return WithView<RatingBar> (Arg (1), bar => { bar.Rating = stars; return null; });
			case "scroll":
				if (!int.TryParse (Arg (2), out var first))
					return "usage: scroll <id> <first>";
				return WithView<AbsListView> (Arg (1), list => { list.SetSelection (first); return null; });
			case "network":
				if (Arg (1) != "on" && Arg (1) != "off")
					return "usage: network on|off";
				AndroidDevice.SetNetwork (Arg (1) == "on");
				return null;
			case "wait":
				if (!double.TryParse (Arg (1), NumberStyles.Float, CultureInfo.InvariantCulture, out var seconds) || seconds < 0)
					return "usage: wait <seconds>";
				Thread.Sleep (TimeSpan.FromSeconds (seconds));
				return null;
			default:
				return "unknown command: " + command;
			}
		}

		static string WithView<T> (string id, Func<T, string> action) where T : View => WithView<T> (id, (view, path) => action (view));

		// Finds the view named id (open dialog, then the activity's content, then its sliding menu) and acts on it
		// on the main looper; the action also gets the views from the root down to it. With nth, it is the nth view
		// (from 0) with that id in the order the screen prints them.
		static string WithView<T> (string id, Func<T, List<View>, string> action, int? nth = null) where T : View
		{
			if (id == null)
				return "no view named";
			return OnMain (() => {
				var activity = AndroidDevice.CurrentActivity;
				if (activity == null)
					return "no view " + id;
				int value = AppResources.IdValue (id);
				var dialog = AndroidDevice.OpenDialog?.ContentView;
				var menu = Screen.MenuOf (activity)?.Menu;
				var roots = nth == null ? new[] { dialog, activity.ContentView, menu } : new[] { activity.ContentView, menu, dialog };
				var path = roots.SelectMany (root => PathsTo (root, value)).ElementAtOrDefault (nth ?? 0);
				if (path == null)
					return "no view " + id + (nth == null ? "" : " " + nth);
				var view = path [path.Count - 1];
				if (!(view is T typed))
					return id + " is a " + view.GetType ().Name + ", not a " + typeof (T).Name;
				if (path.Any (v => v.Visibility != ViewStates.Visible))
					return id + " is not visible";
				return action (typed, path);
			});
		}

		// The views from root down to each view with that id, in the order the screen prints them.
		static IEnumerable<List<View>> PathsTo (View root, int id)
		{
			if (root == null)
				yield break;
			if (root.Id == id) {
				yield return new List<View> { root };
				yield break;
			}
			if (root is ViewGroup group)
				for (int i = 0; i < group.ChildCount; i++)
					foreach (var path in PathsTo (group.GetChildAt (i), id)) {
						path.Insert (0, root);
						yield return path;
					}
		}

		// Runs the action on the main looper (as the user's touch would) and returns its answer.
		static string OnMain (Func<string> action)
		{
			string answer = null;
			using var done = new ManualResetEventSlim ();
			AndroidDevice.Post (() => {
				try {
					answer = action ();
				} finally {
					done.Set ();
				}
			});
			while (!done.Wait (100)) {
				if (AndroidDevice.Crash != null)
					return null;
			}
			return answer;
		}

		// Waits until the app is idle; a crash ends the console.
		static void Settle ()
		{
			if (!AndroidDevice.WaitIdle ())
				Console.WriteLine ("(the app is still busy)");
			if (AndroidDevice.Crash != null) {
				Console.WriteLine ("crash: " + AndroidDevice.Crash.GetType ().FullName + ": " + AndroidDevice.Crash.Message);
				Console.Out.Flush ();
				Environment.Exit (1);
			}
		}

		static void Show (string said)
		{
			if (said != null)
				Console.WriteLine (said);
			var screen = OnMain (() => {
				try {
					return Screen.Draw ();
				} catch (Exception e) {
					return "(screen failed: " + e.Message + ")\n";
				}
			});
			Settle ();
			Console.Write (screen);
			Console.Write ("> ");
			Console.Out.Flush ();
		}

		// The folder holding the solution file (where .device/ lives); the current folder when not found.
		static string RepoRoot ()
		{
			for (var dir = new DirectoryInfo (AppContext.BaseDirectory); dir != null; dir = dir.Parent)
				if (File.Exists (Path.Combine (dir.FullName, "SELRITRO.slnx")))
					return dir.FullName;
			return Directory.GetCurrentDirectory ();
		}
	}
}
