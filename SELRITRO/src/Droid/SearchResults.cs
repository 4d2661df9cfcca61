/*
 * Shows paged story search results in a list. OnResume reads the search type and term from the
 * launching Intent, and the advanced filter for non-quick searches. It then runs a quick or an
 * advanced search for the current user and either fills the list with a StoryItemAdapter or shows
 * a no-results label. After that, the scroll handler fetches more pages of PageSize stories as the
 * user nears the bottom and appends them to the same adapter, using the page, resultCount and
 * loading fields it shares with OnResume. Errors on either path are emailed through the
 * application object rather than shown.
 */
using System;
using System.Linq;

using Android.App;
using Android.Content.PM;
using Android.Graphics;
using Android.OS;
using Android.Util;
using Android.Views;
using Android.Widget;

using SlidingMenuSharp;
using SlidingMenuSharp.App;

using SELRITRO.Droid.Adapters;
using SELRITRO.Core.Models;

namespace SELRITRO.Droid
{
    [Activity(Theme = "@style/Theme.SELRITRO", ScreenOrientation = ScreenOrientation.Portrait)]
    public class SearchResults : AppListActivity
    {
        static readonly string LogTag = typeof(SearchResults).Name;

        /// <summary>
        /// Caps how many extra pages the scroll handler may request: page is incremented only while
        /// below this, so it reaches at most 10, giving skips from 50 up to 500.
        /// </summary>
        const int MaxPage = 10;
        /// <summary>
        /// Number of stories asked for per request, and also the step between skips.
        /// </summary>
        const int PageSize = 50;

        WelveVia app;

        /// <summary>
        /// page counts extra pages loaded since the last OnResume, and resultCount holds the result
        /// count of that first response, which bounds further loading.
        /// </summary>
        int page, resultCount;
        /// <summary>
        /// True while a scroll-triggered request is running.
        /// </summary>
        bool loading;

        String searchType;
        string term;
        string advanced;

        protected override void OnCreate(Bundle bundle)
        {
            base.OnCreate(bundle);

            // Asks for a 32-bit RGBA window with dithering turned on.
            Window.SetFormat(Format.Rgba8888);
            Window.AddFlags(WindowManagerFlags.Dither);
            this.SetupMenu(Resource.Layout.My_Account, SlidingMenu);
            BindSharedUI();
            app = (WelveVia)Application;

            // Get our button from the layout resource, and attach an event to it
            using (var searchButton = FindViewById<FrameLayout>(Resource.Id.buttonSearch))
            {
                // Opens a new Search screen and finishes this one, so it is not left on the back
                // stack.
                searchButton.Click += (sender, args) =>
                {
                    StartActivity(typeof(Search));
                    Finish();

                    GC.Collect();
                };
            }

            loading = false;
        }

        /// <summary>
        /// Runs on every resume, so each return to the screen repeats the search and replaces the
        /// adapter.
        /// </summary>
        protected override async void OnResume()
        {
            base.OnResume();


            searchType = Intent.GetStringExtra("type");
            term = Intent.GetStringExtra("term");
            page = 0;

            try
            {
                await app.CheckOnlineStatus(this);

                if (searchType == "quick")
                {
                    // Each rerun starts again from page 0, so results start at the beginning.
                    SearchResponse response = await app.Services.Search(app.User.Id, term, page, PageSize);
                    resultCount = response.Results.Count;

                    if (response.Results.Count == 0)
                    {
                        var tvNoResults = FindViewById<TextView>(Resource.Id.tvNoResults);
                        tvNoResults.Visibility = ViewStates.Visible;

                        // Hiding both the list and its empty view leaves tvNoResults as the only
                        // message shown.
                        ListView.Visibility = ViewStates.Invisible;
                        ListView.EmptyView.Visibility = ViewStates.Invisible;
                    }
                    else
                    {
                        ListView.Adapter = new StoryItemAdapter(this, response.Stories);
                        // Removing the handler before adding it keeps a single subscription when
                        // OnResume runs again.
                        ListView.Scroll -= ListViewOnScroll;
                        ListView.Scroll += ListViewOnScroll;
                        ListView.Visibility = ViewStates.Visible;
                    }
                }
                else
                {
                    // The advanced filter is read only in this branch; scroll loads reuse the
                    // value stored here.
                    advanced = Intent.GetStringExtra("advanced");

                    SearchResponse response = await app.Services.AdvancedSearch(
                        app.User.Id, page, PageSize, term, advanced);
                    resultCount = response.Results.Count;

                    if (response.Results.Count == 0)
                    {
                        var tvNoResults = FindViewById<TextView>(Resource.Id.tvNoResults);
                        tvNoResults.Visibility = ViewStates.Visible;

                        ListView.Visibility = ViewStates.Invisible;
                        ListView.EmptyView.Visibility = ViewStates.Invisible;
                    }
                    else
                    {
                        ListView.Adapter = new StoryItemAdapter(this, response.Stories);
                        ListView.Scroll -= ListViewOnScroll;
                        ListView.Scroll += ListViewOnScroll;
                        ListView.Visibility = ViewStates.Visible;
                    }
                }
            }
            catch (Exception ex)
            {
                // Reference loops are ignored, so serializing an exception whose objects refer
                // back to each other does not itself throw.
                string info = String.Format("Exception: {0}", Newtonsoft.Json.JsonConvert.SerializeObject(ex, Newtonsoft.Json.Formatting.Indented, new Newtonsoft.Json.JsonSerializerSettings() { ReferenceLoopHandling = Newtonsoft.Json.ReferenceLoopHandling.Ignore }));
                app.EmailException(info);
            }
        }

        /// <summary>
        /// Appends the next page of stories when the user scrolls near the end of the list.
        /// </summary>
        private async void ListViewOnScroll(object sender, AbsListView.ScrollEventArgs args)
        {
            if (page >= MaxPage)
                return;

            try
            {
                // Loads when the last visible row is within 25 of the end: first row 20 with 8
                // visible and 50 in total gives 28 >= 25.
                bool loadMore = args.FirstVisibleItem + args.VisibleItemCount >= args.TotalItemCount - 25;
                if (!loading && loadMore && ((StoryItemAdapter)ListView.Adapter).Count < resultCount)
                {
                    // Set before the await so scroll events that arrive during the request do not
                    // start another load. It is cleared on success and in the catch, so a failed
                    // request does not stop later loads; the catch also puts the page back.
                    loading = true;
                    page++;

                    // On the first extra load, page 1 gives skip 50, right after the 50 stories
                    // from OnResume.
                    int skip = page * PageSize;
                    if (searchType == "quick")
                    {
                        SearchResponse response = await app.Services.Search(app.User.Id, term, skip, PageSize);
                        ((StoryItemAdapter)ListView.Adapter).AddStories(response.Stories);
                        loading = false;
                    }
                    else
                    {
                        SearchResponse response = await app.Services.AdvancedSearch(app.User.Id, skip, PageSize, term, advanced);
                        ((StoryItemAdapter)ListView.Adapter).AddStories(response.Stories);
                        loading = false;
                    }
                }
            }
            catch (Exception ex)
            {
                app.EmailException("Search Results - OnScroll\n\n" + ex.ToString());
                // The increment is undone only if it happened; an exception thrown before loading
                // was set, such as from the adapter cast, leaves page unchanged.
                if (loading)
                    page--;
                loading = false;
            }
        }

        protected override void OnListItemClick(ListView l, View v, int position, long id)
        {
            // position indexes the adapter's stories, so the clicked row maps straight to its
            // story.
            Story story = ((StoryItemAdapter)l.Adapter).GetStory(position);
            this.Playstory(story.Id, story.Episode, 0, false, 0);

            GC.Collect();
        }
    }
}
