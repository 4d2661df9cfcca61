/*
 * Home menu that routes to browsing, search, favorites, bookmarks and the playing story. OnCreate
 * registers a LoginQuitReceiver on the local application-message channel and a
 * NetworkStateReceiver for connectivity changes. OnDestroy unregisters both, so registration and
 * unregistration must stay paired. When the application reports Expired, the free-trial layout is
 * used and only Browse gets a handler. OnResume sends a logged-out user to the login screen,
 * closes an open sliding menu and refreshes the return-to-listen button.
 */
using Android.App;
using Android.Content;
using Android.Content.PM;
using Android.Graphics;
using Android.OS;
using Android.Support.V4.Content;
using Android.Views;
using Android.Widget;
using SlidingMenuSharp.App;
using SELRITRO.Droid.BroadcastReceivers;

namespace SELRITRO.Droid
{
    [Activity (Theme = "@style/Theme.SELRITRO", Icon = "@drawable/MainMenu_Icon", ScreenOrientation = ScreenOrientation.Portrait)]
    public class Main : SlidingActivity
    {
        /// <summary>
        /// Registered through LocalBroadcastManager, so it must be unregistered through the same
        /// manager.
        /// </summary>
        private LoginQuitReceiver _applicationReceiver;
        private NetworkStateReceiver _receiver;

        protected override void OnCreate (Bundle bundle)
        {
            base.OnCreate (bundle);
            
            _applicationReceiver = new LoginQuitReceiver (this);	
            // This action string must match the one QuitWelveVia broadcasts on, or "quit" will not
            // close this screen.
            LocalBroadcastManager.GetInstance(this).RegisterReceiver (_applicationReceiver, new IntentFilter("com.welvevia.application-message"));

            var app = (WelveVia)Application;
            var isTrial = app.Expired;           
            // NetworkStateReceiver starts PlaybackService through the application's current
            // activity.
            app.CurrentActivity = this;

            Window.SetFormat (Format.Rgba8888);
            Window.AddFlags (WindowManagerFlags.Dither);

            // The system connectivity broadcast is registered on the activity itself, so it is
            // removed with the activity's own UnregisterReceiver.
            var intentFilter = new IntentFilter ("android.net.conn.CONNECTIVITY_CHANGE");
            _receiver = new NetworkStateReceiver (this);
            RegisterReceiver (_receiver, intentFilter);

            // Expired picks the free-trial layout, and the same flag gates the handlers below.
            this.SetupMenu (isTrial ? Resource.Layout.MainControls_FreeTrial : Resource.Layout.MainControls, SlidingMenu);
            
            var browseLayout = FindViewById<LinearLayout> (Resource.Id.layMain_Menu_Browse);
            var searchLayout = FindViewById<LinearLayout> (Resource.Id.layMain_Menu_Search);
            var favoritesLayout = FindViewById<LinearLayout> (Resource.Id.layMain_Menu_Favorites);
            var bookmarksLayout = FindViewById<LinearLayout> (Resource.Id.layMain_Menu_Bookmarks);      
            var imgReturnToListen = FindViewById<ImageView> (Resource.Id.img_btnReturnToListen);  

            var buttonFont = Android.Graphics.Typeface.CreateFromAsset(Assets, "OpenSans-Bold.ttf");
            var itemFont = Android.Graphics.Typeface.CreateFromAsset(Assets, "OpenSans-Semibold.ttf");
            var tvLabel1 = FindViewById<TextView>(Resource.Id.textViewLabel1);
            var tvLabel2 = FindViewById<TextView>(Resource.Id.textViewLabel2);
            var tvLabel3 = FindViewById<TextView>(Resource.Id.textViewLabel3);
            var tvLabel4 = FindViewById<TextView>(Resource.Id.textViewLabel4);
            tvLabel1.SetTypeface(itemFont, TypefaceStyle.Bold);
            tvLabel2.SetTypeface(itemFont, TypefaceStyle.Bold);
            tvLabel3.SetTypeface(itemFont, TypefaceStyle.Bold);
            tvLabel4.SetTypeface(itemFont, TypefaceStyle.Bold);

            var btnLabel1 = FindViewById<TextView>(Resource.Id.textViewBtnl1);
            var btnLabel2 = FindViewById<TextView>(Resource.Id.textViewBtnl2);
            var btnLabel3 = FindViewById<TextView>(Resource.Id.textViewBtnl3);
            var btnLabel4 = FindViewById<TextView>(Resource.Id.textViewBtnl4);
            btnLabel1.SetTypeface(buttonFont, TypefaceStyle.Bold);
            btnLabel2.SetTypeface(buttonFont, TypefaceStyle.Bold);
            btnLabel3.SetTypeface(buttonFont, TypefaceStyle.Bold);
            btnLabel4.SetTypeface(buttonFont, TypefaceStyle.Bold);

            browseLayout.Click += (sender, e) =>
            {
                StartActivity (typeof (BrowseCategories));
            };

            // In trial mode Search, Favorites and Bookmarks get no handlers, so tapping them does
            // nothing.
            if (!isTrial)
            {
                searchLayout.Click += (sender, e) =>
                {
                    StartActivity(typeof(Search));
                };

                favoritesLayout.Click += (sender, e) =>
                {
                    StartActivity (typeof (Favorites));
                };

                bookmarksLayout.Click += (sender, e) =>
                {
                    StartActivity (typeof (Bookmarks));
                };
            }

            // Not every layout has this image. A tap opens the story screen only while something
            // is playing.
            if (imgReturnToListen != null)
            imgReturnToListen.Click += (sender, e) =>
            {
                if (app.IsPlaying)
                {
                    StartActivity (typeof (StoryMainScreen));
                }
            };

            // Visibility is set here and again in OnResume, because IsPlaying can change while
            // this screen is in the background.
            if (imgReturnToListen != null)
                    imgReturnToListen.Visibility = app.IsPlaying ? ViewStates.Visible : ViewStates.Gone;
		}

        protected override void OnResume()
        {
            base.OnResume ();

            var app = (WelveVia)this.Application;
            if (!app.IsLoggedIn)
            {
                var intent = new Intent(this, typeof(RegistrtaionLogin));
                // ReorderToFront brings an existing login activity in the task to the front
                // instead of stacking a new one.
                intent.SetFlags(ActivityFlags.ReorderToFront);
                StartActivity (intent);
            }

            // Closes a menu left open from before the activity went to the background.
            if (SlidingMenu.IsMenuShowing)
            {
                SlidingMenu.Toggle ();
            }

            using (var imgReturnToListen = FindViewById<ImageView> (Resource.Id.img_btnReturnToListen))
            {
                if(imgReturnToListen != null)
                    imgReturnToListen.Visibility = app.IsPlaying ? ViewStates.Visible : ViewStates.Gone;
            }
        }

        protected override void OnDestroy ()
        {
            // The local receiver goes to LocalBroadcastManager and the connectivity receiver to
            // the activity, each matching how it was registered.
            LocalBroadcastManager.GetInstance(this).UnregisterReceiver (_applicationReceiver);
            UnregisterReceiver (_receiver);
            base.OnDestroy ();
        }

        public override bool OnKeyUp (Keycode keyCode, KeyEvent e)
        {
            // The hardware Menu key toggles the sliding menu, and returning true consumes the key
            // event.
            if (keyCode == Keycode.Menu)
            {
                SlidingMenu.Toggle ();
                return true;
            }

            return base.OnKeyUp (keyCode, e);
        }
    }
}
