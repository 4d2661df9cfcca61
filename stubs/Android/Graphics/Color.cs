// Stand-in for Android.Graphics.Color of Mono.Android: an ARGB colour value.
using System;
using System.Globalization;

namespace Android.Graphics
{
	public struct Color
	{
		readonly int argb;

		public Color (int argb)
		{
			this.argb = argb;
		}

		public static Color Transparent => new Color (0);

		public int ToArgb () => argb;

		/// <summary>Reads "#RRGGBB" or "#AARRGGBB" (also "#RGB" and "#ARGB", as in resource files).</summary>
		public static Color ParseColor (string colorString)
		{
			var s = (colorString ?? string.Empty).Trim ();
			// Colour names such as "red", which Android's parseColor accepts, throw here.
			if (!s.StartsWith ("#", StringComparison.Ordinal))
				throw new ArgumentException ("Unknown color: " + colorString);
			s = s.Substring (1);
			if (s.Length == 3 || s.Length == 4) {
				var expanded = "";
				foreach (var ch in s)
					expanded += new string (ch, 2);
				s = expanded;
			}
			if (s.Length == 6)
				s = "FF" + s;
			if (s.Length != 8 || !uint.TryParse (s, NumberStyles.HexNumber, CultureInfo.InvariantCulture, out var value))
				throw new ArgumentException ("Unknown color: " + colorString);
			return new Color (unchecked ((int)value));
		}

		public override string ToString () => "#" + argb.ToString ("X8", CultureInfo.InvariantCulture);
	}
}
