/*
 * Calls the sign-in logic in-process: Services.LoginOrCreateNew and UserExists against
 * Server.Trial, and RegistrationLoginHelpers.Login against a local HttpListener whose replies each
 * case sets. Outcome turns Login's two event callbacks into one awaited string, so every case
 * compares a single value.
 */
using System;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading.Tasks;
using SELRITRO.Core;
using SELRITRO.Core.Models;
using Xunit;

namespace SELRITRO.Tests
{
	// The rules the sign-in jobs rest on, called in-process: Services.LoginOrCreateNew against the
	// server stand-in, RegistrationLoginHelpers.Login on the replies the service may give, and the
	// school e-mail that UserExists asks about.
	public class SignInRulesTests
	{
		/// <summary>
		/// A random device id per test keeps the server's device-to-account records from mixing
		/// between tests.
		/// </summary>
		static Services NewDevice () => new Services ("rules-" + Guid.NewGuid ().ToString ("N").Substring (0, 12));

		static async Task<string> Outcome (Services services, string email, string password)
		{
			// RunContinuationsAsynchronously keeps the awaiting test off the event handler's
			// thread, and TrySetResult keeps only the first outcome if both events fire.
			var done = new TaskCompletionSource<string> (TaskCreationOptions.RunContinuationsAsynchronously);
			var helper = new RegistrationLoginHelpers (services, "Invalid credentials.");
			helper.ShowErrorMessageHandler += (s, message) => done.TrySetResult ("error: " + message);
			helper.ShowMainScreenHandler += (s, user) => done.TrySetResult ("main: " + user.Email);
			helper.Login (email, password);
			// WaitAsync fails with a TimeoutException if neither event fires within 30 s.
			return await done.Task.WaitAsync (TimeSpan.FromSeconds (30));
		}

		[Fact]
		public async Task LoginOrCreateNewCreatesAnUnknownAccountSignsInAndReturnsAWrongPasswordsError ()
		{
			var email = $"rules.{Guid.NewGuid ():N}@example.com";
			var services = NewDevice ();
			Server.Trial.Direct ();

			// An unknown e-mail creates the account, and the server ties this device's id to it.
			var created = await services.LoginOrCreateNew (email, "First-Pass1");
			Assert.Equal (email, created.Email);
			Assert.Equal (created.Id, Server.Trial.State ().GetProperty ("Devices").GetProperty (Services.UDID).GetInt32 ());

			Assert.Equal (created.Id, (await services.LoginOrCreateNew (email, "First-Pass1")).Id);
			// A wrong password comes back as a User with result error and a message, not as an
			// exception.
			var wrong = await services.LoginOrCreateNew (email, "Other-Pass2");
			Assert.Equal ("error", wrong.Result);
			Assert.Equal ("Invalid password, please try again.", wrong.Message);

			Assert.Equal ("main: " + email, await Outcome (services, email, "First-Pass1"));
			Assert.Equal ("error: Invalid password, please try again.", await Outcome (services, email, "Other-Pass2"));
		}

		[Fact]
		public async Task LoginShowsTheMessageOfEachErrorReplyAndMainOtherwise ()
		{
			string update = null, load = null;
			// Binding to port 0 picks a free port, which is released at once for the HttpListener
			// to take.
			var port = ((Func<int>)(() => { var l = new TcpListener (IPAddress.Loopback, 0); l.Start (); var p = ((IPEndPoint)l.LocalEndpoint).Port; l.Stop (); return p; })) ();
			using var listener = new HttpListener ();
			listener.Prefixes.Add ($"http://+:{port}/");
			listener.Start ();
			_ = Task.Run (async () => {
				while (listener.IsListening) {
					var context = await listener.GetContextAsync ();
					var path = context.Request.Url.AbsolutePath;
					// Answers the update page with update, the user-loading page with load, and
					// any other path with a bare user 7; Replies sets both before each login.
					var body = Encoding.UTF8.GetBytes (path == "/UpdateSELRITROAccount.php" ? update : path == "/LoadUserFromID.php" ? load : "<user id=\"7\"/>");
					context.Response.OutputStream.Write (body);
					context.Response.Close ();
				}
			});
			// Every WebRequest that uses the default proxy is sent to the listener, which answers
			// by path alone.
			WebRequest.DefaultWebProxy = new WebProxy ($"http://127.0.0.1:{port}", true);
			var services = NewDevice ();
			async Task<string> Replies (string e6, string e3)
			{
				update = e6;
				load = e3;
				return await Outcome (services, "a@b.example", "pw");
			}

			const string Success = "<user id=\"7\" result=\"success\" message=\"success\"/>";
			// A successful update followed by a user with an e-mail opens main.
			Assert.Equal ("main: a@b.example", await Replies (Success, "<user id=\"7\" email=\"a@b.example\"/>"));
			Assert.Equal ("error: Invalid password, please try again.", await Replies ("<user result=\"error\" message=\"Invalid password, please try again.\"/>", null));
			// A no-change result is also shown as an error with its message.
			Assert.Equal ("error: Nothing was changed.", await Replies ("<user result=\"no change\" message=\"Nothing was changed.\"/>", null));
			// The loaded user's error attribute becomes its message and is shown, even though the
			// update succeeded.
			Assert.Equal ("error: Account locked", await Replies (Success, "<user id=\"7\" email=\"a@b.example\" error=\"Account locked\"/>"));
			Assert.Equal ("error: A server error occurred.", await Replies (Success, "<user id=\"7\" email=\"a@b.example\" message=\"A server error occurred.\"/>"));
			// A reply without a result is replaced by the account it names.
			Assert.Equal ("error: Please try again later.", await Replies ("<user id=\"7\"/>", "<user id=\"7\" result=\"error\" message=\"Please try again later.\"/>"));
		}

		[Fact]
		public async Task ASchoolIdIsCheckedAtTheSchoolsDomainWithOrWithoutItsLeadingAt ()
		{
			var services = NewDevice ();
			Server.Trial.Direct ();

			// The school's domain matches with or without a leading @; class6 is unknown there,
			// and class5 is unknown at the other school.
			Assert.True (await services.UserExists (new SchoolItem { DomainPart = "oakridge.example" }, "class5"));
			Assert.True (await services.UserExists (new SchoolItem { DomainPart = "@oakridge.example" }, "class5"));
			Assert.False (await services.UserExists (new SchoolItem { DomainPart = "@oakridge.example" }, "class6"));
			Assert.False (await services.UserExists (new SchoolItem { DomainPart = "maple.example" }, "class5"));
		}
	}
}
