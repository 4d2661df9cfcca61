/*
 * Shows the user's story history, fetched from App.Services.GetHistory on every OnResume after a
 * connectivity check, so the list is reloaded each time the screen comes back. A null Stories
 * result is treated as an empty list. In that case the list is hidden and the no-history message
 * is shown. ListView.EmptyView is made invisible in both cases, so only that message signals an
 * empty history.
 */
using System.Collections.Generic;
using Android.App;
using Android.Graphics;
using Android.OS;
using Android.Views;
using Android.Widget;
using SELRITRO.Core.Models;
using SELRITRO.Droid.Adapters;
using Story = SELRITRO.Core.Models.Story;

namespace SELRITRO.Droid
{
	[Activity(Theme = "@style/Theme.SELRITRO", ScreenOrientation = Android.Content.PM.ScreenOrientation.Portrait)]
	public class History : TitleList
	{
		private List<Story> _history;

		protected override void OnCreate(Bundle bundle)
		{
			base.OnCreate(bundle);
			Window.SetFormat(Format.Rgba8888);
			Window.AddFlags(WindowManagerFlags.Dither);
			this.SetupMenu(Resource.Layout.History, SlidingMenu);
			BindSharedUI();

			using (var title = FindViewById<TextView>(Resource.Id.titleBar))
			{
				title.Text = Resources.GetString(Resource.String.historyHeader);
			}

			// Set here because OnResume reads App.User and App.Services.
			App = (WelveVia)Application;
		}

		protected override async void OnResume()
		{
			base.OnResume();

			// check network
			await App.CheckOnlineStatus(this);

			// setup listview
			var recentStoriesResult = await App.Services.GetHistory(App.User.Id);
			// Replacing null with an empty list lets LoadStories and the count check below run
			// without a null case.
			_history = recentStoriesResult.Stories ?? new List<Story>();
			LoadStories(_history);

			using (var noHistory = FindViewById<TextView>(Resource.Id.noHistory))
			{
				if (_history == null || _history.Count == 0)
				{
					ListView.Visibility = ViewStates.Invisible;
					ListView.EmptyView.Visibility = ViewStates.Invisible;
					noHistory.Visibility = ViewStates.Visible;
					noHistory.Text = Resources.GetString(Resource.String.NoHistory);
				}
				else
				{
					noHistory.Visibility = ViewStates.Gone;
					ListView.EmptyView.Visibility = ViewStates.Invisible;
				}
			}
		}
	}
}
