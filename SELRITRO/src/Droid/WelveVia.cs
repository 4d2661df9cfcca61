/*
 * Holds the app-wide state as an Android Application subclass: the signed-in user, the service
 * client, cached station, favorites and bookmark data, and playback details. Init must run first,
 * because Refresh and ReloadBookmarks read User.Id and call Services. The constructor hooks three
 * unhandled-exception sources, each of which mails a JSON dump through EmailException. It also
 * starts a one-second timer that calls AsyncActions.ProcessActions, and the IsConnected setter
 * switches that timer on and off. CheckOnlineStatus shows a retry dialog and then waits until
 * other code clears Retry.
 */
using System;
using System.Collections.Generic;
using System.Net;
using System.Net.Mail;
using System.Text;
using System.Threading.Tasks;
using System.Timers;

using Android.App;
using Android.Content;
using Android.Net;
using Android.OS;
using Android.Runtime;
using Android.Util;
using Android.Provider;
using Android.Media;

using Newtonsoft.Json;

using SELRITRO.Core;
using SELRITRO.Core.Models;

namespace SELRITRO.Droid
{
	[Application(Icon = "@drawable/Icon", Name = "com.welvevia.android")]
    public class WelveVia : Application
    {
        public const int ReceiptCheckDays = -7;

        #region Dialogs
        /// <summary>
        /// Ids handed to Activity.ShowDialog, which picks a dialog by id, so each value must stay
        /// distinct; the only one this class passes itself is QuitRetryDialog.
        /// </summary>
        public const int LoadingQuitDialog = 1;
        public const int DeleteBookmarkFavoritesDialog = 2;
        public const int PrivacyDialog = 3;
        public const int RateStoryDialog = 4;
        public const int StudentLoginDialog = 5;
        public const int StudentLoggedInLoginDialog = 6;
        public const int QuitDialog = 10;
        public const int QuitRetryDialog = 11;
        public const int SubscribeErrorDialog = 12;
        #endregion

        /// <summary>
        /// Starts as "undefined" but is overwritten by every Init call, including with null from
        /// the one-argument overload; the email bodies print whatever it holds.
        /// </summary>
        private string _udid = "undefined";
        private readonly ConnectivityManager _connectivity;
        private string _txtSubscribeErrorMessage = null;
        private DateTime? _startedPlaying = null;
        private Timer _updateActionsTimer;
        /// <summary>
        /// Kept as an int because Interlocked.CompareExchange works on int and not bool; 0 means
        /// idle and 1 means a ProcessActions pass is running.
        /// </summary>
        private int _isProcessing = 0;
        private bool _isConnected = false;
        
        public DAL.DataManager Data = new DAL.DataManager();

        /// <summary>
        /// Xamarin.Android needs this (IntPtr, JniHandleOwnership) constructor signature to create
        /// the managed peer of the Java application object.
        /// </summary>
        public WelveVia(IntPtr handle, JniHandleOwnership transfer)
            : base(handle, transfer)
        {
            // Two handlers are attached to the same AppDomain event and do the same work, so each
            // unhandled managed exception produces two emails.
            AppDomain.CurrentDomain.UnhandledException += CurrentDomainUnhandledException;
            AppDomain.CurrentDomain.UnhandledException += CurrentDomainOnUnhandledException;
            Android.Runtime.AndroidEnvironment.UnhandledExceptionRaiser += AndroidEnvironmentUnhandledExceptionRaiser;

            ClearTaskOnLaunch = false;
            
            _connectivity = (ConnectivityManager)Application.Context.GetSystemService(Context.ConnectivityService);

            AsyncActions = new AsyncCom.AsyncActionsRepository();

            // The timer is enabled here while _isConnected is still false, so every tick returns
            // at once until IsConnected is set to true; setting it to false stops the ticks.
            _updateActionsTimer = new Timer(1000);
            _updateActionsTimer.Elapsed += UpdateActionsTimerOnElapsed;
            _updateActionsTimer.Enabled = true;
        }

        /// <summary>
        /// Runs on a thread-pool thread each second. The _isProcessing flag, taken atomically and
        /// cleared even when a pass throws, stops a new pass from starting while an earlier
        /// ProcessActions call is still awaiting.
        /// </summary>
        private async void UpdateActionsTimerOnElapsed(object sender, ElapsedEventArgs elapsedEventArgs)
        {
            // IsConnected is checked first, so an offline tick never takes the flag.
            // CompareExchange returns the old value, and 0 means this call has just set it to 1
            // and owns the pass.
            if (IsConnected && System.Threading.Interlocked.CompareExchange(ref _isProcessing, 1, 0) == 0)
            {
                try
                {
                    await AsyncActions.ProcessActions(this);
                }
                finally
                {
                    _isProcessing = 0;
                }
            }
        }

        protected override void Dispose(bool disposing)
        {
            base.Dispose(disposing);
            _connectivity.Dispose();
            _updateActionsTimer.Enabled = false;
            _updateActionsTimer.Dispose();
        }

        public DateTime? StartedPlaying
        {
            get { return _startedPlaying; }
            set { _startedPlaying = value; }
        }

        /// <summary>
        /// Falls back to the localized subscribe_error_message when the stored text is null or
        /// empty, so assigning null or "" brings back the default.
        /// </summary>
        public string txtSubscribeErrorMessage
        {
            get
            {
                if (string.IsNullOrEmpty(_txtSubscribeErrorMessage))
                    return Resources.GetString(Resource.String.subscribe_error_message);
                return _txtSubscribeErrorMessage;
            }
            set
            {
                _txtSubscribeErrorMessage = value;
            }
        }

        public bool IsConnected
        {
            get { return _isConnected; }
            // Besides storing the flag, this starts the one-second action timer when the value is
            // true and stops it when false.
            set
            {
                _isConnected = value;
                _updateActionsTimer.Enabled = _isConnected;
            }
        }
		
        public bool Retry { get; set; }

        public AlertDialog OfflineRetryDialog { get; set; }

        public Activity CurrentActivity { get; set; }

        public int StudentId { get; set; }

        public string StudentLogin { get; set; }

        public ConnectivityManager Connectivity
        {
            get
            {
                return _connectivity;
            }
        }

        public DAL.User User { get; set; }

        /// <summary>
        /// True when there is no User at all, so callers treat a missing user the same as an
        /// unsubscribed or expired one.
        /// </summary>
        public bool Expired
        {
            get
            {
                return (User == null || (User.State == (int)DAL.User.StateValue.Unsubscribed || User.State == (int)DAL.User.StateValue.Expired));
            }
        }

        public GroupedStationList GroupedStationList { get; set; }

        public StationList StationList { get; set; }

        public PlayList Favorites { get; set; }

        public Core.Models.Bookmarks Bookmarks { get; set; }

        public bool IsBookmark { get; set; }

        public int Segment { get; set; }


        public int Offset { get; set; }

        public SearchAttributes SearchAttributes { get; set; }

        public Core.Services Services { get; set; }

        public AsyncCom.AsyncActionsRepository AsyncActions { get; set; }

        public int LastPlaybackTime { get; set; }

        public bool IsPlaying { get; set; }

        public int PlayingStoryId { get; set; }

        public int ToastStoryId { get; set; }

        public int PlayingEpisodeId { get; set; }

        public Story PlayingStory { get; set; }

        public List<Core.Models.Product> Products { get; set; }

        public List<CountryItem> Countries { get; set; }

        public bool ClearTaskOnLaunch { get; set; }

        public bool IsNewDevice { get; set; }

        public bool IsLoggedIn
        {
            get
            {
                return User != null && User.IsLoggedIn;
            }
        }

        public string UDID
        {
            get
            {
                return _udid;
            }
            set
            {
                _udid = value;
            }
        }

        public string Base64EncodedPublicKey
        {
            get
            {
                return "YOUR_GOOGLE_PLAY_LICENSE_PUBLIC_KEY";
            }
        }

        /// <summary>
        /// Needs User and Services to be set, because User.Id is read before the Expired check. The
        /// station hierarchy and product ids are fetched in every case. Station list, search
        /// attributes and favorites are fetched only for a non-expired user and are set to null
        /// otherwise. A null favorites result becomes an empty PlayList. Service exceptions
        /// propagate to the caller; otherwise the method returns true.
        /// </summary>
        public async Task<bool> Refresh()
        {
            if (GroupedStationList != null)
                GroupedStationList = null;

            GroupedStationList = await Services.GetStationListHierarchy(User.Id);

            if (!Expired)
            {
                StationList = await Services.GetStationList(User.Id);

                SearchAttributes = await Services.GetSearchAttributes(User.Id);

                Favorites = await Services.GetFavorites(User.Id);
                if (Favorites == null)
                    Favorites = new PlayList();
            }
            else
            {
                StationList = null;

                SearchAttributes = null;

                Favorites = null;
            }
            
            Products = await Services.GetProductIds(User.Id, "Android");

            return true;
        }

        /// <summary>
        /// Returns true without fetching when Expired, which includes a null User. With a caller,
        /// it first goes through CheckOnlineStatus, whose result isn't checked, so the fetch runs
        /// afterwards either way. Without a caller, being offline returns false. A null result from
        /// the service becomes an empty Bookmarks.
        /// </summary>
        public async Task<bool> ReloadBookmarks(Activity caller = null)
        {
            if (Expired)
            {
                return true;
            }

            if (caller != null)
                await CheckOnlineStatus(caller);

            if (caller == null && !IsConnected)
                return false;

            var userId = User.Id;
            // StudentId 0 means no student is selected. For example, with User.Id 10,
            // StudentBookmarks set and StudentId 42, the bookmarks of id 42 are loaded.
            if (User.StudentBookmarks && StudentId != 0)
                userId = StudentId;

            Bookmarks = await Services.GetBookmarks(userId);
            if (Bookmarks == null)
                Bookmarks = new Core.Models.Bookmarks();

            return true;
        }

        public void Init(DAL.User user)
        {
            Init(user, null);
        }

        /// <summary>
        /// Services is built only when it is still null, so a later Init with a different udid
        /// keeps the first client. A null or empty udid selects the parameterless Services
        /// constructor.
        /// </summary>
        public void Init(DAL.User user, string udid)
        {
            User = user;
            _udid = udid;

            if (Services == null && !String.IsNullOrEmpty(udid))
                Services = new Core.Services(udid);
            else if (Services == null)
                Services = new Core.Services();
        }

        private static readonly String LogTag = typeof(WelveVia).Name;

        /// <summary>
        /// Returns true at once when connected. Otherwise it shows QuitRetryDialog on the caller
        /// and polls every 2 seconds. The task completes only after other code sets Retry to false,
        /// and it then returns the IsConnected value at that moment.
        /// </summary>
        public async Task<bool> CheckOnlineStatus(Activity caller)
        {
            if (IsConnected)
                return true;

            Retry = true;
            caller.ShowDialog(QuitRetryDialog);

            while (Retry)
            {
                await Task.Delay(2000);
            }
			
			return IsConnected;
        }

        void CurrentDomainUnhandledException(object sender, UnhandledExceptionEventArgs e)
        {
            try
            {
                // ReferenceLoopHandling.Ignore lets cyclic exception object graphs serialize
                // instead of throwing. Any error here is swallowed, so the handler itself never
                // throws.
                EmailException(JsonConvert.SerializeObject(e.ExceptionObject, Formatting.Indented, new JsonSerializerSettings { ReferenceLoopHandling = ReferenceLoopHandling.Ignore }));
            }
            catch (Exception ex) { }
        }

        void CurrentDomainOnUnhandledException(object sender, UnhandledExceptionEventArgs unhandledExceptionEventArgs)
        {
            try
            {
                EmailException(JsonConvert.SerializeObject(unhandledExceptionEventArgs.ExceptionObject, Formatting.Indented, new JsonSerializerSettings { ReferenceLoopHandling = ReferenceLoopHandling.Ignore }));
            }
            catch (Exception ex) { }
        }

        /// <summary>
        /// Because EmailException catches its own errors, the outer catch is reached when JSON
        /// serialization throws, and the fallback then sends Exception.ToString instead. Handled is
        /// set true only after a send attempt returns.
        /// </summary>
        void AndroidEnvironmentUnhandledExceptionRaiser(object sender, RaiseThrowableEventArgs e)
        {
            try
            {
                EmailException(JsonConvert.SerializeObject(e.Exception, Formatting.Indented, new JsonSerializerSettings { ReferenceLoopHandling = ReferenceLoopHandling.Ignore }));
                e.Handled = true;
            }
            catch
            {
                try
                {
                    EmailException(e.Exception.ToString());
                    e.Handled = true;
                }
                catch
                {
                    // The exception is rethrown and left unhandled only when the plain-text
                    // fallback also throws.
                    e.Handled = false;
                    throw e.Exception;
                }
            }
        }
		
		/// <summary>
		/// Sends synchronously, so the calling thread blocks until the SMTP exchange ends. The
		/// using declarations dispose the client and message when the try block ends. Every failure
		/// is swallowed, so the crash handlers that call this never get a second exception from it.
		/// </summary>
		public void EmailException(string error)
        {
            try
            {
                using var client = new SmtpClient();
                var credentials = new NetworkCredential("SMTP_USER_PLACEHOLDER", "SMTP_PASSWORD_PLACEHOLDER");                
                using var mail = new MailMessage();

                var userJson = "";
                // If serializing User throws, the JSON of that serialization exception is sent in
                // its place. With no User, the field stays empty.
                try
                {
                if (User != null)
                {
                    userJson = JsonConvert.SerializeObject(User, Formatting.Indented, new JsonSerializerSettings { ReferenceLoopHandling = ReferenceLoopHandling.Ignore });
                }
                }
                catch (Exception exc) { userJson = JsonConvert.SerializeObject(exc, Formatting.Indented, new JsonSerializerSettings { ReferenceLoopHandling = ReferenceLoopHandling.Ignore }); }

                // Credentials are necessary if the server requires the client to authenticate before it will send e-mail on the client's behalf.
                client.Host = "mailtrap.io";
                client.Port = 2525;
                client.EnableSsl = true;
                client.UseDefaultCredentials = false;
                client.Credentials = credentials;

                // Constants.AndroidBuildNumber goes into the subject, so each report carries the
                // build it came from.
                var subject = string.Format("Exception - Build {0}", Constants.AndroidBuildNumber);
                mail.From = new MailAddress("android@mailer.example");

                //Assign the subject of the mail
                mail.Subject = subject;

				mail.IsBodyHtml = false;
                // A plain-text body: the device model, product and SDK level from Build, then
                // _udid, the error text, the user JSON and the IsPlaying flag.
                mail.Body = string.Format("Model: {0} Product: {1} Version: {2}\nMAC Address: {3}\n\nError:\n{4}\n\nUser:\n{5}\n\nIs Playing: {6}\n\n",
                    Build.Model, Build.Product, Build.VERSION.SdkInt.ToString(), _udid, error, userJson, IsPlaying);
                mail.To.Add("errors@mailer.example");

                client.Send(mail);
            }
            catch { }
        }

        /// <summary>
        /// Uses the same SMTP settings and user-JSON fallback as EmailException, with the caller's
        /// subject followed by the build number. The client and message are not in using blocks,
        /// because disposing them here would happen while SendAsync is still pending.
        /// </summary>
        public void EmailInfo(string subject, string message)
        {
            try
            {
                var client = new SmtpClient();
                var credentials = new NetworkCredential("SMTP_USER_PLACEHOLDER", "SMTP_PASSWORD_PLACEHOLDER");
                var mail = new MailMessage();

                var userJson = "";
                try
                {
                    if (User != null)
                    {
                        userJson = JsonConvert.SerializeObject(User, Formatting.Indented, new JsonSerializerSettings { ReferenceLoopHandling = ReferenceLoopHandling.Ignore });
                    }
                }
                catch (Exception exc) { userJson = JsonConvert.SerializeObject(exc, Formatting.Indented, new JsonSerializerSettings { ReferenceLoopHandling = ReferenceLoopHandling.Ignore }); }

                // Credentials are necessary if the server requires the client to authenticate before it will send e-mail on the client's behalf.
                client.Host = "mailtrap.io";
                client.Port = 2525;
                client.EnableSsl = true;
                client.UseDefaultCredentials = false;
                client.Credentials = credentials;

                var messageBody = string.Format("MAC Address: {0}\n\nMessage:\n{1}\n\nUser:\n{2}\n\nIs Playing: {3}\n",
                    _udid, message, userJson, IsPlaying);
                mail.From = new MailAddress("android@mailer.example");

                //Assign the subject of the mail
                mail.Subject = string.Format("{0} - Build {1}", subject, Constants.AndroidBuildNumber);

				mail.IsBodyHtml = false;
                mail.Body = messageBody;
                mail.To.Add("errors@mailer.example");

				// Unlike EmailException, this send is asynchronous and returns at once. Failures
				// that happen later are reported through SmtpClient's completion event, not the
				// catch below. The completion event also disposes of the message and the client.
				client.SendCompleted += (sender, args) => { mail.Dispose(); client.Dispose(); };
				client.SendAsync(mail, null);
            }
            catch { }
        }

        public void CheckForNewReceipts()
        {
        }
    }
}
