/*
 * Lists the stories of one station inside a category group, chosen from App.GroupedStationList by
 * the categoryIndex and subCategoryIndex extras that BrowseCategoriesStations sends. An optional
 * title extra replaces the heading, and TitleList's LoadStories fetches the play list once the
 * Station field is set.
 */
using System;
using System.Linq;
using SlidingMenuSharp;
using Android.App;
using Android.OS;
using Android.Runtime;
using Android.Views;
using Android.Widget;
using SELRITRO.Core.Models;
using SELRITRO.Droid.Adapters;
using Android.Content;
using Java.Lang;
using SlidingMenuSharp.App;

namespace SELRITRO.Droid
{
  [Activity(ScreenOrientation = Android.Content.PM.ScreenOrientation.Portrait, Theme = "@style/Theme.SELRITRO")]
  public class BrowseCategoriesStationTitles : TitleList
  {
    protected override void OnCreate(Bundle bundle)
    {
      base.OnCreate(bundle);

      Window.SetFormat(Android.Graphics.Format.Rgba8888);
      Window.AddFlags(WindowManagerFlags.DitherEnable);

      this.SetupMenu(Resource.Layout.browse_categories_substations, SlidingMenu);

      // When this flag is set, popup_product is hidden. Otherwise, tapping popup opens the flat
      // station list in BrowseCategoriesSources.
      bool expired = ((WelveVia)Application).Expired;

      BindSharedUI();

      if (expired)
      {
        using (var popup = FindViewById<LinearLayout>(Resource.Id.popup_product))
        {
          popup.Visibility = ViewStates.Gone;
        }
      }
      else
      {
        using (var popup = FindViewById<LinearLayout>(Resource.Id.popup))
        {
          popup.Click += delegate
          {
            var activity = new Intent(this, typeof(BrowseCategoriesSources));
            StartActivity(activity);
          };
        }
      }

      App = (WelveVia)Application;

      int categoryIndex = Convert.ToInt32(Intent.GetStringExtra("categoryIndex") ?? "0");
      // Both indexes default to 0 when the extra is absent, so a launch with no extras shows the
      // first station of the first group.
      int stationIndex = Convert.ToInt32(Intent.GetStringExtra("subCategoryIndex") ?? "0");
      string title = Intent.GetStringExtra("title");

      if (!string.IsNullOrEmpty(title))
      {
        using (var titleView = FindViewById<TextView>(Resource.Id.title))
        {
          titleView.Text = title;
        }
      }

      // ListView item built from navigation
      Station = App.GroupedStationList.Groups[categoryIndex].Stations[stationIndex];

      LoadStories();
    }
  }
}
