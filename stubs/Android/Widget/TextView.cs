// Stand-in for Android.Widget.TextView of Mono.Android: holds its text, runs input filters and raises TextChanged.
using System;
using Android.Content;
using Android.Graphics;
using Android.Text;
using Android.Views;
using Android.Views.InputMethods;

namespace Android.Widget
{
	public class TextView : View
	{
		string text = string.Empty;
		IInputFilter[] filters = new IInputFilter[0];

		public TextView (Context context) : base (context) { }

		public event EventHandler<TextChangedEventArgs> TextChanged;

		/// <summary>Never null. Setting it runs the filters over the new text (as Android's setText does) and raises TextChanged.</summary>
		public string Text {
			get { return text; }
			set {
				var replacement = value ?? string.Empty;
				foreach (var filter in filters) {
					var filtered = filter.FilterFormatted (new Java.Lang.String (replacement), 0, replacement.Length, new PlainSpanned (string.Empty), 0, 0);
					if (filtered != null)
						replacement = filtered.ToString ();
				}
				var before = text.Length;
				text = replacement;
				TextChanged?.Invoke (this, new TextChangedEventArgs (text, 0, before, text.Length));
			}
		}

		/// <summary>The layout's android:hint, shown while the text is empty.</summary>
		public string Hint { get; set; }

		public Typeface Typeface { get; private set; }

		public TypefaceStyle TypefaceStyle { get; private set; }

		public InputTypes InputType { get; set; }

		public ImeAction ImeOptions { get; set; }

		public int Lines { get; private set; }

		public bool SingleLine { get; private set; }

		public bool HorizontallyScrolling { get; private set; }

		public void SetTypeface (Typeface tf, TypefaceStyle style)
		{
			Typeface = tf;
			TypefaceStyle = style;
		}

		public void SetFilters (IInputFilter[] filters)
		{
			this.filters = filters ?? new IInputFilter[0];
		}

		public void SetSingleLine (bool singleLine)
		{
			SingleLine = singleLine;
		}

		public void SetLines (int lines)
		{
			Lines = lines;
		}

		public void SetHorizontallyScrolling (bool whether)
		{
			HorizontallyScrolling = whether;
		}

		internal void Edit (int start, int end, string source)
		{
			var replacement = source;
			foreach (var filter in filters) {
				var filtered = filter.FilterFormatted (new Java.Lang.String (replacement), 0, replacement.Length, new PlainSpanned (text), start, end);
				if (filtered != null)
					replacement = filtered.ToString ();
			}
			if (replacement.Length == 0 && start == end)
				return;
			text = text.Substring (0, start) + replacement + text.Substring (end);
			TextChanged?.Invoke (this, new TextChangedEventArgs (text, start, end - start, replacement.Length));
		}
	}

	public class EditText : TextView
	{
		public EditText (Context context) : base (context) { }

		internal override bool FocusableInTouchMode => true;

		/// <summary>
		/// The user types: the field takes focus, its text is deleted, then each character is typed
		/// at the end. Each edit goes through the filters against the text as it stands and raises
		/// TextChanged, as the platform's editor does.
		/// </summary>
		public void TypeText (string typed)
		{
			RequestFocus ();
			Edit (0, Text.Length, string.Empty);
			foreach (var ch in typed ?? string.Empty)
				Edit (Text.Length, Text.Length, ch.ToString ());
		}
	}

	public class Button : TextView
	{
		/// <summary>Buttons take clicks by default.</summary>
		public Button (Context context) : base (context)
		{
			Clickable = true;
		}
	}
}
