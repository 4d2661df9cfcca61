/*
 * Base class for story-list screens: a subclass sets App and Station, then calls LoadStories,
 * which fetches the first 50 stories and binds them. Scrolling near the end appends further
 * 50-story pages until the adapter holds the station's count or ten extra pages are loaded, which
 * caps the list at 550 stories.
 */
using Android.Util;
using Android.Views;
using Android.Widget;
using SELRITRO.Core.Models;
using SELRITRO.Droid.Adapters;
using System.Collections.Generic;
using Android.Content;
using Java.Lang;
using SlidingMenuSharp.App;
using System.Threading.Tasks;

namespace SELRITRO.Droid
{
  public abstract class TitleList : AppListActivity
  {
    const int PageSize = 50;
    const int MaxPage = 10;

    int _totalCount = 0;
    int _page = 0;

    public WelveVia App;
    public Station Station;
    private bool _loading;

    protected async void LoadStories()
    {
      await App.CheckOnlineStatus(this);

      var playList = await App.Services.GetStationPlayList(App.User.Id, Station.Id, 0, PageSize);

      LoadStories(playList);
    }

    protected void LoadStories(PlayList playList)
    {
      // The total comes from the station rather than from the page, so it bounds all later paging.
      _totalCount = playList.Station.Count;

      LoadStories(playList.Stories);
    }

    /// <summary>
    /// This overload accepts either a PlayList or a story list; any other type fails at the cast.
    /// </summary>
    protected void LoadStories(object data)
    {
      var playList = data as PlayList;
      var items = playList != null ? playList.Stories : (List<Story>)data;

      ListAdapter = new StoryItemAdapter(this, items);
      ListView.Scroll += ListViewOnScroll;
    }

    private async void ListViewOnScroll(object sender, AbsListView.ScrollEventArgs args)
    {
      if (_page >= MaxPage) return;

      try
      {
        // This is true when the last visible row is within 25 rows of the end. For example, a
        // first visible row of 20 plus 10 visible rows gives 30, which meets 50 minus 25.
        var loadMore = (args.FirstVisibleItem + args.VisibleItemCount >= args.TotalItemCount - 25);

        var listAdapter = (StoryItemAdapter)ListAdapter;

        if (!_loading && loadMore && listAdapter.Count < _totalCount)
        {
          _loading = true;

          _page++;

          // Page 1 skips the 50 stories of the initial load, and page 10, the last one, skips 500.
          var skip = _page * PageSize;

          await App.CheckOnlineStatus(this);

          var playList = await App.Services.GetStationPlayList(App.User.Id, Station.Id, skip, PageSize);

          listAdapter.AddStories(playList.Stories);

          // The pause keeps _loading set for half a second after appending, so scroll events
          // during that time request nothing.
          await Task.Delay(500);

          _loading = false;
        }
      }
      catch (System.Exception ex)
      {
        App.EmailException("Search Results - OnScroll\n\n" + ex);

        // Clears the flag so later scrolls can retry the same page: the flag is set just
        // before the page counter advances, so the counter is put back.
        if (_loading)
          _page--;
        _loading = false;
      }
    }

    protected override void OnListItemClick(ListView l, View v, int position, long id)
    {
      var item = ((StoryItemAdapter)l.Adapter).GetStory(position);
      this.Playstory(item.Id, item.Episode, 0, false, 0);
    }

  }
}
