// Stand-in for Android.Content.Res.Resources of Mono.Android: the app's strings and colours from Resources/values.
using Android.Graphics;

namespace Android.Content.Res
{
	public class Resources : Java.Lang.Object
	{
		public string GetString (int id)
		{
			return AppResources.GetString (id);
		}

		public Color GetColor (int id)
		{
			var name = AppResources.FieldName ("Color", id);
			if (name == null)
				throw new System.Collections.Generic.KeyNotFoundException ("No color resource has the id " + id + ".");
			return Color.ParseColor (ResourceValues.GetColor (name));
		}
	}
}
