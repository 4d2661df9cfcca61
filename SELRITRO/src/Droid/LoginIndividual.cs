/*
 * Runs an Android sign-in screen for individual accounts. OnCreate wires the form to a
 * RegistrationLoginHelpers instance, which reports back through two events. On error, the handler
 * hides the shared progress dialog and shows an alert. On success, the handler copies the returned
 * user into local storage, reinitialises and refreshes the application, broadcasts a login message
 * and opens Main. The login button checks connectivity and validates input before calling Login,
 * and the forgot-password link opens a dialog hosting a web page.
 */
using System;
using System.Globalization;
using System.Text.RegularExpressions;
using Android.App;
using Android.Content;
using Android.OS;
using Android.Views;
using Android.Webkit;
using Android.Widget;
using SlidingMenuSharp;
using SELRITRO.Core;
using SELRITRO.Core.Models;
using User = SELRITRO.Droid.DAL.User;

namespace SELRITRO.Droid
{
	[Activity(Theme = "@style/Theme.SELRITRO",
		ScreenOrientation = Android.Content.PM.ScreenOrientation.Portrait)]
	public class LoginIndividual : AppReceiverActivity
	{
		/// <summary>
		/// Created in OnCreate before any handler is attached, because both helper events and the
		/// button click depend on it.
		/// </summary>
		RegistrationLoginHelpers _loginHelper;

		/// <summary>
		/// One progress dialog is shared by the login click and both helper events, which only show
		/// or hide it.
		/// </summary>
		ProgressDialog _progress;
		AlertDialog _webviewDialog;

		protected override void OnCreate (Bundle bundle)
		{
			base.OnCreate (bundle);

			Window.SetFormat (Android.Graphics.Format.Translucent);
			// The Secure flag keeps window content, including the typed password, out of
			// screenshots and the recent-apps preview.
			Window.AddFlags (WindowManagerFlags.Secure);

			SetContentView (Resource.Layout.LoginIndividual);

			var app = (WelveVia)Application;

			var rlContinueWithoutLoggin = FindViewById<RelativeLayout> (Resource.Id.rlContinueWithoutLoggin);
			var txtEmail = FindViewById<TextView> (Resource.Id.txtEmail);
			var txtEmailConfirm = FindViewById<TextView> (Resource.Id.txtEmailConfirm);
			var txtPassword = FindViewById<TextView> (Resource.Id.txtPassword);
			var forgotPassword = FindViewById<TextView> (Resource.Id.txtForgotPassword);
			var btnLogin = FindViewById<Button> (Resource.Id.btnLogin);
			var BackButton = FindViewById<ImageView>(Resource.Id.bttnBack);

			_loginHelper = new RegistrationLoginHelpers(app.Services, this.Resources.GetString(Resource.String.emailPasswordErrorMessage));

			// The dialog is built here and hidden at once, so later code only toggles its
			// visibility.
			_progress = ProgressDialog.Show(this, "Processing", "Please Wait...", false);
			_progress.Hide();

			_loginHelper.ShowErrorMessageHandler += (sender, s) => {
				_progress.Hide();

				var alert = new AlertDialog.Builder(this);
				alert.SetMessage(s);
				alert.SetCancelable(false);
				alert.SetPositiveButton("OK", delegate
				{
				});
				alert.Show();
			};

			// Server values overwrite any existing local record. The stored password is set to
			// empty, and the newsletter and school flags are forced to false.
			_loginHelper.ShowMainScreenHandler += async (sender, user) => 
			{
				var localUser = await app.Data.GetUser(user.Id);
				if (localUser == null) 
				{ 
					localUser = new User(); 
				}
				
				localUser.Id = user.Id;
				localUser.Email = user.Email;
				localUser.Password = string.Empty;
				localUser.Expiration = user.Expiration;
				localUser.State = (int)user.State;
				localUser.ReceiveNewsletter = false;
				localUser.IsLoggedIn = true;
				localUser.LastUpdated = DateTime.Now;
				localUser.IsSchool = false;
				localUser.StudentBookmarks = user.StudentBookmarks;

				// Other users are logged off first, so this user's record with IsLoggedIn set is
				// written after that step.
				await app.Data.LogoffUsers();
				await app.Data.UpdateUser(localUser);

				app.Init(localUser);

				await app.Refresh();
				
				_progress.Hide();
				// The dialog is dismissed and disposed only here, right before Finish; the error
				// path just hides it so it can be shown again.
				_progress.Dismiss();
				_progress.Dispose();

				// The local broadcast carries the "login" extra to in-process receivers before
				// this activity finishes.
				Intent intent = new Intent("com.welvevia.application-message");
				intent.PutExtra("message", "login");
				Android.Support.V4.Content.LocalBroadcastManager.GetInstance(this).SendBroadcast(intent);

				StartActivity (typeof(Main));
				Finish ();
			};

			if(BackButton != null)
				BackButton.Click += delegate {
					this.StartActivity(typeof(RegistrtaionLogin));
				};
			
			rlContinueWithoutLoggin.Visibility = ViewStates.Visible;
			forgotPassword.Click += (sender, e) =>
				ShowDialog (3);

			// An email ending in "@selritro.selritro" is not prefilled, but the stored password is
			// still copied.
			if (app.User != null) 
			{
				if(!app.User.Email.EndsWith("@selritro.selritro"))
				{
						txtEmail.Text = app.User.Email;
  				}
				txtPassword.Text = app.User.Password;
			}
			

			btnLogin.Click += async (sender, e) => {

					// When CheckOnlineStatus returns false, the click does nothing further here.
					if(await app.CheckOnlineStatus(this))
					{
				// The confirmation check runs only for a non-empty email. An empty email falls
				// through to the format check.
				if (!string.IsNullOrEmpty(txtEmail.Text) 
				       && !txtEmail.Text.Equals(txtEmailConfirm.Text))
				{
					var alert = new AlertDialog.Builder(this);
					alert.SetMessage(this.Resources.GetString(Resource.String.emailConfirmationMessage));
					alert.SetCancelable(false);
					alert.SetPositiveButton("OK", delegate
					{
					});
					alert.Show();
					return;
				}

				if (!EmailValidator.Validate(txtEmail.Text))
				{
					var alert = new AlertDialog.Builder(this);
					alert.SetMessage(this.Resources.GetString(Resource.String.emailFormatMessage));
					alert.SetCancelable(false);
					alert.SetPositiveButton("OK", delegate
					{
					});
					alert.Show();
					return;
				}
				
				// The password is trimmed for both the emptiness test and sending, so "  " counts
				// as empty.
				if (!string.IsNullOrEmpty(txtEmail.Text) && !string.IsNullOrEmpty(txtPassword.Text.Trim()))
				{
					_progress.Show();
					// The last argument is the current user's Id when the app reports a new
					// device, otherwise 0.
					_loginHelper.Login(txtEmail.Text, txtPassword.Text.Trim(), false, app.IsNewDevice ? app.User.Id : 0);
				} 
				else 
				{
					var alert = new AlertDialog.Builder (this);
					alert.SetMessage (this.Resources.GetString (Resource.String.emailPasswordErrorMessage));
					alert.SetCancelable (false);
					alert.SetPositiveButton ("OK", delegate {
					});
					alert.Show ();
				}
			}
			};
		}

		/// <summary>
		/// Id 3 comes from the forgot-password click. With Android's managed dialogs, this method
		/// is normally called only once per id, and the dialog is then reused.
		/// </summary>
		protected override Dialog OnCreateDialog(int id, Bundle args)
		{
			switch (id)
			{
				case 3:
					using (AlertDialog.Builder builder = new AlertDialog.Builder(this))
					using (var layout = LayoutInflater.Inflate (Resource.Layout.forgot_password_layout, null))
					{
						using (var close = layout.FindViewById<TextView> (Resource.Id.tvCLose))
						{
							// The handler reads _webviewDialog, which is assigned below, before
							// the dialog can be shown.
							close.Click += OnCloseWebView;
						}
						using (var webview = layout.FindViewById<WebView> (Resource.Id.wbForgotPassword))
						{
							webview.Settings.JavaScriptEnabled = true;
							webview.Settings.LoadWithOverviewMode = true;
							webview.LoadUrl (this.Resources.GetString (Resource.String.ForgotPasswordUrl));
						}
						
						builder.SetInverseBackgroundForced (true);
						builder.SetView (layout);
						_webviewDialog = builder.Create ();
					}
					return _webviewDialog;
			}
			return base.OnCreateDialog (id, args);
		}

		/// <summary>
		/// Dismiss hides the dialog while leaving it available for the next ShowDialog(3).
		/// </summary>
		void OnCloseWebView(object sender, EventArgs eventArgs)
		{
			_webviewDialog.Dismiss ();
		}
	}
}
