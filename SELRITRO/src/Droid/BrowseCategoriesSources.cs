/*
 * Shows the app's flat station list in a portrait list screen and passes the tapped row's position
 * to BrowseCategoriesSourcesStationTitles as a string extra. The back strip opens
 * BrowseCategories. This screen's adapter and the next screen both index
 * _app.StationList.Stations, so a position only points to the same station while that list is
 * unchanged.
 */
using System;
using SlidingMenuSharp;
using Android.App;
using Android.Content;
using Android.OS;
using Android.Runtime;
using Android.Views;
using Android.Widget;
using SlidingMenuSharp.App;
using SELRITRO.Core;
using SELRITRO.Droid.Adapters;

namespace SELRITRO.Droid
{
  [Activity(ScreenOrientation = Android.Content.PM.ScreenOrientation.Portrait, Theme = "@style/Theme.SELRITRO")]
  public class BrowseCategoriesSources : AppListActivity
  {
    WelveVia _app;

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

      _app = (WelveVia)Application;

      ListAdapter = new StationItemAdapter(this, _app.StationList.Stations);
    }

    protected override void OnListItemClick(ListView l, View v, int position, long id)
    {
      var activity = new Intent(this, typeof(BrowseCategoriesSourcesStationTitles));
      // The position is sent as a string because the receiving screen parses it with
      // Convert.ToInt32; for example, row 3 becomes "3".
      activity.PutExtra("stationIndex", Convert.ToString(position));
      StartActivity(activity);
    }

  }
}
