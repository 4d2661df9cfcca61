/*
 * Drives the intro, individual and school sign-in screens on a Device against Server.Trial,
 * asserting on the screen dumps and on the server's Accounts and Devices records. DeviceAccount
 * reads the account the server tied to the device's Android id, and AccountId finds an account by
 * e-mail.
 */
using System;
using Xunit;

namespace SELRITRO.Tests
{
	// The sign-in jobs through the app's own screens: the intro, the individual and the school sign-in.
	public class SignInTests
	{
		/// <summary>
		/// Matches the intro screen's header exactly as the screen dump prints it.
		/// </summary>
		const string Intro = "=== RegistrtaionLogin ===";

		static string NewEmail () => $"reader.{Guid.NewGuid ():N}@example.com";

		/// <summary>
		/// Throws if the server has no account for this device.
		/// </summary>
		static int DeviceAccount (Device device) =>
			Server.Trial.State ().GetProperty ("Devices").GetProperty (device.AndroidId).GetInt32 ();

		static int AccountId (string email)
		{
			foreach (var account in Server.Trial.State ().GetProperty ("Accounts").EnumerateArray ())
				if (account.GetProperty ("Email").GetString () == email)
					return account.GetProperty ("Id").GetInt32 ();
			// Zero when no account has the e-mail, which the NotEqual check below relies on.
			return 0;
		}

		[Fact]
		public void TheIntroOpensTheRegisterPageTheTwoSignInsAndQuits ()
		{
			using var device = new Device (Server.Trial);
			device.WaitFor (Intro);

			Assert.Contains ("webViewBrowser WebView http://app.welvevia.example/register", device.Do ("tap btnRegister"));
			// Closing the web page must leave no dialog open.
			Assert.DoesNotContain ("--- dialog ---", device.Do ("tap webTxtClose"));
			Assert.Contains (Intro, device.Do ("back"));
			Assert.Contains ("=== LoginIndividual ===", device.Do ("tap btnSignIn"));
			Assert.Contains (Intro, device.Do ("tap bttnBack"));
			Assert.Contains ("=== LoginSchool ===", device.Do ("tap btnSignInSchool"));
			Assert.Contains (Intro, device.Do ("tap btnBack"));
			// The guest button skips sign-in and opens the home screen.
			Assert.Contains ("=== home ===", device.Do ("tap btnGuest"));
		}

		[Fact]
		public void AnIndividualSignInWithANewEmailCreatesTheAccountAndOpensMain ()
		{
			var email = NewEmail ();
			using var device = new Device (Server.Trial);
			device.WaitFor (Intro);
			device.Do ("tap btnSignIn");
			Assert.Contains ("wbForgotPassword WebView http://app.welvevia.example/forgot-password", device.Do ("tap txtForgotPassword"));
			Assert.DoesNotContain ("--- dialog ---", device.Do ("tap tvCLose"));
			device.Do ("tap bttnBack");

			device.SignIn (email, "Story-Time9");

			Assert.NotEqual (0, AccountId (email));
			Assert.Equal (AccountId (email), DeviceAccount (device));
			Assert.Contains ("=== Main ===", device.Do ("wait 2"));
			// An individual account sees the Subscribe button in the menu.
			Assert.Contains ("subscribe_btn Button \"Subscribe\"", device.Do ("key menu"));
		}

		[Fact]
		public void TheIndividualSignInChecksItsFieldsAndShowsTheServersError ()
		{
			using var device = new Device (Server.Trial);
			device.WaitFor (Intro);
			device.Do ("tap btnSignIn");
			// Retypes all three fields, then dismisses the error dialog so the next call starts on
			// the form again.
			string Submit (string email, string confirm, string password)
			{
				device.Do ($"type txtEmail {email}");
				device.Do ($"type txtEmailConfirm {confirm}");
				device.Do ($"type txtPassword {password}");
				device.Do ("tap btnLogin");
				var screen = device.WaitFor ("--- dialog ---");
				device.Do ("dialog positive");
				return screen;
			}

			// An empty e-mail is reported as invalid before the mismatched confirmation is
			// checked.
			Assert.Contains ("message: Please enter a valid email address.", Submit ("", "a@c.example", ""));
			Assert.Contains ("message: The two email addresses do not match.", Submit ("a@b.example", "a@c.example", "x"));
			Assert.Contains ("message: Please enter a valid email address.", Submit ("not-an-email", "not-an-email", "x"));
			Assert.Contains ("message: Please enter your email address and password.", Submit ("teacher@maple.example", "teacher@maple.example", ""));
			// Only this case reaches the server; the earlier ones are caught on the form.
			Assert.Contains ("message: Invalid password, please try again.", Submit ("teacher@maple.example", "teacher@maple.example", "wrong"));
			Assert.Contains ("=== LoginIndividual ===", device.Screen);
		}

		[Fact]
		public void ASchoolSignInPicksTheSchoolChecksTheIdAndOpensMainWithoutSubscribing ()
		{
			using var device = new Device (Server.Trial);
			device.WaitFor (Intro);
			device.Do ("tap btnSignInSchool");
			Assert.Contains ("webview WebView http://app.welvevia.example/help", device.Do ("tap textTermsOfUse"));
			device.Do ("tap txtCloseDialog");

			// United States is row 0 of the country list and Canada row 1.
			Assert.Contains ("[1] Canada", device.Do ("tap btnCountry"));
			Assert.Contains ("btnCountry Button \"United States\"", device.Do ("pick lstItems 0"));
			device.Do ("tap btnState");
			// The state list loads from the server, so it gets up to 10 s.
			device.WaitFor ("[1] Texas", 10);
			device.Do ("pick lstItems 1");
			device.Do ("tap btnSchool");
			Assert.Contains ("[0] Oak Ridge Middle School | Austin", device.WaitFor ("Oak Ridge", 10));
			// Picking a school relabels the submit button.
			Assert.Contains ("btnSubmit Button \"Sign in\"", device.Do ("pick lstItems 0"));

			// A random id has no account, which produces the error; after dismissing it, only the
			// id is changed.
			device.Do ($"type txtId nobody{Guid.NewGuid ():N}");
			device.Do ("type txtPassword oak456");
			Assert.Contains ("message: No account exists for this User ID!", device.Do ("tap btnSubmit"));
			device.Do ("dialog positive");
			device.Do ("type txtId class5");
			device.Do ("tap btnSubmit");
			device.WaitFor ("=== Main ===");

			// The device is tied to the account of class5 at the school's domain.
			Assert.Equal (AccountId ("class5@oakridge.example"), DeviceAccount (device));
			// School accounts get no Subscribe button.
			Assert.Contains ("subscribe_btn Button gone", device.Do ("key menu"));
		}

		[Fact]
		public void SchoolSearchFiltersAsYouTypeIgnoringCaseAndMatchesASchoolsArea ()
		{
			using var device = new Device (Server.Trial);
			device.WaitFor (Intro);
			device.Do ("tap btnSignInSchool");
			device.Do ("tap btnCountry");
			// Filtering ignores case, and clearing the text brings the whole list back.
			Assert.Contains ("1 rows\n  [0] Canada", device.Do ("type txtListSearch cAN"));
			Assert.Contains ("0 rows", device.Do ("type txtListSearch xyz"));
			Assert.Contains ("[1] Canada", device.Do ("type txtListSearch"));
			device.Do ("pick lstItems 0");

			device.Do ("tap btnState");
			device.WaitFor ("[1] Texas", 10);
			Assert.Contains ("1 rows\n  [0] Texas", device.Do ("type txtListSearch TEX"));
			// The filtered list's first row is the one picked.
			device.Do ("type txtListSearch cal");
			device.Do ("pick lstItems 0");

			device.Do ("tap btnSchool");
			device.WaitFor ("Sunnyvale", 10);
			// A school matches on its area as well as on its name.
			Assert.Contains ("1 rows\n  [0] Sunnyvale Primary | Fresno", device.Do ("type txtListSearch fres"));
			Assert.Contains ("1 rows\n  [0] Maple Elementary School | San Jose", device.Do ("type txtListSearch maple"));
			// Clearing the search shows both schools of the state again.
			Assert.Contains ("2 rows", device.Do ("type txtListSearch"));
		}
	}
}
