// Stand-in for Android.Text.IInputFilter and ISpanned of Mono.Android (text-edit filters and the text they edit).
using Java.Lang;

namespace Android.Text
{
	public interface IInputFilter
	{
		/// <summary>Null keeps source[start, end) as typed; otherwise the returned text replaces it.</summary>
		ICharSequence FilterFormatted (ICharSequence source, int start, int end, ISpanned dest, int dstart, int dend);
	}

	public interface ISpanned : ICharSequence
	{
	}

	/// <summary>Plain text handed to filters as the text being edited.</summary>
	sealed class PlainSpanned : Object, ISpanned
	{
		readonly string text;

		public PlainSpanned (string text)
		{
			this.text = text ?? string.Empty;
		}

		public override string ToString () => text;
	}
}
