/*
 * Shows the app's station groups from GroupedStationList as a list. Tapping a group opens
 * BrowseCategoriesStations with that group's index and name. When the account is not expired,
 * tapping the browse row opens BrowseCategoriesSources.
 */
using System;
using Android.App;
using Android.Content;
using Android.Graphics;
using Android.OS;
using Android.Views;
using Android.Webkit;
using Android.Widget;
using SELRITRO.Core.Models;
using SELRITRO.Droid.Adapters;

namespace SELRITRO.Droid {
    [Activity(Theme = "@style/Theme.SELRITRO", ScreenOrientation = Android.Content.PM.ScreenOrientation.Portrait)]
    public class BrowseCategories : AppListActivity {
        private WelveVia _app;

        protected override void OnCreate(Bundle bundle) {
            base.OnCreate(bundle);

            _app = (WelveVia) Application;

            Window.SetFormat(Android.Graphics.Format.Rgba8888);
            Window.AddFlags(WindowManagerFlags.Dither);

            this.SetupMenu(Resource.Layout.Shared_Menu, SlidingMenu);
            var expired = ((WelveVia) Application).Expired;
            BindSharedUI();

            // When expired, Expired_Wrapper is hidden and the browse row gets no click handler.
            if (expired) {
                using (var wrapper = FindViewById<LinearLayout>(Resource.Id.Expired_Wrapper)) {
                    wrapper.Visibility = ViewStates.Gone;
                }
            }
            else {
                using (var wrapper = FindViewById<LinearLayout>(Resource.Id.StoryBrowseRowContainer)) {
                    wrapper.Click += (sender, e) => {
                        var intent = new Intent(this, typeof (BrowseCategoriesSources));
                        StartActivity(intent);
                    };
                }
            }

            ListAdapter = new GroupItemAdapter(this, _app.GroupedStationList.Groups);
        }

        /// <summary>
        /// position indexes Groups directly and is sent as a string extra, so the receiving
        /// activity has to parse categoryIndex back to a number.
        /// </summary>
        protected override void OnListItemClick(ListView l, View v, int position, long id) {
            var intent = new Intent(this, typeof (BrowseCategoriesStations));
            intent.PutExtra("categoryIndex", System.Convert.ToString(position));
            intent.PutExtra("title", _app.GroupedStationList.Groups[position].Name);
            StartActivity(intent);
        }
    }
}
