// The device console of the Android stand-in: draws the device's screen (activity, views, list rows, sliding menu, dialog, toasts, notifications) as text.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text;
using Android.App;
using Android.Content.Res;
using Android.Text;
using Android.Views;
using Android.Webkit;
using Android.Widget;
using SlidingMenuSharp;
using SlidingMenuSharp.App;

namespace Device
{
	static class Screen
	{
		static readonly Dictionary<Notification, string> notified = new Dictionary<Notification, string> (ReferenceEqualityComparer.Instance);

		// The whole screen; runs on the main looper.
		public static string Draw ()
		{
			var text = new StringBuilder ();
			var activity = AndroidDevice.CurrentActivity;
			if (activity == null) {
				text.AppendLine ("=== home ===");
			} else {
				text.AppendLine ("=== " + activity.GetType ().Name + " ===");
				View (text, activity.ContentView, 0, false);
				var menu = MenuOf (activity);
				if (menu != null && menu.IsMenuShowing) {
					text.AppendLine ("--- menu ---");
					View (text, menu.Menu, 0, false);
				}
				var dialog = AndroidDevice.OpenDialog;
				if (dialog != null) {
					text.AppendLine ("--- dialog" + (string.IsNullOrEmpty (dialog.Title) ? "" : ": " + dialog.Title) + " ---");
					if (dialog is AlertDialog alert) {
						if (!string.IsNullOrEmpty (alert.Message))
							text.AppendLine ("message: " + OneLine (alert.Message));
						if (alert.PositiveButtonText != null)
							text.AppendLine ("positive: " + Quote (alert.PositiveButtonText));
						if (alert.NegativeButtonText != null)
							text.AppendLine ("negative: " + Quote (alert.NegativeButtonText));
					}
					View (text, dialog.ContentView, 0, false);
				}
			}
			foreach (var notification in AndroidDevice.Notifications) {
				var shown = string.Join (" | ", new[] { notification.ContentTitle, notification.ContentText }.Where (s => !string.IsNullOrEmpty (s)));
				if (shown.Length == 0)
					shown = notification.TickerText ?? "";
				if (notified.TryGetValue (notification, out var before) && before == shown)
					continue;
				notified [notification] = shown;
				text.AppendLine ("notification: " + OneLine (shown));
			}
			while (Toast.Shown.TryDequeue (out var toast))
				text.AppendLine ("toast: " + OneLine (toast));
			return text.ToString ();
		}

		// The sliding menu of the activity, when its screen has one.
		public static SlidingMenu MenuOf (Activity activity) => activity switch {
			SlidingActivity sliding => sliding.SlidingMenu,
			SlidingListActivity slidingList => slidingList.SlidingMenu,
			_ => null,
		};

		// One line per named view or view that shows something; unnamed containers only through their children.
		static void View (StringBuilder text, View view, int depth, bool hidden)
		{
			if (view == null)
				return;
			var name = view.Id == Android.Views.View.NoId ? null : AppResources.IdName (view.Id);
			var gone = view.Visibility == ViewStates.Gone;
			hidden |= view.Visibility == ViewStates.Invisible;
			if (gone) {
				if (name != null)
					text.Append (' ', 2 * depth).AppendLine (name + " " + view.GetType ().Name + " gone");
				return;
			}
			var what = Describe (view);
			var shown = name != null || what != null;
			if (shown) {
				text.Append (' ', 2 * depth).Append (name ?? "-").Append (' ').Append (view.GetType ().Name);
				if (what != null)
					text.Append (' ').Append (what);
				if (view.LayoutParameters is ViewGroup.MarginLayoutParams margins && margins.LeftMargin != 0)
					text.Append (" left ").Append (margins.LeftMargin);
				if (hidden)
					text.Append (" invisible");
				text.AppendLine ();
			}
			if (view is AbsListView list) {
				Rows (text, list, depth + 1);
				return;
			}
			if (view is ViewGroup group && !(view is Spinner))
				for (int i = 0; i < group.ChildCount; i++)
					View (text, group.GetChildAt (i), shown ? depth + 1 : depth, hidden);
		}

		// What a view shows, or null when it shows nothing worth a line of its own.
		static string Describe (View view)
		{
			switch (view) {
			case TextView textView:
				if (textView.Text.Length > 0)
					return Quote (textView.InputType.HasFlag (InputTypes.TextVariationPassword) ? new string ('*', textView.Text.Length) : textView.Text);
				return string.IsNullOrEmpty (textView.Hint) ? null : "hint " + Quote (textView.Hint);
			case RatingBar rating:
				return "rating " + rating.Rating.ToString (CultureInfo.InvariantCulture) + "/" + rating.NumStars;
			case ProgressBar progress:
				return progress.Progress + "/" + progress.Max;
			case Spinner spinner:
				var selected = spinner.SelectedItemPosition;
				if (spinner.Adapter == null || selected < 0 || selected >= spinner.Count)
					return "(none of " + spinner.Count + ")";
				var row = spinner.Adapter.GetView (selected, null, spinner);
				return Quote (string.Join (" | ", Texts (row))) + " (item " + selected + " of " + spinner.Count + ")";
			case AbsListView list:
				return list.Count + " rows";
			case WebView web:
				return web.Url ?? "(blank)";
			case ImageView image:
				if (image.ImageUrl != null)
					return image.ImageUrl;
				return image.ImageResource != 0 ? "@" + (AppResources.DrawableName (image.ImageResource) ?? image.ImageResource.ToString ()) : null;
			default:
				return string.IsNullOrEmpty (view.ContentDescription) ? null : Quote (view.ContentDescription);
			}
		}

		// A list's shown rows, numbered by position, each row's texts on one line.
		static void Rows (StringBuilder text, AbsListView list, int depth)
		{
			for (int i = 0; i < list.ChildCount; i++) {
				var row = list.GetChildAt (i);
				if (row == null || row.Visibility == ViewStates.Gone)
					continue;
				text.Append (' ', 2 * depth).Append ('[').Append (list.FirstVisiblePosition + i).Append ("] ")
					.AppendLine (string.Join (" | ", Texts (row)));
			}
		}

		static IEnumerable<string> Texts (View view)
		{
			if (view == null || view.Visibility == ViewStates.Gone)
				yield break;
			if (view is TextView textView && textView.Text.Length > 0)
				yield return OneLine (textView.Text);
			if (view is ViewGroup group)
				for (int i = 0; i < group.ChildCount; i++)
					foreach (var t in Texts (group.GetChildAt (i)))
						yield return t;
		}

		static string Quote (string s) => "\"" + OneLine (s) + "\"";

		static string OneLine (string s) => (s ?? "").Replace ("\r", "").Replace ("\n", "\\n");
	}
}
