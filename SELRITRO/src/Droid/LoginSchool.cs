/*
 * A school login screen: the user picks a country, then a state, then a school, each in a separate
 * SchoolSearch activity, and then submits an ID and password. Every search is started with the
 * typed credentials and the choices made so far as intent extras. OnResume reads those values back
 * from this activity's Intent, fills in the buttons and reveals the next step, while ResetInput
 * hides every step after a changed choice. Submit first checks that an enrollment exists, then
 * hands the login to RegistrationLoginHelpers, whose two handlers either show an error or save the
 * user locally, broadcast a login message and open Main.
 */
using System;
using System.Text;
using Android.App;
using Android.Content;
using Android.Content.PM;
using Android.Graphics;
using Android.OS;
using Android.Runtime;
using Android.Views;
using Android.Webkit;
using Android.Widget;
using Android.Support.V4.Content;
using SELRITRO.Core;
using SELRITRO.Core.Models;
using SELRITRO.Droid.DAL;

namespace SELRITRO.Droid
{
	[Activity(Theme = "@style/Theme.SELRITRO", ScreenOrientation = ScreenOrientation.Portrait)]
	public class LoginSchool : AppReceiverActivity
	{
		/// <summary>
		/// Chooses how much of the country, state and school cascade ResetInput clears: Country and
		/// All clear everything, State clears the state and school steps, and School clears only
		/// the school step. The submit button is hidden in every case.
		/// </summary>
		enum Reset
		{
			All,
			Country,
			State,
			School
		};

		WelveVia _app;

		TextView _txtId;
		TextView _txtPassword;

		Button _btnCountry;
		Button _btnState;
		Button _btnSchool;
		Button _btnSubmit;

		string _country;
		string _region;

		/// <summary>
		/// Read from the "School" extra in OnResume; it stays null until a school is picked, which
		/// keeps submit hidden and makes a submit attempt show the missing-input alert.
		/// </summary>
		SELRITRO.Droid.DAL.SchoolItem _school;
		AlertDialog _webviewDialog;

		RegistrationLoginHelpers _loginHelper;
		ProgressDialog _progress;

		protected override void OnCreate(Bundle bundle)
		{
			base.OnCreate(bundle);
			Window.SetFormat(Format.Rgba8888);
			Window.AddFlags(WindowManagerFlags.Dither);
			SetContentView(Resource.Layout.LoginSchool);

			_app = (WelveVia)Application;

			_txtId = FindViewById<TextView>(Resource.Id.txtId);
			_txtPassword = FindViewById<TextView>(Resource.Id.txtPassword);

			_btnCountry = FindViewById<Button>(Resource.Id.btnCountry);
			_btnState = FindViewById<Button>(Resource.Id.btnState);
			_btnSchool = FindViewById<Button>(Resource.Id.btnSchool);
			_btnSubmit = FindViewById<Button>(Resource.Id.btnSubmit);

			ImageView btnBack = FindViewById<ImageView>(Resource.Id.btnBack);
			FindViewById<TextView>(Resource.Id.textTermsOfUse).Click += (sender, e) => { ShowDialog(3); };
			if (btnBack != null)
				btnBack.Click += (sender, e) => { StartActivity(typeof(RegistrtaionLogin)); };


			// The search opens only when the country list is loaded and does not hold exactly one
			// entry; with a single country, OnResume fills it in automatically.
			_btnCountry.Click += async (sender, e) =>
			{
				await _app.CheckOnlineStatus(this);
				if (_app.Countries != null && _app.Countries.Count != 1)
				{
					ResetInput(Reset.State);
		
					var searchActivity = new Intent(this, typeof(SchoolSearch));
					// The ID and trimmed password go with every search because OnResume overwrites
					// both text fields from the intent extras.
					searchActivity.PutExtra("ID", _txtId.Text);
					searchActivity.PutExtra("Password", _txtPassword.Text.Trim());
					searchActivity.PutExtra("Title", "Country");
					StartActivity(searchActivity);
				}
			};

			_btnState.Click += async (sender, e) =>
			{

				await _app.CheckOnlineStatus(this);
				// A new state invalidates only the school choice, so the current country is kept
				// and forwarded.
				ResetInput(Reset.School);

				var searchActivity = new Intent(this, typeof(SchoolSearch));
				searchActivity.PutExtra("ID", _txtId.Text);
				searchActivity.PutExtra("Password", _txtPassword.Text.Trim());
				searchActivity.PutExtra("Title", "State");
				searchActivity.PutExtra("Country", _country);
				StartActivity(searchActivity);
			};

			_btnSchool.Click += async (sender, e) =>
			{
				await _app.CheckOnlineStatus(this);
				var searchActivity = new Intent(this, typeof(SchoolSearch));
				searchActivity.PutExtra("ID", _txtId.Text);
				searchActivity.PutExtra("Password", _txtPassword.Text.Trim());
				searchActivity.PutExtra("Title", "School");
				searchActivity.PutExtra("Country", _country);
				searchActivity.PutExtra("State", _region);
				StartActivity(searchActivity);
			};

			_btnSubmit.Click += async (sender, e) =>
			{
				await _app.CheckOnlineStatus(this);
				var schoolItem = SchoolConverter.ConvertToSchool(_school);

				// The field itself is trimmed, so the password stored later in
				// ShowMainScreenHandler matches the one sent to Login.
				_txtPassword.Text = _txtPassword.Text.Trim();
				if (string.IsNullOrEmpty(_txtId.Text) || string.IsNullOrEmpty(_txtPassword.Text) || _school == null)
				{
					this.Alert(Resources.GetString(Resource.String.error_login_null));
					return;
				}

				// The existence check runs first so an unknown ID gets its own message; the login
				// address comes from the school item combined with the ID.
				bool enrollmentExists = await _app.Services.UserExists(schoolItem, _txtId.Text);

				if (enrollmentExists)
				{
					_progress.Show();
					_loginHelper.Login(schoolItem.Email(_txtId.Text), _txtPassword.Text.Trim());
				}
				else
				{
					this.Alert("No account exists for this User ID!");
				}
			};

			// The progress dialog is created once and hidden straight away, so submit only calls
			// Show and both handlers call Hide.
			_loginHelper = new RegistrationLoginHelpers(_app.Services, Resources.GetString(Resource.String.e_service_anonymous_password));
			_progress = ProgressDialog.Show(this, "Processing", "Please Wait...", false);
			_progress.Hide();

			_loginHelper.ShowErrorMessageHandler += (sender, s) =>
			{
				_progress.Hide();
				this.Alert(s);
			};

			// On success the stored record for this user id is reused if one exists, or a new one
			// is created. It is then overwritten with the server's fields and the entered
			// credentials. LogoffUsers runs before UpdateUser, so the IsLoggedIn flag set here is
			// written last.
			_loginHelper.ShowMainScreenHandler += async (sender, user) =>
			{
				var schoolItem = SchoolConverter.ConvertToSchool(_school);
				SELRITRO.Droid.DAL.User oldUser = await _app.Data.GetUser(user.Id);

				if (oldUser == null)
					oldUser = new SELRITRO.Droid.DAL.User();

				SELRITRO.Droid.DAL.User newUser = oldUser;
				newUser.Id = user.Id;
				newUser.Email = schoolItem.Email(_txtId.Text);
				newUser.Password = _txtPassword.Text;
				newUser.Expiration = user.Expiration;
				newUser.State = (int)user.State;
				newUser.ReceiveNewsletter = false;
				newUser.IsLoggedIn = true;
				newUser.LastUpdated = DateTime.Now;
				newUser.IsSchool = true;
				newUser.StudentBookmarks = user.StudentBookmarks;

				await _app.Data.LogoffUsers();
				await _app.Data.UpdateUser(newUser);

				_app.Init(newUser);
				await _app.Refresh();
				_progress.Hide();
				_progress.Dispose();

				// Other receivers are told a login happened; Finish then removes this screen so
				// Back from Main does not return to it.
				var intent = new Intent("com.welvevia.application-message");
				intent.PutExtra("message", "login");
				LocalBroadcastManager.GetInstance(this).SendBroadcast(intent);
				StartActivity(typeof(Main));
				Finish();
			};
		}

		protected override void OnResume()
		{
			base.OnResume();
			// Everything is cleared first and then rebuilt from the extras in cascade order. For
			// example, with Country set, State empty and School null, the country label is filled
			// and the state button shows, while the school and submit buttons stay hidden.
			ResetInput(Reset.Country);
			_txtId.Text = Intent.GetStringExtra("ID");
			_txtPassword.Text = Intent.GetStringExtra("Password");

			_country = Intent.GetStringExtra("Country");
			_region = Intent.GetStringExtra("State");
			_school = (SELRITRO.Droid.DAL.SchoolItem)Intent.GetParcelableExtra("School");

			// With exactly one country, it is selected even when no Country extra was passed.
			if (_app.Countries.Count == 1)
			{
				_btnCountry.Text = _app.Countries[0].Country;
				_country = _app.Countries[0].Country;
				_btnState.Visibility = ViewStates.Visible;
			}

			if (!String.IsNullOrEmpty(_country))
			{
				_btnCountry.Text = _country;
				_btnState.Visibility = ViewStates.Visible;
			}

			if (!String.IsNullOrEmpty(_region))
			{
				_btnState.Text = _region;
				_btnSchool.Visibility = ViewStates.Visible;
			}

			if (_school != null)
			{
				_btnSchool.Text = _school.School;
				_btnSubmit.Visibility = ViewStates.Visible;
			}
		}

		void ResetInput(Reset state)
		{
			if (state == Reset.Country)
			{
				_btnCountry.Text = GetString(Resource.String.login_btn_country);
				// Switching to All after the country label is reset lets the next two checks clear
				// the state and school steps as well.
				state = Reset.All;
			}

			if (state == Reset.All || state == Reset.State)
			{
				_btnState.Visibility = ViewStates.Gone;
				_btnState.Text = GetString(Resource.String.login_btn_state);
			}

			if (state == Reset.All || state == Reset.School)
			{
				_btnSchool.Visibility = ViewStates.Gone;
				_btnSchool.Text = GetString(Resource.String.login_btn_school);
			}

			_btnSubmit.Visibility = ViewStates.Gone;
		}

		protected override Dialog OnCreateDialog(int id, Bundle args)
		{
			switch (id)
			{
				// Id 3 is the terms-of-use dialog that is opened by tapping textTermsOfUse.
				case 3:
					{
						using (var alert = new AlertDialog.Builder(this))
						{
							using (var view = LayoutInflater.Inflate(Resource.Layout.TermsDialog, null))
							{
								using (var closeButton = view.FindViewById<TextView>(Resource.Id.txtCloseDialog))
								{
									// The close handler dismisses the dialog through
									// _webviewDialog, which is assigned below.
									closeButton.Click += OnCloseWebView;
								}

								using (var webView = view.FindViewById<WebView>(Resource.Id.webview))
								{
									webView.Settings.JavaScriptEnabled = true;
									webView.Settings.LoadWithOverviewMode = true;
									webView.LoadUrl(Resources.GetString(Resource.String.selritro_help_url));
								}

								alert.SetInverseBackgroundForced(true);
								alert.SetView(view);
								_webviewDialog = alert.Create();
							}
						}
						// The dialog is kept in _webviewDialog so OnCloseWebView can dismiss the
						// same instance.
						return _webviewDialog;
					}
			}
			return base.OnCreateDialog(id, args);
		}

		void OnCloseWebView(object sender, EventArgs eventArgs)
		{
			_webviewDialog.Dismiss();
		}
	}
}
