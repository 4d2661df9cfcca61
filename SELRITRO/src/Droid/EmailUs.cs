/*
 * Shows a feedback form and sends its contents through App.Services.EmailUs. OnCreate builds the
 * layout and shared menu, fills the email field from the application's stored User when it is
 * empty, sets up the message box and attaches a click handler. The handler checks the input,
 * checks connectivity and shows a progress dialog while it awaits the service. On failure it shows
 * an alert, and on success it shows a toast and starts Main.
 */
using Android.App;
using Android.OS;
using Android.Widget;
using Android.Views;
using Android.Text;
using Android.Graphics;
using Android.Content;
using Android.Text.Method;
using Android.Views.InputMethods;
using SELRITRO.Core;
using SELRITRO.Droid.DAL;

namespace SELRITRO.Droid
{
	[Activity(Theme = "@style/Theme.SELRITRO", ScreenOrientation = Android.Content.PM.ScreenOrientation.Portrait)]
	public class EmailUs : AppActivity
	{
		private static readonly string LogTag = typeof (EmailUs).Name;

		protected override void OnCreate(Bundle bundle)
		{
			base.OnCreate(bundle);
			Window.SetFormat(Format.Rgba8888);
			Window.AddFlags(WindowManagerFlags.Dither);
			this.SetupMenu(Resource.Layout.EmailUs, SlidingMenu);
			BindSharedUI();

			// Captured by the click handler, whose service call sends this Id.
			User user = ((WelveVia)Application).User;

			using (var email = FindViewById<EditText>(Resource.Id.EmailAddress))
			using (var message = FindViewById<EditText>(Resource.Id.Message))
			using (var sendMessage = FindViewById<Button>(Resource.Id.btnSend))
			{
				if (string.IsNullOrEmpty(email.Text))
				{
					email.Text = user.Email;
				}

				// Single-line with Done as the IME action, so Enter ends the edit instead of
				// adding a newline, while SetLines(4) keeps the box four lines tall.
				message.InputType = InputTypes.ClassText | InputTypes.TextFlagCapSentences;
				message.SetSingleLine(true);
				message.SetLines(4);
				message.SetHorizontallyScrolling(true);
				message.ImeOptions = ImeAction.Done;

				sendMessage.Click += async (sender, args) =>
				{
					string emailAddress;
					string messageText;

					// The fields are looked up again here because the views from the outer using
					// block are disposed once OnCreate finishes.
					using (var emailField = FindViewById<EditText>(Resource.Id.EmailAddress))
					using (var messageField = FindViewById<EditText>(Resource.Id.Message))
					{
						if (string.IsNullOrEmpty(emailField.Text) || string.IsNullOrEmpty(messageField.Text))
						{
							this.Alert("Please provide your email address and a message.");
							return;
						}

						// An address that fails EmailValidator gets the same prompt as an empty
						// field.
						if (!EmailValidator.Validate(emailField.Text))
						{
							this.Alert("Please provide your email address and a message.");
							return;
						}

						emailAddress = emailField.Text;
						messageText = messageField.Text;
					}

					WelveVia app = (WelveVia) Application;

					// check network
					await app.CheckOnlineStatus(this);

					// Not cancelable by the user; both branches below hide it.
					ProgressDialog sendProgress = ProgressDialog.Show(this, "Processing", "Please Wait...", false);

					const string deviceModel = "Android";
					string appVersion = Resources.GetString(Resource.String.appVersion);

					// perform service call on background thread
					bool result = await app.Services.EmailUs(user.Id, emailAddress, messageText, appVersion, deviceModel, null);
					if(!result)
					{
						sendProgress.Hide();
						this.Alert("There was an error while sending your email, please try again later.");
					}
					else
					{
						// dismiss popup
						sendProgress.Hide();

						// show toast
						Toast.MakeText(ApplicationContext, "Feedback sent. Thank you!", ToastLength.Long).Show();

						// navigate back to home page
						StartActivity(typeof(Main));
					}
				};
			}
		}
	}

}
