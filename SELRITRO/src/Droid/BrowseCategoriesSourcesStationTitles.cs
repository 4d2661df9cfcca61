/*
 * Lists the stories of one station from the flat station list, chosen by the stationIndex extra
 * that BrowseCategoriesSources sends. The station's name becomes the heading, and TitleList's
 * LoadStories then fetches and pages its play list.
 */
using System;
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
  public class BrowseCategoriesSourcesStationTitles : TitleList
  {
    protected override void OnCreate(Bundle bundle)
    {
      base.OnCreate(bundle);

      Window.SetFormat(Android.Graphics.Format.Rgba8888);
      Window.AddFlags(WindowManagerFlags.DitherEnable);

      this.SetupMenu(Resource.Layout.browse_grouped_categories, SlidingMenu);
      
      BindSharedUI();

      using (var buttonSelectList = FindViewById<LinearLayout>(Resource.Id.button_back_strip_layout))
      {
        buttonSelectList.Click += delegate
        {
          var activity = new Intent(this, typeof(BrowseCategories));
          StartActivity(activity);
        };
      }
      // ListView item built from navigation
      App = (WelveVia)Application;

      // A missing extra falls back to station 0. A non-numeric string makes Convert.ToInt32 throw,
      // and an index past the end of the list throws on the next line.
      int stationIndex = Convert.ToInt32(Intent.GetStringExtra("stationIndex") ?? "0");

      Station = App.StationList.Stations[stationIndex];

      using (var title = FindViewById<TextView>(Resource.Id.title))
      {
        title.Text = Station.Name;
      }

			// This call has to come after App and Station are set, because it reads both of them.
			LoadStories();
		}
  }
}
