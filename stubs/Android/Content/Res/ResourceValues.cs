// Stand-in part of Mono.Android's resource system: reads the app's Resources/values/*.xml (strings and colours).
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using System.Xml.Linq;

namespace Android.Content.Res
{
	static class ResourceValues
	{
		static readonly object sync = new object ();
		static string loadedFrom;
		static Dictionary<string, string> strings;
		static Dictionary<string, string> colors;

		public static string GetString (string name)
		{
			Load ();
			// A missing name throws KeyNotFoundException here, where Android throws
			// Resources.NotFoundException.
			if (!strings.TryGetValue (name, out var value))
				throw new KeyNotFoundException ("Resources/values has no string named " + name + ".");
			return value;
		}

		public static string GetColor (string name)
		{
			Load ();
			if (!colors.TryGetValue (name, out var value))
				throw new KeyNotFoundException ("Resources/values has no color named " + name + ".");
			return value;
		}

		static void Load ()
		{
			var dir = Path.Combine (AppResources.Folder, "Resources", "values");
			lock (sync) {
				if (loadedFrom == dir)
					return;
				var s = new Dictionary<string, string> ();
				var c = new Dictionary<string, string> ();
				if (Directory.Exists (dir)) {
					foreach (var file in Directory.GetFiles (dir, "*.xml")) {
						var root = XDocument.Load (file).Root;
						if (root == null)
							continue;
						foreach (var e in root.Elements ()) {
							var name = (string)e.Attribute ("name");
							if (name == null)
								continue;
							if (e.Name.LocalName == "string")
								s[name] = Unescape (e.Value);
							else if (e.Name.LocalName == "color")
								c[name] = e.Value.Trim ();
						}
					}
				}
				strings = s;
				colors = c;
				loadedFrom = dir;
			}
		}

		/// <summary>
		/// Android's reading of resource text: runs of white space become one space outside double
		/// quotes, the quotes themselves are dropped, and \n, \t, \', \", \\ and \@ are escapes.
		/// </summary>
		public static string Unescape (string raw)
		{
			if (raw == null)
				return null;
			var sb = new StringBuilder ();
			bool quoted = false, space = false;
			for (int i = 0; i < raw.Length; i++) {
				char ch = raw[i];
				if (ch == '\\' && i + 1 < raw.Length) {
					space = false;
					char next = raw[++i];
					sb.Append (next == 'n' ? '\n' : next == 't' ? '\t' : next);
				} else if (ch == '"') {
					quoted = !quoted;
					space = false;
				} else if (!quoted && char.IsWhiteSpace (ch)) {
					if (!space)
						sb.Append (' ');
					space = true;
				} else {
					sb.Append (ch);
					space = false;
				}
			}
			return sb.ToString ().Trim (' ');
		}
	}
}
