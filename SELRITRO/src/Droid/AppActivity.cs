/*
 * Base activity for the sliding-menu screens, providing the behaviour they share. OnCreate records
 * this activity on the shared WelveVia application object and registers two receivers: a local one
 * for application messages and a system one for connectivity changes. OnDestroy unregisters both,
 * and OnRestoreInstanceState swaps in a new connectivity receiver. OnCreateDialog builds three
 * dialogs that the user cannot cancel, and their buttons lead to the retry, quit and error
 * handlers. The retry dialog is kept on the application object, which is where OnOfflineRetry
 * finds it. OnResume and BindSharedUI handle the now-playing icon.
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

    public class AppActivity : SlidingActivity
    {
        #region Fields

        private LoginQuitReceiver _applicationReceiver;

        private NetworkStateReceiver _receiver;
        /// <summary>
        /// The Application object, cast once in OnCreate. Every later method reads shared state
        /// such as IsPlaying and IsConnected from it.
        /// </summary>
        private WelveVia _app;

        private AlertDialog _offlineQuit;

        /// <summary>
        /// OnSubscribeErrorOk reads this field, so that button works only after OnCreateDialog has
        /// built the ERROR dialog.
        /// </summary>
        private AlertDialog _subscribeError;

        #endregion
        #region Methods

        protected override void OnCreate(Bundle bundle)
        {
            base.OnCreate(bundle);

            // Each created activity overwrites CurrentActivity, so the application object points
            // at the most recently created activity, not necessarily the one in front.
            _app = (WelveVia)Application;
            _app.CurrentActivity = this;

            // Listens on the local, in-process broadcast channel for
            // "com.welvevia.application-message". It is unregistered from the same
            // LocalBroadcastManager in OnDestroy.
            _applicationReceiver = new LoginQuitReceiver(this);
            LocalBroadcastManager.GetInstance(this).RegisterReceiver(_applicationReceiver, new IntentFilter("com.welvevia.application-message"));

            // Connectivity broadcasts come from the system, so this receiver goes through the
            // activity's own RegisterReceiver rather than the local manager. Each receiver has to
            // be unregistered through the API that registered it.
            IntentFilter filter = new IntentFilter("android.net.conn.CONNECTIVITY_CHANGE");
            _receiver = new NetworkStateReceiver(this);
            RegisterReceiver(_receiver, filter);
       }

        protected override void OnResume()
        {
            base.OnResume();
            this.AppStudentCheck();

            // The icon is refreshed on every resume, because playback may have started or stopped
            // while another screen was in front. FindViewById yields null when the current layout
            // has no storyPlaying view.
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
            // Both receivers are unregistered before base.OnDestroy. Unregistering a receiver that
            // is not registered throws, so this relies on OnCreate having registered them.
            LocalBroadcastManager.GetInstance(this).UnregisterReceiver(_applicationReceiver);
            UnregisterReceiver(_receiver);

            base.OnDestroy();
        }

        protected override void OnRestoreInstanceState(Bundle savedInstanceState)
        {
            base.OnRestoreInstanceState(savedInstanceState);

            // Replaces _receiver with a fresh instance registered through the same path as
            // OnCreate, unregistering the one OnCreate registered so OnDestroy's unregister
            // covers the only one left.
            UnregisterReceiver(_receiver);
            IntentFilter filter = new IntentFilter("android.net.conn.CONNECTIVITY_CHANGE");
            _receiver = new NetworkStateReceiver(this);
            RegisterReceiver(_receiver, filter);
        }

        /// <summary>
        /// The framework calls this the first time ShowDialog is used with an id and reuses the
        /// returned dialog for later calls with that id. Each case inflates a layout, hooks its
        /// buttons to the handlers below and disables cancel, so only those buttons close the
        /// dialog. Unknown ids go to the base class.
        /// </summary>
        protected override Dialog OnCreateDialog(int id, Bundle args)
        {
            switch (id)
            {
                case AppDialogIDs.QUIT_OFFLINE:
                    // The parent is null because the builder attaches the inflated view to the
                    // dialog.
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
                    // Both offline layouts use tvContinueOffline as their quit button, so quitting
                    // runs the same handler from either dialog.
                    var tvRetryQuitOffline = retryLayout.FindViewById<TextView>(Resource.Id.tvContinueOffline);
                    tvRetryOffline.Click += OnOfflineRetry;
                    tvRetryQuitOffline.Click += OnOfflineQuit;
                    AlertDialog.Builder builder = new AlertDialog.Builder(this);
                    builder.SetInverseBackgroundForced(true);
                    builder.SetCancelable(false);
                    builder.SetView(retryLayout);
                    // Stored on the app object rather than the activity, so OnOfflineRetry can
                    // dismiss it through _app.
                    _app.OfflineRetryDialog = builder.Create();
                    return _app.OfflineRetryDialog;
                
                case AppDialogIDs.ERROR:
                    View errorLayout = LayoutInflater.Inflate(Resource.Layout.subscribe_error, null);
                    var tvSubscribeErrorOk = errorLayout.FindViewById<TextView>(Resource.Id.tvSubscribeErrorOk);
                    var tvMessage = errorLayout.FindViewById<TextView>(Resource.Id.tvSubscribeErrorMessage);
                    // The message is copied from the application object when the dialog is built.
                    tvMessage.Text = _app.txtSubscribeErrorMessage;
                    tvSubscribeErrorOk.Click += OnSubscribeErrorOk;
                    AlertDialog.Builder errorBuilder = new AlertDialog.Builder(this);
                    errorBuilder.SetInverseBackgroundForced(true);
                    errorBuilder.SetCancelable(false);
                    errorBuilder.SetView(errorLayout);
                    // The error dialog has its own field, so the retry dialog's Dismiss calls
                    // through _app never act on it.
                    _subscribeError = errorBuilder.Create();
                    return _subscribeError;
                default:
                    return base.OnCreateDialog(id, args);
            }
        }

        private void OnSubscribeErrorOk(object sender, System.EventArgs eventArgs)
        {
            // This handler is attached only inside the ERROR case, so the dialog exists by the
            // time it runs.
            _subscribeError.Dismiss();
        }

        private async void OnOfflineRetry(object sender, System.EventArgs eventArgs)
        {
            var dlg = ProgressDialog.Show(this, "Processing", "Please Wait...", false);
            // The loop body runs once. The method therefore waits 5000 ms a single time and then
            // reads IsConnected, and the await keeps the UI thread free during the wait.
            for (int i = 0; i < 1; i++)
            {
                await System.Threading.Tasks.Task.Delay(5000);
                if (_app.IsConnected)
                {
                    break;
                }
            }

            dlg.Dismiss();

            // If the connection is still down, the retry dialog stays open and Retry is set on the
            // application object. If it is back, Retry is cleared and the shared retry dialog is
            // dismissed.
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
            notifier.CancelAll();

            // Stop the player service
            var intent = new Intent(this, typeof(PlaybackService));
            intent.SetAction(PlaybackService.ServiceClearPlayer);
            StartService(intent);

            // Send the app to the background
            var home = new Intent(Intent.ActionMain);
            home.AddCategory(Intent.CategoryHome);
            home.SetFlags(ActivityFlags.NewTask);
            StartActivity(home);

            // Finish closes only this activity. The home screen was already brought to the front
            // by the intent above.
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
                    // The handler casts Application again and reads IsPlaying at tap time, so a
                    // tap opens StoryMainScreen only while playback is active. Each call to
                    // BindSharedUI adds one more handler.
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
            // The Menu key toggles the sliding menu, and returning true consumes the event. Every
            // other key goes to the base handler.
            if (keyCode == Keycode.Menu)
            {
                SlidingMenu.Toggle();
                return true;
            }

            return base.OnKeyUp(keyCode, e);
        }

        /// <summary>
        /// Walks the view tree depth first. It clears each background drawable's callback so the
        /// drawable no longer refers to its view, recurses into the children, and then empties each
        /// group. Children are visited before RemoveAllViews because the loop reads them by index.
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

                // AdapterView throws on RemoveAllViews, so adapter-backed groups keep their
                // children.
                if (!(view is AdapterView))
                {
                    viewGroup.RemoveAllViews();
                }
            }
        }
        #endregion
    }
}
