/*
 * Runs at launch and on every resume to decide which screen the app opens. OnResume either goes
 * straight back to a current story screen or makes sure a device record exists, then calls Load.
 * Load checks the network, reloads the stored user, settles the device identifier (UDID) through
 * GetUdid and builds the services object with it. It then hands off to a start-up helper whose
 * three events lead to the offline prompt, the login screen or the main screen. The offline and
 * error prompt offers a delayed retry of Load or a quit that clears notifications and playback and
 * goes to the home screen.
 */
using System;
using System.Threading.Tasks;
using SELRITRO.Core;
using SELRITRO.Core.Models;
using SELRITRO.Droid.DAL;

using Android.App;
using Android.Content;
using Android.Content.PM;
using Android.Graphics;
using Android.Net;
using Android.Net.Wifi;
using Android.Runtime;
using Android.Util;
using Android.Views;
using Android.Widget;
using Android.OS;
using Java.Net;
using Java.Util;


namespace SELRITRO.Droid
{
	/// <summary>
	/// MainLauncher makes this the entry screen, and NoHistory keeps it off the back stack once
	/// another activity starts.
	/// </summary>
	[Activity(Theme = "@style/Theme.SELRITRO", MainLauncher=true, ClearTaskOnLaunch=false, NoHistory=true, ScreenOrientation=ScreenOrientation.Portrait, Icon="@drawable/icon")]
	public class Loading : Activity
	{
		/// <summary>
		/// Caches the address found by GetMacAddress so the lookup runs once per instance; it holds
		/// "NoMac" when nothing was found.
		/// </summary>
		string _macAddress;
        WelveVia app;
        /// <summary>
        /// Holds the prompt built in OnCreateDialog so OnOfflineRetry can dismiss it before
        /// retrying.
        /// </summary>
        AlertDialog _dialog;

		protected async override void OnCreate (Bundle bundle)
		{
			base.OnCreate (bundle);

			Window.SetFormat (Format.Rgba8888);
			Window.AddFlags (WindowManagerFlags.Dither);

			SetContentView (Resource.Layout.Loading);
		}

		/// <summary>
		/// Start-up logic sits here rather than in OnCreate, so it runs again each time the
		/// activity returns to the foreground.
		/// </summary>
		protected async override void OnResume ()
		{
			base.OnResume ();

			app = (WelveVia) Application;
            Android.Util.Log.Info ("Loading", "Starting WelveVia...");

            // When a story screen is the current activity, all loading is skipped and the story
            // screen is reopened.
            if (app.CurrentActivity is StoryMainScreen)
            {
                Android.Util.Log.Info("Loading", "Story Instance detected, restarting.");

                StartActivity(typeof(StoryMainScreen));
                Finish();
            }
            else
            {
                Android.Util.Log.Info("Loading", "Starting WelveVia without reloading.");

                Device device = await app.Data.GetDevice();
                // On first run no device is stored, so one is saved with the MAC address or
                // "NoMac". GetUdid may later replace this id.
                if (device == null)
                {
                    device = await app.Data.SaveDevice(new Device
                        {
                            Id = GetMacAddress()
                        });
                }

                app.UDID = device.Id;
                app.IsNewDevice = false;

                await Load();
            }
		}

		async Task Load ()
		{
                try
                {
					ConnectivityManager connectivity = app.Connectivity;
					using (NetworkInfo activeConnection = connectivity.ActiveNetworkInfo) {
						// Treats both a missing active network and one that is not connected as
						// offline.
						if (activeConnection == null || !activeConnection.IsConnected) {
							// While offline, a logged-in user with a story playing goes back to
							// the story instead of seeing the prompt.
							if (app.User != null && app.PlayingStoryId > 0 && app.IsPlaying) {
								StartActivity (typeof(StoryMainScreen));
							} else {
								// LoadingQuitDialog is the offline prompt built in OnCreateDialog; the
								// same id is used from OnDataNotFound.
								ShowDialog (WelveVia.LoadingQuitDialog);
							}
							return;
						}

                    // The user is reloaded before GetUdid because GetUdid reads the user's email.
                    app.User = await app.Data.GetLoggedInUser();

                    await GetUdid();
                    // Services is built after GetUdid so it receives the final UDID, not the one
                    // set in OnResume.
                    app.Services = new SELRITRO.Core.Services(app.UDID);
                    app.Services.App = app;

                    RegistrationLoginHelpers helper = new RegistrationLoginHelpers(app.Services);
                    // Handlers are attached before StartUp so events raised during start-up reach
                    // this activity.
                    helper.OfflineEventHandler += OnDataNotFound;
                    helper.ShowLoginHandler += OnShowLogin;
                    helper.ShowMainScreenHandler += OnShowMainScreen;

	                    // A stored user with a positive Id starts up with that id; otherwise
	                    // StartUp runs without one.
	                    if (app.User != null && app.User.Id > 0) {
	                        helper.StartUp (app.User.Id);
	                    } else {
	                        helper.StartUp ();
	                    }
					}
                }
                catch (Exception e)
                {
                    Android.Util.Log.Debug("SELRITROLoading", "Error: " + e);
                    // The retry/quit prompt lets the user try the start-up again.
                    ShowDialog(WelveVia.LoadingQuitDialog);
                }
        }

        /// <summary>
        /// Android's managed dialogs call this only the first time an id is shown and reuse the
        /// dialog afterwards, so the button handlers are attached once.
        /// </summary>
        protected override Dialog OnCreateDialog(int id, Bundle args)
        {
            switch (id)
            {
                case WelveVia.LoadingQuitDialog:
                    {
                        // inflate the alert dialog with the custom layout you created
                        var content = LayoutInflater.Inflate(Resource.Layout.AlertOfflineLogin, null);

                        // gets access to the controls
                        TextView yesButton = content.FindViewById<TextView>(Resource.Id.buttonYes);
                        TextView noButton = content.FindViewById<TextView>(Resource.Id.buttonNo);

                        yesButton.Click += OnOfflineRetry;
                        noButton.Click += OnOfflineQuit;

						var alertDialog = new AlertDialog.Builder(this);
						alertDialog.SetInverseBackgroundForced(true);
                        // Not cancelable, so the user has to choose retry or quit.
                        alertDialog.SetCancelable(false);
                        alertDialog.SetView(content);
                        _dialog = alertDialog.Create();
                        return _dialog;
                    }
                default:
                    return base.OnCreateDialog(id, args);
            }
        }

        async void OnOfflineRetry(object sender, EventArgs eventArgs)
        {

            _dialog.Dismiss();
            // Waits five seconds before Load runs the whole network and start-up chain again.
            // OnResume's device step is not repeated.
            await Task.Delay(5000);
            await Load();
        }

        void OnOfflineQuit (object sender, EventArgs eventArgs)
        {
			//Cancel all notifications
			NotificationManager notificationManager = (NotificationManager) GetSystemService (Context.NotificationService);
			// Quitting removes every notification and sends the playback service its clear action
			// before leaving.
			notificationManager.CancelAll ();

			Intent clearService = new Intent (this, typeof (SELRITRO.Droid.Services.PlaybackService));
			clearService.SetAction (SELRITRO.Droid.Services.PlaybackService.ServiceClearPlayer);
			StartService (clearService);

			// A home intent with NewTask sends the user to the launcher, and Finish then closes
			// this screen.
			Intent i = new Intent (Intent.ActionMain);
			i.AddCategory (Intent.CategoryHome);
			i.SetFlags (ActivityFlags.NewTask);
			StartActivity (i);

            Finish();
        }

        /// <summary>
        /// Chooses the UDID. A stored id is kept unless it equals the listed address or the user's
        /// email contains the listed text; in those cases the secure Android id replaces it and is
        /// saved. With no stored id, Android 6 or later uses the Android id. Older versions use the
        /// MAC address with the same substitutions. For example, release "5.1" gives 5, which takes
        /// the MAC path.
        /// </summary>
        async Task GetUdid ()
        {
            Device device = await app.Data.GetDevice();
            
            if (device != null && !string.IsNullOrEmpty(device.Id))
            {
                
                // Issue Fix: Sony Xperia Z3 tablet has the incorrect mac address
                if (device.Id == "02:00:00:00:00:00")
                {
                    // The replacement is written back to storage so the next start reads the
                    // Android id directly.
                    string deviceId = Android.Provider.Settings.Secure.GetString(Android.App.Application.Context.ContentResolver, Android.Provider.Settings.Secure.AndroidId);                    
                    app.UDID = deviceId;
                    await app.Data.SaveDevice(new Device { Id = app.UDID });
                }
                else if(app.User != null && app.User.Email.Contains("selritro.selritro"))
                {
                    string deviceId = Android.Provider.Settings.Secure.GetString(Android.App.Application.Context.ContentResolver, Android.Provider.Settings.Secure.AndroidId);                    
                    app.UDID = deviceId;
                    await app.Data.SaveDevice(new Device { Id = app.UDID });       
                }
                else 
                {               
                    // Any other stored id is used as is, with no save.
                    app.UDID = device.Id;
                }
            }
            else
            {

                // The major version is read from the release string, so "6.0.1" gives 6 and "10"
                // gives 10; a non-numeric one makes Convert throw, which Load's catch reports.
                int deviceVersion = Convert.ToInt16 (Android.OS.Build.VERSION.Release.Split ('.')[0]);

                if (deviceVersion >= 6)
                {
                    string deviceId = Android.Provider.Settings.Secure.GetString(Android.App.Application.Context.ContentResolver, Android.Provider.Settings.Secure.AndroidId);
                    app.UDID = deviceId;
                    await app.Data.SaveDevice(new Device { Id = app.UDID });                                   
                }
                else
                {
                    app.UDID = GetMacAddress();

                    // Issue Fix: Sony Xperia Z3 tablet has the incorrect mac address
                    if (app.UDID == "02:00:00:00:00:00")
                    {
                        string deviceId = Android.Provider.Settings.Secure.GetString(Android.App.Application.Context.ContentResolver, Android.Provider.Settings.Secure.AndroidId);
                        app.UDID = deviceId;
                        await app.Data.SaveDevice(new Device { Id = app.UDID });


                    }
                    else if (app.User != null && app.User.Email.Contains("selritro.selritro"))
                    {
                        string deviceId = Android.Provider.Settings.Secure.GetString(Android.App.Application.Context.ContentResolver, Android.Provider.Settings.Secure.AndroidId);
                        app.UDID = deviceId;
                        await app.Data.SaveDevice(new Device { Id = app.UDID });
                    }
                    else
                    {
                        // A plain MAC address is saved as the device record.
                        await app.Data.SaveDevice(new Device { Id = app.UDID });
                    }
                }
            }
        }

        /// <summary>
        /// Reads the Wi-Fi MAC address first. If that is empty, it takes the first network
        /// interface that reports a hardware address. BitConverter formats bytes 0A 1B as "0A-1B",
        /// which becomes "0A:1B".
        /// </summary>
        string GetMacAddress ()
        {
            if (string.IsNullOrEmpty(_macAddress)) {
				using (WifiManager wifiManager = (WifiManager)GetSystemService (WifiService)) {
					WifiInfo wifiInfo = wifiManager.ConnectionInfo;
					_macAddress = wifiInfo.MacAddress;

					if (string.IsNullOrEmpty (_macAddress)) {
						//Some devices return null for wifi, fall back to the other network interfaces
						IEnumeration interfaces = NetworkInterface.NetworkInterfaces;
						while (interfaces.HasMoreElements) {
							// Any exception from one interface is swallowed so the loop moves on
							// to the next.
							try {
								NetworkInterface networkInterface = (NetworkInterface)interfaces.NextElement ();
								byte[] macBytes = networkInterface.GetHardwareAddress ();
								// Each Java interface object is disposed as soon as its address
								// has been read.
								networkInterface.Dispose ();
								if (macBytes == null) {
									continue;
								}
								_macAddress = System.BitConverter.ToString (macBytes).Replace ("-", ":");
								break;
							} catch {
							}
						}

						interfaces.Dispose ();
					}
				}
			}

            if (string.IsNullOrEmpty(_macAddress))
            {
                // The fallback ensures callers never get null or an empty string.
                _macAddress = "NoMac";
            }

            return _macAddress;
        }

        /// <summary>
        /// Raised by the start-up helper; it applies the same rule as Load's offline branch.
        /// </summary>
        void OnDataNotFound(object sender, EventArgs args)
        {
            if (app.User != null && app.PlayingStoryId > 0 && app.IsPlaying)
            {
                StartActivity(typeof(StoryMainScreen));
            }
            else
            {
                ShowDialog(WelveVia.LoadingQuitDialog);
            }
        }

        /// <summary>
        /// The user may be null. When one is given, it is stored as not logged in with a blank
        /// password before the login screen opens.
        /// </summary>
        async void OnShowLogin(object sender, SELRITRO.Core.Models.User user)
        {
            app.IsNewDevice = false;

            if (user != null)
            {
                app.User = new SELRITRO.Droid.DAL.User
                {
                    Id = user.Id,
                    Email = user.Email,
                    Password = string.Empty,
                    Expiration = user.Expiration,
                    State = (int)user.State,
                    ReceiveNewsletter = false,
                    IsLoggedIn = false,
                    StudentBookmarks = user.StudentBookmarks
                };

                // Init runs with the new user and UDID before the user is written to storage.
                app.Init(app.User, app.UDID);
                await app.Data.UpdateUser(app.User);
            }

            // Countries are fetched before the registration and login screen starts.
            app.Countries = await app.Services.Countries();
            StartActivity (typeof (RegistrtaionLogin));
            Finish();
        }

        /// <summary>
        /// Same copy as OnShowLogin, but the user is stored as logged in and the app data is
        /// refreshed before the main screen opens.
        /// </summary>
        async void OnShowMainScreen(object sender, SELRITRO.Core.Models.User user)
        {
            app.IsNewDevice = false;

            app.User = new SELRITRO.Droid.DAL.User
            {
                Id = user.Id,
                Email = user.Email,
                Password = string.Empty,
                Expiration = user.Expiration,
                State = (int)user.State,
                ReceiveNewsletter = false,
                IsLoggedIn = true,
                StudentBookmarks = user.StudentBookmarks
            };

            app.Init(app.User, app.UDID);
            await app.Data.UpdateUser(app.User);
            // Refresh is awaited, so it finishes before Main starts and this screen closes.
            await app.Refresh();

            StartActivity(typeof(Main));
            Finish();                                
        }
    }
}
