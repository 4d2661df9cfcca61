/*
 * Lists the user's favorite stories from App.Favorites.Stories, plays one when it is tapped, and
 * removes one through a confirmation dialog. The adapter is created in OnCreate and refreshed from
 * the same collection on every OnResume. The dialog built in OnCreateDialog is kept in
 * _deleteDialog so that its Cancel and Delete handlers can dismiss it. Deleting awaits the server
 * removal, then drops the story from both the shared collection and the adapter. EmptyFavorites
 * swaps the list for a no-favorites message whenever that collection is empty.
 */
using System;
using System.Collections.Generic;
using Android.App;
using Android.Content;
using Android.Graphics;
using Android.OS;
using Android.Views;
using Android.Widget;
using SELRITRO.Core.Models;
using SELRITRO.Droid.Adapters;

namespace SELRITRO.Droid
{
	[Activity(Theme = "@style/Theme.SELRITRO", ScreenOrientation = Android.Content.PM.ScreenOrientation.Portrait)]
	public class Favorites : DeleteList
	{
		/// <summary>
		/// Set only in OnCreateDialog; CancelDialog and DeleteDialog dismiss it and expect it to
		/// exist by then.
		/// </summary>
		private AlertDialog _deleteDialog;

		protected override void OnCreate(Bundle bundle)
		{
			base.OnCreate(bundle);
			Window.SetFormat(Format.Rgba8888);
			Window.AddFlags(WindowManagerFlags.Dither);
			this.SetupMenu(Resource.Layout.Favorites, SlidingMenu);
			BindSharedUI();

			using (var title = FindViewById<TextView>(Resource.Id.titleBar))
			{
				title.Text = Resources.GetString(Resource.String.favoritesHeader);
			}

			// Must be set before OnResume runs, because OnResume and EmptyFavorites read
			// App.Favorites.
			App = (WelveVia)Application;
			ListAdapter = new StoryDeleteListItemAdapter(this, App.Favorites.Stories);
		}

		protected override void OnResume()
		{
			base.OnResume();

			// refresh list
			((StoryDeleteListItemAdapter) ListAdapter).Refresh(App.Favorites.Stories);

			EmptyFavorites();
		}

		protected override void OnListItemClick(ListView l, View v, int position, long id)
		{
			Story story = ((StoryItemAdapter)l.Adapter).GetStory(position);
			this.Playstory(story.Id, story.Episode); 
		}

		protected override Dialog OnCreateDialog(int id, Bundle args)
		{
			switch (id)
			{
				// Wires the layout's Cancel and Delete texts to CancelDialog and DeleteDialog
				// before setting it as the dialog's view.
				case WelveVia.DeleteBookmarkFavoritesDialog:
					using (var deleteDialog = new AlertDialog.Builder(this))
					{
						using (var layout = LayoutInflater.Inflate(Resource.Layout.DeleteStory, null))
						{
							using (var cancel = layout.FindViewById<TextView>(Resource.Id.CancelDeleteTextView))
							{
								cancel.Click += CancelDialog;
							}
							using (var deleteStory = layout.FindViewById<TextView>(Resource.Id.DeleteStoryButton))
							{
								deleteStory.Click += DeleteDialog;
							}

							deleteDialog.SetInverseBackgroundForced(true);
							deleteDialog.SetView(layout);

							_deleteDialog = deleteDialog.Create();
						}
					}
					return _deleteDialog;
			}

			return base.OnCreateDialog(id, args);
		}

		private void CancelDialog(object sender, EventArgs eventArgs)
		{
			_deleteDialog.Dismiss();
			EmptyFavorites();
		}

		private async void DeleteDialog(object sender, EventArgs eventArgs)
		{
			var adapter = (StoryDeleteListItemAdapter) ListAdapter;
			// DeletePosition is read before any await, so the story is picked from the adapter as
			// it stood when Delete was tapped.
			Story story = adapter.GetStory(DeletePosition);

			// check network
			await App.CheckOnlineStatus(this);

			// remove from db
			await App.Services.RemoveFavorite(App.User.Id, story.Id);
			// These local removals run only after the awaited server call completes, and they must
			// touch both the shared collection and the adapter to keep them in step.
			App.Favorites.Stories.Remove(story);	// remove from collection
			adapter.Remove(story);					// remove from adapter
			adapter.NotifyDataSetChanged();
			_deleteDialog.Dismiss();
			EmptyFavorites();	// set empty favorites if needed
		}

		private void EmptyFavorites()
		{
			using (var noFavorites = FindViewById<TextView>(Resource.Id.noFavorites))
			{
				// Tests the shared collection rather than the adapter, so a removal from only one
				// of them would leave this out of step with the list shown.
				if (App.Favorites.Stories.Count == 0)
				{
					ListView.Visibility = ViewStates.Invisible;
					noFavorites.Visibility = ViewStates.Visible;
					noFavorites.Text = Resources.GetString(Resource.String.NoFavorites);
				}
				else
				{
					ListView.Visibility = ViewStates.Visible;
					if (noFavorites != null) noFavorites.Visibility = ViewStates.Gone;
				}
			}
		}
	}
}
