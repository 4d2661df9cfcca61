/*
 * Account screen that shows who is signed in, opens the Logout activity and shows a registration
 * web page in a dialog. OnCreate fills in the status text and wires up the buttons. The register
 * link calls ShowDialog(3). OnCreateDialog builds that dialog the first time this id is shown and
 * stores it in _webviewDialog. The "click here" text inside the dialog uses that field to dismiss
 * it.
 */
using System.Linq;
using Android.App;
using Android.Content.PM;
using Android.Graphics;
using Android.OS;
using Android.Views;
using Android.Webkit;
using Android.Widget;
using SlidingMenuSharp.App;
using SELRITRO.Core.Models;
using System.IO.Compression;
using System;
using System.IO;

namespace SELRITRO.Droid
{
	[Activity(Theme="@style/Theme.SELRITRO", ScreenOrientation = ScreenOrientation.Portrait)]
	public class RegistrationLogOut : AppActivity
	{
		protected override void OnCreate (Bundle bundle)
		{
			base.OnCreate (bundle);

			Window.SetFormat (Format.Rgba8888);
			Window.AddFlags (WindowManagerFlags.Dither);
			
			this.SetupMenu (Resource.Layout.RegistrationMenuLogout, SlidingMenu);
			var app = (WelveVia)Application;
			BindSharedUI ();

			var btnShowRegisterWeb = FindViewById<TextView> (Resource.Id.Textview_Browse_Register);
			var txtStatus = FindViewById<TextView> (Resource.Id.txtsubscriptionStatus);
			var btnLogout = FindViewById<Button> (Resource.Id.btn_Logout);

			// School accounts show only the part of the email before the first '@'. Other accounts
			// show the full email. First() always has an element, so an email with no '@' shows
			// unchanged.
			txtStatus.Text = app.User.IsSchool ? app.User.Email.Split (Convert.ToChar ("@")).First () : app.User.Email;

			btnLogout.Click += (sender, e) => {					
				StartActivity (typeof(Logout));
			};

			btnShowRegisterWeb.Click += (sender, e) => {
				// The id 3 must match the case handled in OnCreateDialog.
				ShowDialog (3);
			};

		}

		protected override Dialog OnCreateDialog (int id, Bundle args)
		{
			switch (id) {
			case 3:

				using (var registerDialog = new AlertDialog.Builder (this)) {
					using (var layout = LayoutInflater.Inflate (Resource.Layout.WebviewDialog, null)) {
						using (var clickHere = layout.FindViewById<TextView> (Resource.Id.txtClickHere)) {					
							// The click handler dismisses the dialog through _webviewDialog, which
							// is assigned further down, before any click can happen.
							clickHere.Click += OnCloseWebView;
						}
						using (var webview = layout.FindViewById<WebView> (Resource.Id.wvRegister)) {					
							// JavaScript is enabled for the registration page, and overview mode
							// zooms the page out to fit the dialog width.
							webview.Settings.JavaScriptEnabled = true;
							webview.Settings.LoadWithOverviewMode = true;
						
							// The page address is read from the RegisterWeb string resource.
							webview.LoadUrl (this.Resources.GetString (Resource.String.RegisterWeb));
						} 

						registerDialog.SetInverseBackgroundForced (true);
						registerDialog.SetView (layout);
						// Kept in a field so that OnCloseWebView can dismiss the same dialog
						// instance.
						_webviewDialog = registerDialog.Create ();
					}
				}

				return _webviewDialog;
			default:
				// Any other id falls through to the base implementation.
				return base.OnCreateDialog (id, args);
			}
		}

		/// <summary>
		/// Null until dialog 3 is first created.
		/// </summary>
		private AlertDialog _webviewDialog;

		private void OnCloseWebView (object sender, EventArgs eventArgs)
		{			
			_webviewDialog.Dismiss ();
		}

	}
}
