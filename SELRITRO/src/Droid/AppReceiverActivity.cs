/*
 * Base activity without a sliding menu that still takes part in the app-wide messaging and offline
 * handling. OnCreate registers this activity on the WelveVia application object and subscribes to
 * local application messages and system connectivity changes, and OnDestroy releases both.
 * OnCreateDialog supplies the offline-quit, offline-retry and error dialogs, whose handlers read
 * and write the application object's connection and retry state. Unlike the sliding variants,
 * OnResume touches no now-playing icon.
 */
namespace SELRITRO.Droid
{
    using Android.App;
    using Android.Content;
    using Android.OS;
    using Android.Support.V4.Content;
    using Android.Views;
    using Android.Widget;

    using SELRITRO.Droid.BroadcastReceivers;
    using SELRITRO.Droid.Services;

    using ProgressDialog = Android.App.ProgressDialog;

    public class AppReceiverActivity : Activity
    {
        #region Fields
        private LoginQuitReceiver _applicationReceiver;

        private NetworkStateReceiver _receiver;

        /// <summary>
        /// Shared application object, cast in OnCreate. The dialog handlers below depend on it
        /// being set.
        /// </summary>
        private WelveVia _app;

        private AlertDialog _offlineQuit;

        private AlertDialog _subscribeError;
        #endregion
        #region Methods

        protected override void OnCreate(Bundle bundle)
        {
            base.OnCreate(bundle);

            _app = (WelveVia)Application;
            // Points the application object at this activity. Activities created later overwrite
            // it.
            _app.CurrentActivity = this;

            _applicationReceiver = new LoginQuitReceiver(this);
            LocalBroadcastManager.GetInstance(this).RegisterReceiver(_applicationReceiver, new IntentFilter("com.welvevia.application-message"));

            IntentFilter filter = new IntentFilter("android.net.conn.CONNECTIVITY_CHANGE");
            _receiver = new NetworkStateReceiver(this);
            // The system connectivity receiver is registered on this activity and must be
            // unregistered before the activity is destroyed.
            RegisterReceiver(_receiver, filter);
        }

        protected override void OnResume()
        {
            base.OnResume();
            // Only the shared check runs on resume. This class has no playing-icon update.
            this.AppStudentCheck();
        }

        protected override void OnDestroy()
        {
            // Unregistering happens before base.OnDestroy, and each receiver is removed through
            // the API that added it.
            LocalBroadcastManager.GetInstance(this).UnregisterReceiver(_applicationReceiver);
            UnregisterReceiver(_receiver);

            base.OnDestroy();
        }

        /// <summary>
        /// Dialogs are created once per id and reused afterwards. None can be cancelled, so they
        /// close only through their buttons.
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
                    tvRetryOffline.Click += OnOfflineRetry;
                    tvRetryQuitOffline.Click += OnOfflineQuit;
                    AlertDialog.Builder builder = new AlertDialog.Builder(this);
                    builder.SetInverseBackgroundForced(true);
                    builder.SetCancelable(false);
                    builder.SetView(retryLayout);
                    // Storing the retry dialog on the application object lets OnOfflineRetry
                    // dismiss it once the connection returns.
                    _app.OfflineRetryDialog = builder.Create();
                    return _app.OfflineRetryDialog;

                case AppDialogIDs.ERROR:
                    View errorLayout = LayoutInflater.Inflate(Resource.Layout.subscribe_error, null);
                    var tvSubscribeErrorOk = errorLayout.FindViewById<TextView>(Resource.Id.tvSubscribeErrorOk);
                    var tvMessage = errorLayout.FindViewById<TextView>(Resource.Id.tvSubscribeErrorMessage);
                    // The error text comes from the application object at build time.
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
            // Valid only after the ERROR dialog was built, which attached this handler.
            _subscribeError.Dismiss();
        }

        private async void OnOfflineRetry(object sender, System.EventArgs eventArgs)
        {
            var dlg = ProgressDialog.Show(this, "Processing", "Please Wait...", false);
            for (int i = 0; i < 1; i++)
            {
                // The loop runs once, so the check of IsConnected happens 5000 ms after the tap.
                // The progress dialog stays visible during that time.
                await System.Threading.Tasks.Task.Delay(5000);
                if (_app.IsConnected)
                {
                    break;
                }
            }

            dlg.Dismiss();

            // Retry records on the application object whether the attempt failed. The retry dialog
            // is closed only on success.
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

            // Only this activity is finished, after the home screen has been brought forward.
            Finish();
        }
        #endregion

        /// <summary>
        /// Depth-first walk that clears background drawable callbacks and then removes child views.
        /// AdapterView groups are skipped for removal because they throw on RemoveAllViews.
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
    }
}
