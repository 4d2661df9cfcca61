/*
 * Shows the registration intro screen and sends its buttons to individual login, school login, a
 * guest path, or an in-app web dialog for registration. The register label calls ShowDialog(3),
 * which Android hands to OnCreateDialog. That method builds a WebView dialog and stores it in
 * _webviewDialog, and the dialog's close label dismisses that same stored dialog. The activity is
 * portrait-only, single-top and kept out of history, and it ignores the back key.
 */
using System;

using Android.App;
using Android.Content;
using Android.Widget;
using Android.OS;
using Android.Views;
using Android.Webkit;
using SELRITRO.Droid.Services;

namespace SELRITRO.Droid
{
    [Activity(
          Theme = "@style/Theme.SELRITRO",
          LaunchMode = Android.Content.PM.LaunchMode.SingleTop,
          ScreenOrientation = Android.Content.PM.ScreenOrientation.Portrait,
          NoHistory = true
          )]
    public class RegistrtaionLogin : AppReceiverActivity
    {

        #region Private fields

        /// <summary>
        /// Set when dialog id 3 is built. OnCloseWebView needs it non-null, and that holds because
        /// the close handler is only attached inside this dialog.
        /// </summary>
        Android.App.AlertDialog _webviewDialog;
        TextView _btnClose;
        WebView _webView;

        #endregion

        #region Life cycle methods

        protected override void OnCreate(Bundle bundle)
        {
            base.OnCreate(bundle);

            // Asks for a 32-bit window format with dithering, so the window draws at full colour
            // depth.
            Window.SetFormat(Android.Graphics.Format.Rgba8888);
            Window.AddFlags(WindowManagerFlags.Dither);

            SetContentView(Resource.Layout.RegistrationIntro);

            TextView txtRegBtn = FindViewById<TextView>(Resource.Id.btnRegister);
            Button  signInBtn = FindViewById<Button>(Resource.Id.btnSignIn);
            Button signInSchoolBtn = FindViewById<Button>(Resource.Id.btnSignInSchool);
            Button guestBtn = this.FindViewById<Button>(Resource.Id.btnGuest);
            ImageView imgLogo = this.FindViewById<ImageView>(Resource.Id.imgLogo);

            // The null check lets the layout leave the logo out. When the logo is present, it
            // keeps its space in the layout but is hidden.
            if (imgLogo != null)
            {
                imgLogo.Visibility = ViewStates.Invisible;
            }

            txtRegBtn.Click += delegate
            {
                // The id 3 must match the case in OnCreateDialog, or the request falls through to
                // the base implementation.
                ShowDialog(3);
            };
            signInBtn.Click += delegate
            {
                StartActivity(typeof(LoginIndividual));
            };

            signInSchoolBtn.Click += delegate
            {
                StartActivity(typeof(LoginSchool));
            };

            // Clears notifications, then tells the playback service to clear the player, then
            // starts QuitWelveVia with ClearTop so that activities above it are removed from the
            // stack.
            guestBtn.Click += delegate
            {
                // Cancel all notifications
                NotificationManager notificationManager = (NotificationManager) GetSystemService(Context.NotificationService);
                notificationManager.CancelAll();

                var playbackService = new Intent(this, typeof(PlaybackService));
                playbackService.SetAction(PlaybackService.ServiceClearPlayer);
                StartService(playbackService);
                var intent = new Intent(this, typeof (QuitWelveVia));
                intent.SetFlags(ActivityFlags.ClearTop);
                StartActivity(intent);
            };

        }

        /// <summary>
        /// Because base is not called, the back key does nothing, and the user leaves this screen
        /// only through one of its buttons.
        /// </summary>
        public override void OnBackPressed()
        {
        }
        
        #endregion

        #region Private methods

        protected override Dialog OnCreateDialog(int id, Bundle args)
        {
            switch (id)
            {
                // Managed dialogs are created once per id and reused by later ShowDialog calls, so
                // the page loads only when the dialog is first built.
                case 3:
                    using (AlertDialog.Builder builder = new AlertDialog.Builder(this))
                    {
                        using (View view = LayoutInflater.Inflate(Resource.Layout.webview_dialog, null))
                        {
                            using (TextView btnClose = view.FindViewById<TextView>(Resource.Id.webTxtClose))
                            {
                                btnClose.Click += OnCloseWebView;
                            }

                            using (WebView webView = view.FindViewById<WebView>(Resource.Id.webViewBrowser))
                            {
                                webView.Settings.JavaScriptEnabled = true;
                                webView.Settings.LoadWithOverviewMode = true;
                                // JavaScript is enabled and the page is zoomed out to its full
                                // width before the register_url resource is loaded.
                                webView.LoadUrl(Resources.GetString(Resource.String.register_url));
                            }

                            builder.SetInverseBackgroundForced(true);

                            builder.SetView(view);

                            _webviewDialog = builder.Create();
                        }
                    }

                    return _webviewDialog;
            }

            // Any id other than 3 goes to the Activity default.
            return base.OnCreateDialog(id, args);
        }

        void OnCloseWebView(object sender, EventArgs eventArgs)
        {
            // Dismiss hides the dialog without discarding it, so a later tap on the register label
            // shows the same dialog again.
            _webviewDialog.Dismiss();
        }

        #endregion
    }
}
