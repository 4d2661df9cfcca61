/*
 * Shows the signed-in user's bookmarked stories in a list where items can be deleted. When the
 * user has StudentBookmarks on and no StudentId is stored yet, a student login panel replaces the
 * list. A successful login stores the student's id, reloads bookmarks and swaps the panels.
 * Deletion goes through a confirmation dialog built in OnCreateDialog, which removes the bookmark
 * on the server and then from both the cached list and the adapter. EmptyBookmarks runs after each
 * change to show an empty or offline message in place of the list.
 */
using System;
using System.Text;
using Android.App;
using Android.Content.PM;
using Android.OS;
using Android.Widget;
using Android.Views;
using SELRITRO.Droid.Adapters;
using SELRITRO.Core.Models;
using System.Net.Mail;
using SlidingMenuSharp.App;
using Android.Views.InputMethods;

namespace SELRITRO.Droid
{
    [Activity(Theme="@style/Theme.SELRITRO", ScreenOrientation=ScreenOrientation.Portrait)]
    public class Bookmarks : DeleteList
    {
        AlertDialog _deleteDialog;
        Button _btnViewBookmarks;
        LinearLayout _layStudentLogin;
        EditText _txtId;
        EditText _txtPassword;
        ProgressDialog _progress;

        /// <summary>
        /// OnCreate is async void, so the lines up to the first await run synchronously; App is
        /// therefore assigned before OnResume can read it.
        /// </summary>
        protected override async void OnCreate(Bundle bundle)
        {
            base.OnCreate(bundle);

            Window.SetFormat(Android.Graphics.Format.Rgba8888);

            Window.AddFlags(WindowManagerFlags.Dither);

            this.SetupMenu(Resource.Layout.Bookmarks, SlidingMenu);

            using (var titleBar = FindViewById<TextView>(Resource.Id.titlebar))
            {
                titleBar.Text = Resources.GetString(Resource.String.menu_bookmarks);
            }

            BindSharedUI();

            // The progress dialog is created and hidden at once so the click handler can reuse it
            // with Show and Hide.
            _progress = ProgressDialog.Show(this, "Processing", "Please Wait...", false);

            _progress.Hide();

            _layStudentLogin = FindViewById<LinearLayout>(Resource.Id.layStudentLogin);
            _txtId = FindViewById<EditText>(Resource.Id.txtId);
            _txtPassword = FindViewById<EditText>(Resource.Id.txtPassword);

            _txtId.Text = "";
            _txtPassword.Text = "";

            _btnViewBookmarks = FindViewById<Button>(Resource.Id.btnViewBookmarks);

            _btnViewBookmarks.Click += async(sender,args) =>
            {
                _progress.Show();
                var id = _txtId.Text;
                if (!isValidEmailFormat(id)) {
                    id = id + App.User.Email.Substring (App.User.Email.IndexOf ("@"));
                }
                var status = await App.Services.StudentBookmarkLogin(App.User.Id, id, _txtPassword.Text);
                _progress.Hide();

                if (status.Allow)
                {
                    //Hide Soft Keyboard
                    var imm = (InputMethodManager) GetSystemService(Activity.InputMethodService);
                    imm.HideSoftInputFromWindow(CurrentFocus.WindowToken, HideSoftInputFlags.NotAlways);

                    App.StudentId = status.StudentId;
                    // This stores the text as typed, not the id completed with the domain that was
                    // sent to the service.
                    App.StudentLogin = _txtId.Text;
                    //Download Bookmarks
                    if (App.IsConnected)
                        await App.ReloadBookmarks(this);

                    _layStudentLogin.Visibility = ViewStates.Gone;
                    ListView.Visibility = ViewStates.Visible;
                    // A new adapter is bound to the freshly reloaded stories, and EmptyBookmarks
                    // then decides whether the list or the message is visible.
                    ListAdapter = new StoryDeleteListItemAdapter(this, App.Bookmarks.Stories);
                    EmptyBookmarks();
                }
                else
                {
                    this.Alert(status.Message);
                }

            };

            // App is only read by the click handler at click time, so assigning it after the
            // handler is wired still works.
            App = (WelveVia)Application;
            await App.CheckOnlineStatus(this);

            Android.Util.Log.Debug("Bookmarks", "Got Here");

            // Same gate as in OnResume: student bookmarks need a student login first.
            if (App.User.StudentBookmarks && App.StudentId == 0)
            {
                ListView.Visibility = ViewStates.Invisible;
                _layStudentLogin.Visibility = ViewStates.Visible;
            }
        }

        protected override async void OnResume()
        {
            base.OnResume();
            Android.Util.Log.Debug("Bookmarks", "Resume");
            await App.CheckOnlineStatus(this);
            Android.Util.Log.Debug("Bookmarks", "Resume2");

            try
            {
                // While no student is logged in, the fields are cleared on every resume so earlier
                // credentials don't linger.
                if (App.User.StudentBookmarks && App.StudentId == 0)
                {
                    ListView.Visibility = ViewStates.Invisible;
                    _txtId.Text = "";
                    _txtPassword.Text = "";
                    _layStudentLogin.Visibility = ViewStates.Visible;
                }
                else
                {
                    // The status is checked again right before reloading, because the earlier
                    // check ran before this branch was chosen.
                    await App.CheckOnlineStatus(this);
                    if (App.IsConnected)
                    {
                        await App.ReloadBookmarks(this);
                        ListAdapter = new StoryDeleteListItemAdapter(this, App.Bookmarks.Stories);
                    }
                    EmptyBookmarks();
                }
            }
            catch (Exception ex)
            {
                // Failures while reloading are only logged, so the screen keeps whatever it showed
                // before.
                Android.Util.Log.Debug("Bookmarks", ex.Message);
            }
        }

        protected override void OnListItemClick(ListView l, View v, int position, long id)
        {
            // The position is read back through the bound adapter, so it matches what the user
            // tapped.
            var story = ((StoryItemAdapter)l.Adapter).GetStory(position);
            int segment = 0;
            // The loop looks for the index of the story's current episode. With episode ids [10,
            // 20, 30] and Episode 20, segment becomes 1. If there is no match, segment stays 0.
            if (story.Episodes.Count > 0)
            {
                for (int i = 0; i < story.Episodes.Count; i++)
                {
                    if (story.Episodes[i].Id == story.Episode)
                    {
                        segment = i;
                        break;
                    }
                }
            }
            this.Playstory(story.Id, story.Episode, segment, true, story.Offset);
        }

        protected override Dialog OnCreateDialog(int id, Bundle args)
        {

            switch (id)
            {
                // DeleteBookmarkFavoritesDialog is the delete confirmation; the view is built once
                // here and its buttons are wired to CancelDialog and DeleteDialog.
                case WelveVia.DeleteBookmarkFavoritesDialog:
                    using(var builder = new AlertDialog.Builder(this)) {
                        using(var view = LayoutInflater.Inflate(Resource.Layout.BookmarkDelete, null)) {

                             var cancelDelete = view.FindViewById<Android.Widget.TextView>(Resource.Id.cancelDelete);
                             var doDelete = view.FindViewById<Android.Widget.TextView>(Resource.Id.doDelete);
                             cancelDelete.Click += CancelDialog;
                             doDelete.Click += DeleteDialog;

                            builder.SetInverseBackgroundForced(true);
                            builder.SetView(view);

                        }

                        // The created dialog is kept in a field so CancelDialog and DeleteDialog
                        // can dismiss it.
                        _deleteDialog = builder.Create ();

                    }
                    return _deleteDialog;
            }

            return base.OnCreateDialog(id, args);
        }

        void CancelDialog(object sender, EventArgs eventArgs)
        {
            _deleteDialog.Dismiss();

            //Just To Make Sure
            this.EmptyBookmarks();
        }

        /// <summary>
        /// DeletePosition, from the base list, identifies the item the user chose to delete.
        /// </summary>
        async void DeleteDialog(object sender, EventArgs eventArgs)
        {
            var adapter = (StoryDeleteListItemAdapter)ListAdapter;
            var story = adapter.GetStory(this.DeletePosition);

            // The bookmark owner is the student when student bookmarks are on, otherwise the user.
            // The episode id, not the story id, identifies the bookmark.
            await App.Services.DeleteBookmark(App.User.StudentBookmarks ? App.StudentId : App.User.Id, story.Episode, null);

            // The story is removed from the app-wide cache and from the adapter, so later reloads
            // and the visible list agree.
            App.Bookmarks.Stories.Remove(story);
            adapter.Remove(story);
            adapter.NotifyDataSetChanged();
            _deleteDialog.Dismiss();
            this.EmptyBookmarks();
        }

        /// <summary>
        /// With no connection, or a null or empty bookmark list, the list is hidden and a message
        /// is shown. The message reads bookmarksEmpty when online and notOnline when offline.
        /// </summary>
        async void EmptyBookmarks()
        {
            using (var emptyMessage = FindViewById<TextView>(Resource.Id.emptyBookmarksMessage))
            {
                if (!App.IsConnected || App.Bookmarks == null || App.Bookmarks.Stories == null || App.Bookmarks.Stories.Count == 0)
                {
                    ListView.Visibility = ViewStates.Invisible;
                    emptyMessage.Visibility = ViewStates.Visible;
                    emptyMessage.Text = App.IsConnected
                        ? Resources.GetString(Resource.String.bookmarksEmpty)
                        : Resources.GetString(Resource.String.notOnline);
                }
                else
                {
                    emptyMessage.Visibility = ViewStates.Gone;
                }
            }

            // When offline, it checks the connection again, reloads, sets the visibility of the
            // list and message from the new status, rebinds if data exists, and then calls itself.
            // Each pass that still finds no connection repeats this retry.
            if (!App.IsConnected)
            {
                await App.CheckOnlineStatus(this);
                await App.ReloadBookmarks(this);
                using (var emptyMessage = FindViewById<TextView>(Resource.Id.emptyBookmarksMessage))
                {
                    emptyMessage.Visibility = !App.IsConnected ? ViewStates.Visible : ViewStates.Invisible;
                }
                ListView.Visibility = App.IsConnected ? ViewStates.Visible : ViewStates.Invisible;

                if (App.Bookmarks != null && App.Bookmarks.Stories != null)
                {
                    ListAdapter = new StoryDeleteListItemAdapter(this, App.Bookmarks.Stories);
                }
                EmptyBookmarks();
            }
        }

        /// <summary>
        /// This relies on the MailAddress constructor throwing on input it can't parse. Null, empty
        /// or malformed text returns false, and anything it accepts returns true.
        /// </summary>
        bool isValidEmailFormat(string address)
        {
            try
            {
                MailAddress mailAddress = new MailAddress(address);
            }
            catch (Exception ex)
            {
                return false;
            }
            return true;
        }
    }
}
