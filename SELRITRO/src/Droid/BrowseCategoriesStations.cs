/*
 * Lists the stations of one category group and forwards a tapped row to
 * BrowseCategoriesStationTitles, along with its group index, row index and station name. The
 * category index arrives as a string extra and is kept in a field, because OnListItemClick needs
 * it later to find the same group. Any exception during setup is serialized to JSON together with
 * the index and title and passed to _app.EmailException instead of being rethrown.
 */
using System;
using SlidingMenuSharp;
using Android.App;
using Android.Content;
using Android.OS;
using Android.Views;
using Android.Widget;
using SlidingMenuSharp.App;
using Newtonsoft.Json;
using SELRITRO.Core;
using SELRITRO.Droid.Adapters;

namespace SELRITRO.Droid
{
  [Activity(ScreenOrientation = Android.Content.PM.ScreenOrientation.Portrait, Theme = "@style/Theme.SELRITRO")]
  public class BrowseCategoriesStations : AppListActivity
  {
    WelveVia _app;
    /// <summary>
    /// This stays 0 until it is parsed, so the error report shows 0 if setup fails before that
    /// point.
    /// </summary>
    int _categoryIndex;

    protected override void OnCreate(Bundle bundle)
    {
      // This is declared outside the try so the catch can include it in the report. It stays empty
      // if the failure happens before the extra is read.
      string title = string.Empty;

      try
      {
        base.OnCreate(bundle);

        _app = (WelveVia)Application;

        _categoryIndex = Convert.ToInt32(Intent.GetStringExtra("categoryIndex") ?? "0");

        title = Intent.GetStringExtra("title");

        Window.SetFormat(Android.Graphics.Format.Rgba8888);
        Window.AddFlags(WindowManagerFlags.DitherEnable);

        this.SetupMenu(Resource.Layout.browse_categories_substations, SlidingMenu);

        bool expired = ((WelveVia)Application).Expired;

        if (!string.IsNullOrEmpty(title))
        {
          using (var titleView = FindViewById<TextView>(Resource.Id.title))
          {
            titleView.Text = title;
          }
        }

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

        ListAdapter = new StationItemAdapter(this, _app.GroupedStationList.Groups[_categoryIndex].Stations);
      }
      catch (Exception ex)
      {
        // Ignoring reference loops lets the serializer walk exception objects whose properties
        // point back to each other, instead of failing partway through.
        string message = string.Format("Category Index: {0}\n\nTitle: {1}\n\nException: {2}",
          _categoryIndex, 
          title,
          JsonConvert.SerializeObject(
            ex, Formatting.Indented, 
            new JsonSerializerSettings
            {
                ReferenceLoopHandling = ReferenceLoopHandling.Ignore
            })
        );

        _app.EmailException(message);
      }
    }

    protected override void OnListItemClick(ListView l, View v, int position, long id)
    {
      var activity = new Intent(this, typeof(BrowseCategoriesStationTitles));
      activity.PutExtra("categoryIndex", Convert.ToString(_categoryIndex));
      activity.PutExtra("subCategoryIndex", Convert.ToString(position));
      // The station name is sent along so the next screen can show it as its heading.
      activity.PutExtra("title", _app.GroupedStationList.Groups[_categoryIndex].Stations[position].Name);
      StartActivity(activity);
    }
  }
}
