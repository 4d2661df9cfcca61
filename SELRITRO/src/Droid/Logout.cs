/*
 * Logs the device out once the user re-enters their password. The logout button first checks
 * online status. It then calls UpdateUser with the stored email and the typed password while a
 * progress dialog shows. Only a reply message containing "success" or "current" leads to
 * DoDeviceLogout. Any other reply closes the dialog and shows an invalid-password alert.
 */
using System;
using Android.App;
using Android.Content.PM;
using Android.Graphics;
using Android.OS;
using Android.Views;
using Android.Widget;
using SlidingMenuSharp.App;
using SELRITRO.Core.Models;

namespace SELRITRO.Droid
{
	[Activity (Theme="@style/Theme.SELRITRO", ScreenOrientation = ScreenOrientation.Portrait)]
	public class Logout : AppActivity
	{
		protected override void OnCreate (Bundle bundle)
		{
			base.OnCreate (bundle);
			Window.SetFormat (Format.Rgba8888);
			Window.AddFlags (WindowManagerFlags.Dither);
			
			this.SetupMenu (Resource.Layout.LogoutControls, SlidingMenu);

			var app = (WelveVia)Application;
			Button btnMyLibrary = FindViewById<Button> (Resource.Id.LibraryButton);
			Button btnLogout = FindViewById<Button> (Resource.Id.SaveButton);

			TextView txtPassword = FindViewById<TextView> (Resource.Id.logoutEditText3);

			btnMyLibrary.Click += (sender, e) => {
				StartActivity (typeof(Main));
			};

			btnLogout.Click += async (sender, e) => {

				// An empty password is rejected locally and never reaches the server.
				if (!string.IsNullOrEmpty (txtPassword.Text)) {
					//check to see if the user has an active network connection and the WelveVia servers are accessible
					await app.CheckOnlineStatus (this);

					ProgressDialog loadingDialog = ProgressDialog.Show (this, "Processing", "Please Wait...", false);                    
					User aUser = await app.Services.UpdateUser (app.User.Email, txtPassword.Text, null);
					// Lower-casing makes the match case-insensitive. Example: a reply of "Update
					// SUCCESSFUL" passes the first test.
					if (aUser.Message.ToLowerInvariant ().Contains ("success") || aUser.Message.ToLowerInvariant().Contains("current")) {
						// The still-open dialog is handed over to DoDeviceLogout, which becomes
						// responsible for closing it.
						this.DoDeviceLogout(loadingDialog);

					} else {
						loadingDialog.Hide ();
						loadingDialog.Dispose ();

						this.Alert(Resource.String.InvalidPassword);
					} 
				} else {
					this.Alert(Resource.String.PasswordRequired);
				}

			};
		}
	}
}
