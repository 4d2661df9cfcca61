using System;
using Android.Text;
using Java.Lang;

namespace SELRITRO.Droid
{
	public class MinMaxInputFilter : Java.Lang.Object, IInputFilter
	{

		private readonly int _min;
		private readonly int _max;

		public MinMaxInputFilter(int min, int max)
		{
			_min = min;
			_max = max;
		}

		public ICharSequence FilterFormatted(ICharSequence source, int start, int end, ISpanned dest, int dstart, int dend)
		{
			try
			{
				// Builds the text as it would read after the edit, source's start..end replacing
				// dest's dstart..dend, e.g. min 1, max 12, field "1", typing "5" at position 1
				// gives "15", which is out of range and rejected.
				var input = dest.ToString().Remove(dstart, dend - dstart).Insert(dstart, source.ToString().Substring(start, end - start));
				// Anything int.Parse cannot read, such as a lone "-" or a value beyond int range,
				// throws and falls through to rejection.
				if (IsInRange(_min, _max, int.Parse(input)))
				{
					// Return null, meaning leave as is...
					return null;
				}
			}
			catch (System.Exception)
			{
			}

			// Invalid, send back empty string...
			return new Java.Lang.String(string.Empty);
		}

		/// <summary>
		/// Bounds may be given in either order, so (12, 1) accepts the same values as (1, 12); both
		/// ends are inclusive.
		/// </summary>
		private static bool IsInRange(int min, int max, int input)
		{
			if (max > min)
			{
				return input >= min && input <= max;
			}
			else
			{
				return input >= max && input <= min;
			}
		}
	}
}
