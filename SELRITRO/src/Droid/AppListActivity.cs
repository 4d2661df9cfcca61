/*
 * List-based counterpart of the sliding-menu base activity, built on SlidingListActivity. On
 * creation it stores itself on the WelveVia application object and registers a local receiver for
 * application messages and a system receiver for connectivity changes. It removes both again when
 * destroyed. Three dialog ids map to offline-quit, offline-retry and error dialogs, and their
 * handlers share state through the application object. On resume it shows or hides the now-playing
 * icon from the application's IsPlaying flag.
 */
namespace SELRITRO.Droid
{
    using Android.App;
    using Android.Content;
    using Android.OS;
    using Android.Support.V4.Content;
    using Android.Views;
    using Android.Widget;

    using SlidingMenuSharp.App;

    using SELRITRO.Droid.BroadcastReceivers;
    using SELRITRO.Droid.Services;

    using ProgressDialog = Android.App.ProgressDialog;

    public class AppListActivity : SlidingListActivity
    {
        #region Fields
        private LoginQuitReceiver _applicationReceiver;

        private NetworkStateReceiver _receiver;

        /// <summary>
        /// Cast from Application in OnCreate and used afterwards for the shared flags, the retry
        /// dialog and the error text.
        /// </summary>
        private WelveVia _app;

        private AlertDialog _offlineQuit;

        /// <summary>
        /// Built in the ERROR dialog case and dismissed by OnSubscribeErrorOk.
        /// </summary>
        private AlertDialog _subscribeError;
        #endregion
        #region Methods

        protected override void OnCreate(Bundle bundle)
        {
            base.OnCreate(bundle);

            _app = (WelveVia)Application;
            // The application object keeps a reference to this activity. Any activity created
            // later replaces it.
            _app.CurrentActivity = this;

            _applicationReceiver = new LoginQuitReceiver(this);
            // Messages on this action travel over the in-process local broadcast channel and never
            // reach other apps.
            LocalBroadcastManager.GetInstance(this).RegisterReceiver(_applicationReceiver, new IntentFilter("com.welvevia.application-message"));

            IntentFilter filter = new IntentFilter("android.net.conn.CONNECTIVITY_CHANGE");
            _receiver = new NetworkStateReceiver(this);
            // Registered through the activity itself, so the registration is tied to this
            // activity's lifetime and has to be undone in OnDestroy.
            RegisterReceiver(_receiver, filter);
        }

        protected override void OnResume()
        {
            base.OnResume();
            this.AppStudentCheck();

            // The icon is absent from layouts without a storyPlaying view, so the null check skips
            // the update there.
            using (var ivPlaying = FindViewById<ImageView>(Resource.Id.storyPlaying))
            {
                if (ivPlaying != null)
                {
                    ivPlaying.Visibility = _app.IsPlaying ? ViewStates.Visible : ViewStates.Gone;
                }
            }
        }

        protected override void OnDestroy()
        {
            // Each receiver is removed through the same API that registered it: the local manager
            // for one, the activity for the other.
            LocalBroadcastManager.GetInstance(this).UnregisterReceiver(_applicationReceiver);
            UnregisterReceiver(_receiver);

            base.OnDestroy();
        }
        /// <summary>
        /// Creates a dialog the first time an id is requested. All three are non-cancelable, so the
        /// back key cannot close them and the user must press one of their buttons.
        /// </summary>
        protected override Dialog OnCreateDialog(int id, Bundle args)
        {
            switch (id)
            {
                case AppDialogIDs.QUIT_OFFLINE:
                    View layout = LayoutInflater.Inflate(Resource.Layout.offline_quit, null);
                    var tvQuitOffline = layout.FindViewById<TextView>(Resource.Id.tvContinueOffline);
                    tvQuitOffline.Click += OnOfflineQuit;
                    AlertDialog.Builder builderQuit = new AlertDialog.Builder(this);
                    builderQuit.SetInverseBackgroundForced(true);
                    builderQuit.SetCancelable(false);
                    builderQuit.SetView(layout);
                    _offlineQuit = builderQuit.Create();
                    return _offlineQuit;

                case AppDialogIDs.RETRY_OFFLINE:
                    View retryLayout = LayoutInflater.Inflate(Resource.Layout.offline, null);
                    var tvRetryOffline = retryLayout.FindViewById<TextView>(Resource.Id.tvRetryOffline);
                    var tvRetryQuitOffline = retryLayout.FindViewById<TextView>(Resource.Id.tvContinueOffline);
                    // Retry and quit share one layout. The quit button uses the same id and
                    // handler as the standalone quit dialog.
                    tvRetryOffline.Click += OnOfflineRetry;
                    tvRetryQuitOffline.Click += OnOfflineQuit;
                    AlertDialog.Builder builder = new AlertDialog.Builder(this);
                    builder.SetInverseBackgroundForced(true);
                    builder.SetCancelable(false);
                    builder.SetView(retryLayout);
                    // Kept on the application object, which is where OnOfflineRetry looks for it
                    // when dismissing it.
                    _app.OfflineRetryDialog = builder.Create();
                    return _app.OfflineRetryDialog;

                case AppDialogIDs.ERROR:
                    View errorLayout = LayoutInflater.Inflate(Resource.Layout.subscribe_error, null);
                    var tvSubscribeErrorOk = errorLayout.FindViewById<TextView>(Resource.Id.tvSubscribeErrorOk);
                    var tvMessage = errorLayout.FindViewById<TextView>(Resource.Id.tvSubscribeErrorMessage);
                    // The message shown is whatever the application object holds at the moment the
                    // dialog is built.
                    tvMessage.Text = _app.txtSubscribeErrorMessage;
                    tvSubscribeErrorOk.Click += OnSubscribeErrorOk;
                    AlertDialog.Builder errorBuilder = new AlertDialog.Builder(this);
                    errorBuilder.SetInverseBackgroundForced(true);
                    errorBuilder.SetCancelable(false);
                    errorBuilder.SetView(errorLayout);
                    // Kept apart from the retry dialog, so each Dismiss acts on its own dialog.
                    _subscribeError = errorBuilder.Create();
                    return _subscribeError;
                default:
                    return base.OnCreateDialog(id, args);
            }
        }

        private void OnSubscribeErrorOk(object sender, System.EventArgs eventArgs)
        {
            _subscribeError.Dismiss();
        }

        private async void OnOfflineRetry(object sender, System.EventArgs eventArgs)
        {
            var dlg = ProgressDialog.Show(this, "Processing", "Please Wait...", false);
            // A single pass: one 5000 ms wait, then a check of IsConnected. The break only ends
            // that one iteration early.
            for (int i = 0; i < 1; i++)
            {
                await System.Threading.Tasks.Task.Delay(5000);
                if (_app.IsConnected)
                {
                    break;
                }
            }

            dlg.Dismiss();

            // A failed retry leaves the offline dialog showing and sets Retry on the application
            // object. A successful one clears Retry and closes the dialog.
            if (!_app.IsConnected)
            {
                _app.Retry = true;
            }
            else
            {
                _app.Retry = false;
                _app.OfflineRetryDialog.Dismiss();
            }
        }

        private void OnOfflineQuit(object sender, System.EventArgs eventArgs)
        {
            // Cancel all notifications
            var notifier = (NotificationManager)GetSystemService(NotificationService);
            // Cancels every notification this app has posted, not just those from this screen.
            notifier.CancelAll();

            // Stop the player service
            var intent = new Intent(this, typeof(PlaybackService));
            intent.SetAction(PlaybackService.ServiceClearPlayer);
            StartService(intent);

            // Send the app to the background
            var home = new Intent(Intent.ActionMain);
            home.AddCategory(Intent.CategoryHome);
            home.SetFlags(ActivityFlags.NewTask);
            // The home intent moves the launcher to the front before this activity finishes.
            StartActivity(home);

            Finish();
        }

        #endregion

        #region  ui
        public void BindSharedUI()
        {
            this.AppStudentCheck();

            using (var ivPlaying = FindViewById<ImageView>(Resource.Id.storyPlaying))
            {
                if (ivPlaying != null)
                {
                    // The handler checks IsPlaying when tapped rather than when bound, so it
                    // follows later playback changes.
                    ivPlaying.Click += delegate
                                           {
                                               var app = (WelveVia)Application;
                                               if (app.IsPlaying)
                                               {
                                                   StartActivity(typeof(StoryMainScreen));
                                               }
                                           };
                }
            }
        }

        public override bool OnKeyUp(Keycode keyCode, KeyEvent e)
        {
            if (keyCode == Keycode.Menu)
            {
                // A Menu key release opens or closes the sliding menu instead of the options menu.
                SlidingMenu.Toggle();
                return true;
            }

            return base.OnKeyUp(keyCode, e);
        }

        /// <summary>
        /// Recursive cleanup: it detaches background drawable callbacks from every view in the tree
        /// and then clears each ViewGroup's children. AdapterView groups are left intact because
        /// they reject RemoveAllViews.
        /// </summary>
        private void UnbindDrawables(View view)
        {
            if (view.Background != null)
            {
                view.Background.SetCallback(null);
            }

            if (view is ViewGroup)
            {
                var viewGroup = (ViewGroup)view;
                for (int i = 0; i < viewGroup.ChildCount; i++)
                {
                    UnbindDrawables(viewGroup.GetChildAt(i));
                }

                if (!(view is AdapterView))
                {
                    viewGroup.RemoveAllViews();
                }
            }
        }
        #endregion
    }
}
