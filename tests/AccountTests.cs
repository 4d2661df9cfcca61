/*
 * Drives the app's account screens on devices signed in against a shared server and checks two
 * things: the screen text each Device.Do call returns, and the server's saved state read back as
 * JSON whose Accounts, Devices and Feedback follow the State class. AccountTests uses console
 * devices with fresh addresses so that tests do not share an account. AccountInProcessTests
 * launches the app once in this process, reusing a device's folder so the app starts signed in,
 * and then works its billing handler, activities and services directly.
 */
using System;
using System.Linq;
using System.Text.Json;
using System.Threading.Tasks;
using Android.App;
using Android.Views;
using Android.Widget;
using SELRITRO.Core.Models;
using SELRITRO.Droid;
using Xamarin.InAppBilling;
using Xunit;

namespace SELRITRO.Tests
{
	// The account jobs through the app's screens: e-mail us, subscribe, account and logout, refresh,
	// quit, and the offline dialogs of the screens' bases.
	public class AccountTests
	{
		/// <summary>
		/// Twelve hex digits of a new GUID give each test its own address, so it gets a fresh
		/// account with its own trial and no earlier feedback.
		/// </summary>
		static string NewEmail () => "acct." + Guid.NewGuid ().ToString ("N").Substring (0, 12) + "@example.com";

		/// <summary>
		/// Single throws unless exactly one saved account has this address, so a lookup also proves
		/// that sign-in made one account and no more.
		/// </summary>
		static JsonElement Account (string email) =>
			Server.Trial.State ().GetProperty ("Accounts").EnumerateArray ().Single (a => a.GetProperty ("Email").GetString () == email);

		/// <summary>
		/// Each device id maps to one account, and binding a device drops any other device bound to
		/// that account, so this reads false after logout or once another device takes the account.
		/// </summary>
		static bool Bound (string udid) => Server.Trial.State ().GetProperty ("Devices").TryGetProperty (udid, out _);

		static Device SignedIn (string email)
		{
			var device = new Device (Server.Trial);
			device.SignIn (email, "Secret-42");
			return device;
		}

		[Fact]
		public void EmailUsChecksTheFormThenSendsTheMessageToTheServer ()
		{
			var email = NewEmail ();
			using var device = SignedIn (email);
			device.Do ("key menu");
			Assert.Contains ($"EmailAddress EditText \"{email}\"", device.Do ("tap email_us"));

			// An empty form and a malformed address both give the same message, and its dialog
			// must be dismissed before the next field is typed.
			Assert.Contains ("message: Please provide your email address and a message.", device.Do ("tap btnSend"));
			device.Do ("dialog positive");
			device.Do ("type Message The fox story stops early.");
			device.Do ("type EmailAddress not-an-address");
			Assert.Contains ("message: Please provide your email address and a message.", device.Do ("tap btnSend"));
			device.Do ("dialog positive");

			device.Do ($"type EmailAddress {email}");
			device.Do ("tap btnSend");
			device.WaitFor ("toast: Feedback sent. Thank you!");
			Assert.Contains ("=== Main ===", device.Screen);
			// Single proves that one feedback record carries this address, and its Uid ties the
			// message to the signed-in account rather than only to the typed e-mail.
			var sent = Server.Trial.State ().GetProperty ("Feedback").EnumerateArray ().Single (f => f.GetProperty ("Email").GetString () == email);
			Assert.Equal ("The fox story stops early.", sent.GetProperty ("Msg").GetString ());
			Assert.Equal (Account (email).GetProperty ("Id").GetInt32 (), sent.GetProperty ("Uid").GetInt32 ());
		}

		[Fact]
		public void SubscribeShowsTheTrialAndTheProductsAndAnUnpaidPurchaseReturnsToMain ()
		{
			var email = NewEmail ();
			using var device = SignedIn (email);
			device.Do ("key menu");
			device.Do ("tap subscribe_btn");
			var screen = device.WaitFor ("[1] subscription.yearly");
			Assert.Contains ("status TextView \"Your subscription is active.\"", screen);
			// The screen shows the Unix-seconds LicenseExpiration in local time as MM/dd/yy, so
			// the expected text is built with the same conversion.
			var expiry = DateTimeOffset.FromUnixTimeSeconds (Account (email).GetProperty ("LicenseExpiration").GetInt64 ()).LocalDateTime;
			Assert.Contains ($"expiration TextView \"Expires on:{expiry:MM/dd/yy}\"", screen);
			Assert.Contains ("[0] subscription.monthly", screen);

			// The store answers unpaid here, so the purchase ends on the payment error toast and
			// LicenseState stays 0, the trial.
			device.Do ("tap PurchaseButton");
			device.WaitFor ("toast: There was an error while processing your payment.");
			Assert.Contains ("=== Main ===", device.Screen);
			Assert.Equal (0, Account (email).GetProperty ("LicenseState").GetInt32 ());
		}

		[Fact]
		public void MyAccountShowsTheRegisterPageAndLogoutWithThePasswordSignsTheDeviceOut ()
		{
			var email = NewEmail ();
			using var device = SignedIn (email);
			device.Do ("key menu");
			Assert.Contains ($"txtsubscriptionStatus TextView \"{email}\"", device.Do ("tap login_btn"));
			Assert.Contains ("wvRegister WebView http://app.welvevia.example/register", device.Do ("tap Textview_Browse_Register"));
			Assert.DoesNotContain ("wvRegister", device.Do ("tap txtClickHere"));

			device.Do ("tap btn_Logout");
			device.Do ("type logoutEditText3 Secret-42");
			device.Do ("tap SaveButton");
			device.WaitFor ("=== RegistrtaionLogin ===");
			// Logout removes this device's binding on the server, yet the same account and
			// password still sign in again.
			Assert.False (Bound (device.AndroidId));
			device.SignIn (email, "Secret-42");
		}

		[Fact]
		public void LogoutRefusesAnEmptyAndAWrongPassword ()
		{
			var email = NewEmail ();
			using var device = SignedIn (email);
			device.Do ("key menu");
			device.Do ("tap login_btn");
			device.Do ("tap btn_Logout");

			// An empty password and a wrong one each get their own message, and the device stays
			// on Logout and stays bound.
			Assert.Contains ("message: Please enter your password.", device.Do ("tap SaveButton"));
			device.Do ("dialog positive");
			device.Do ("type logoutEditText3 Secret-43");
			Assert.Contains ("message: The password is not correct.", device.Do ("tap SaveButton"));
			Assert.Contains ("=== Logout ===", device.Screen);
			Assert.True (Bound (device.AndroidId));
		}

		[Fact]
		public void RefreshReloadsTheDataOrLogsOutADeviceWhoseAccountMovedToAnother ()
		{
			var email = NewEmail ();
			using var first = SignedIn (email);
			first.Do ("key menu");
			first.Do ("tap refresh_btn");
			Assert.Contains ("message: Data refreshed.", first.Do ("dialog positive"));
			first.Do ("dialog positive");

			// The second device signing in takes the account's binding from the first, so the
			// first device's next refresh finds itself signed out and goes back to sign-in with a
			// toast.
			using (var second = new Device (Server.Trial))
				second.SignIn (email, "Secret-42");
			first.Do ("key menu");
			first.Do ("tap refresh_btn");
			first.Do ("dialog positive");
			var screen = first.WaitFor ("=== RegistrtaionLogin ===");
			Assert.Contains ("toast: This device has been logged out, you must login again to continue.", screen);
		}

		[Fact]
		public void QuitAsksThenLeavesTheApp ()
		{
			using var device = SignedIn (NewEmail ());
			device.Do ("key menu");
			device.Do ("tap logout_btn");
			Assert.Contains ("=== Main ===", device.Do ("dialog negative"));
			device.Do ("tap logout_btn");
			Assert.Contains ("=== home ===", device.Do ("dialog positive"));
		}

		[Fact]
		public void OfflineTheScreensThatCheckAskToRetryAndCarryOnOnceOnlineOrQuit ()
		{
			using var device = SignedIn (NewEmail ());
			device.Do ("network off");
			device.Do ("key menu");
			// While offline, Subscribe shows the retry panel, and a retry still offline shows it
			// again. Once the network is back, a retry goes on to load the products.
			Assert.Contains ("tvRetryOffline", device.Do ("tap subscribe_btn"));
			device.Do ("tap tvRetryOffline");
			Assert.Contains ("tvRetryOffline", device.WaitFor ("tvContinueOffline", 10));
			device.Do ("network on");
			device.Do ("tap tvRetryOffline");
			device.WaitFor ("[0] subscription.monthly", 15);
			Assert.DoesNotContain ("tvRetryOffline", device.Screen);

			device.Do ("network off");
			device.Do ("key menu");
			Assert.Contains ("tvContinueOffline", device.Do ("tap history_btn"));
			Assert.Contains ("=== home ===", device.Do ("tap tvContinueOffline"));
		}

		[Fact]
		public void OfflineTheSignInScreenAsksToRetryAndItsQuitLeavesTheApp ()
		{
			using var device = new Device (Server.Trial);
			device.WaitFor ("=== RegistrtaionLogin ===");
			device.Do ("tap btnSignIn");
			device.Do ("network off");
			// The sign-in screen shows the same offline panel on Login, and its quit choice leaves
			// the app.
			Assert.Contains ("tvRetryOffline", device.Do ("tap btnLogin"));
			Assert.Contains ("=== home ===", device.Do ("tap tvContinueOffline"));
		}
	}

	// The app run inside this process, so that a test's own call can set the billing stand-in to
	// answer paid: it starts on the folder of a device that signed in on the console first.
	public class AccountInProcessTests
	{
		/// <summary>
		/// Lazy runs this setup once for the class. A console device signs in and is disposed, then
		/// HOME points at its folder so the launched app finds that sign-in and opens on Main.
		/// </summary>
		static readonly Lazy<(WelveVia App, string Email)> running = new Lazy<(WelveVia, string)> (() => {
			var email = "paid." + Guid.NewGuid ().ToString ("N").Substring (0, 12) + "@example.com";
			string folder;
			using (var device = new Device (Server.Trial)) {
				device.SignIn (email, "Secret-42");
				folder = device.Folder;
			}
			Server.Trial.Direct ();
			Environment.SetEnvironmentVariable ("HOME", folder);
			AndroidDevice.Launch (typeof (WelveVia).Assembly);
			Until<Main> ();
			return ((WelveVia)AndroidDevice.Application, email);
		});

		// Lets the app work until the activity on the screen is a T.
		static T Until<T> () where T : Activity
		{
			// Each round lets the app run until it is idle. If T is not on screen after 30 rounds,
			// the type assertion fails the test.
			for (var i = 0; i < 30 && !(AndroidDevice.CurrentActivity is T); i++)
				AndroidDevice.WaitIdle ();
			return Assert.IsType<T> (AndroidDevice.CurrentActivity);
		}

		static void OnMain (Action action)
		{
			// Posting runs the action on the app's main thread, and waiting for idle lets its
			// effects settle before the test goes on.
			AndroidDevice.Post (action);
			AndroidDevice.WaitIdle ();
		}

		[Fact]
		public async Task APaidAnswerIsStoppedByTheSignatureCheckAndTheActivationIsRefused ()
		{
			var (app, email) = running.Value;
			OnMain (() => AndroidDevice.CurrentActivity.StartActivity (typeof (Subscribe)));
			var subscribe = Until<Subscribe> ();
			// Clears toasts left over from launch or earlier tests, so the final check sees only
			// this purchase's toasts.
			while (Toast.Shown.TryDequeue (out _))
				;

			// The answer is reset in finally, so later tests get unpaid answers even when the wait
			// for Main fails.
			InAppBillingHandler.AnswersPaid = true;
			try {
				OnMain (() => subscribe.FindViewById<Button> (SELRITRO.Droid.Resource.Id.PurchaseButton).PerformClick ());
				Until<Main> ();
			} finally {
				InAppBillingHandler.AnswersPaid = false;
			}
			// The store's data carries no signature made with the app's key, so the app takes its
			// payment error path and never reaches the activation.
			Assert.Equal (new[] { "There was an error while processing your payment." }, Toast.Shown.ToArray ());

			// The activation the app would send next is refused, and the account stays on its trial.
			var refused = await app.Services.AndroidActivateLicense (app.User.Id, "cmVjZWlwdA==", "c2lnbmF0dXJl", "token", "subscription.monthly");
			Assert.True (string.IsNullOrEmpty (refused.LicenseRecordId));
			Assert.False (string.IsNullOrEmpty (refused.ErrorText));
			// The state is read fresh from the server after the call, not from the app's copy of
			// the user.
			var account = Server.Trial.State ().GetProperty ("Accounts").EnumerateArray ().Single (a => a.GetProperty ("Email").GetString () == email);
			Assert.Equal (0, account.GetProperty ("LicenseState").GetInt32 ());
		}

		[Fact]
		public void OnlyTheTwoExpiredLicenceStatesAndNoUserCountAsExpired ()
		{
			var app = running.Value.App;
			bool[] expired = null;
			var none = false;
			OnMain (() => {
				var user = app.User;
				// Each enum value is set as the user's state in turn and Expired is read. The
				// signed-in user is then restored so later tests still see the account.
				expired = Enum.GetValues<LicenseState> ().Select (state => {
					app.User = new SELRITRO.Droid.DAL.User { State = (int)state };
					return app.Expired;
				}).ToArray ();
				app.User = null;
				none = app.Expired;
				app.User = user;
			});

			// Trial, TrialExpired, Active, ActiveExpired.
			Assert.Equal (new[] { false, true, false, true }, expired);
			Assert.True (none);
		}
	}
}
