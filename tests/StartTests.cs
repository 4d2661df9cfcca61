using Xunit;

namespace SELRITRO.Tests
{
	// The start as the device does it: the launcher creates the app and its main activity.
	public class StartTests
	{
		[Fact]
		public void WithoutTheServerTheOfflineDialogRetriesAndQuitLeavesTheApp ()
		{
			// A null server points the device's proxy at a port that refuses, so every call to the
			// service fails.
			using var device = new Device (null);
			Assert.Contains ("=== Loading ===", device.Screen);
			Assert.Contains ("buttonYes", device.Screen);

			device.Do ("tap buttonYes");
			Assert.DoesNotContain ("buttonYes", device.Screen);
			// The dialog is gone while the retry runs; WaitFor sends "wait 1" until the failed
			// retry shows it again.
			device.WaitFor ("buttonYes");

			Assert.Contains ("=== home ===", device.Do ("tap buttonNo"));
		}

		[Fact]
		public void WithTheNetworkOffTheNetworkCheckShowsTheOfflineDialog ()
		{
			using var device = new Device (Server.Trial, network: false);
			Assert.Contains ("=== Loading ===", device.Screen);
			Assert.Contains ("buttonNo", device.Screen);
		}
	}
}

namespace SELRITRO.Tests
{
	// The start-up job against the server: RegistrationLoginHelpers.StartUp from Loading.
	public class StartUpTests
	{
		/// <summary>
		/// Reads the account id stored for this udid under Devices, then scans Accounts for the
		/// entry with that Id.
		/// </summary>
		static System.Text.Json.JsonElement AccountOf (Server server, string udid)
		{
			var state = server.State ();
			var id = state.GetProperty ("Devices").GetProperty (udid).GetInt32 ();
			foreach (var account in state.GetProperty ("Accounts").EnumerateArray ())
				if (account.GetProperty ("Id").GetInt32 () == id)
					return account;
			throw new Xunit.Sdk.XunitException ("No account " + id);
		}

		[Fact]
		public void AFreshDeviceGetsAnAnonymousTrialAccountAndTheSignInScreen ()
		{
			using var device = new Device (Server.Trial);
			device.WaitFor ("=== RegistrtaionLogin ===");

			var account = AccountOf (Server.Trial, device.AndroidId);
			Assert.Equal (device.AndroidId + "@selritro.selritro", account.GetProperty ("Email").GetString ());
			Assert.Equal (0, account.GetProperty ("LicenseState").GetInt32 ());
		}

		[Fact]
		public void ASignedInDeviceOpensMainWithTheServersData ()
		{
			string folder;
			using (var device = new Device (Server.Trial)) {
				device.SignIn ("reader.one@example.com", "ReadMore1");
				folder = device.Folder;
			}

			// The same folder keeps the signed-in device's stored data, so this second start skips
			// the sign-in screen.
			using var again = new Device (Server.Trial, folder);
			again.WaitFor ("=== Main ===");
			Assert.Equal ("reader.one@example.com", AccountOf (Server.Trial, again.AndroidId).GetProperty ("Email").GetString ());
			again.Do ("tap layMain_Menu_Browse");
			again.WaitFor ("Browse All");
		}

		[Fact]
		public void AnExpiredAnonymousAccountIsLoggedOutAndSentToSignIn ()
		{
			using var device = new Device (Server.ExpiredTrials);
			device.WaitFor ("=== RegistrtaionLogin ===");

			// ExpiredTrials starts with zero trial days, so the new account has already expired
			// and the device's entry is removed.
			Assert.False (Server.ExpiredTrials.State ().GetProperty ("Devices").TryGetProperty (device.AndroidId, out _));
		}
	}
}
