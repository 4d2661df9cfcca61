/*
 * Shows the user's subscription status, lets them buy a subscription through in-app billing, and
 * registers a verified purchase with the app's backend service. OnCreate sets up the layout and
 * calls StartSetup, which connects to the billing service. Once connected, HandleOnConnected hooks
 * the purchase events and GetInventory fills the product list. OnActivityResult hands purchase
 * results to BillingHelper, which raises those events. Every purchase outcome ends by opening
 * another screen and finishing this activity.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Threading.Tasks;

using Android.App;
using Android.Content;
using Android.OS;
using Android.Runtime;
using Android.Support.V4.Content;
using Android.Util;
using Android.Views;
using Android.Widget;

using Xamarin.InAppBilling;
using Xamarin.InAppBilling.Utilities;

using SlidingMenuSharp.App;

using SELRITRO.PCL;
using SELRITRO.Core.Models;
using SELRITRO.Droid.Adapters;

namespace SELRITRO.Droid
{
	[Activity(ScreenOrientation=Android.Content.PM.ScreenOrientation.Portrait,
	          Theme = "@style/Theme.SELRITRO")]
	public class Subscribe : AppActivity
	{
		/// <summary>
      	/// The _log tag
      	/// </summary>
		static readonly string LogTag = typeof(Subscribe).Name;

		/// <summary>
		/// Set from the Application in OnCreate and shared as static state; OnResume and the
		/// billing handlers rely on OnCreate having set it first.
		/// </summary>
		static WelveVia _app;
		public int RcRequest = 10001;

		/// <summary>
		/// Null until GetInventory gets a non-null query result.
		/// </summary>
		static IList<Product> _products = null;
		/// <summary>
		/// Stays null until HandleOnConnected runs; ServiceConnection is created in StartSetup.
		/// </summary>
		public InAppBillingHandler BillingHelper;
		public InAppBillingServiceConnection ServiceConnection;

		#region Android Activity Methods
		protected async override void OnCreate(Bundle bundle)
		{
			_app = (WelveVia)this.Application;
			base.OnCreate(bundle);
			bool online = await _app.CheckOnlineStatus(this);

			// Create your application here
			this.Window.SetFormat (Android.Graphics.Format.Translucent);
			this.Window.AddFlags (Android.Views.WindowManagerFlags.KeepScreenOn);
			this.SetupMenu(Resource.Layout.Subscribe, this.SlidingMenu);
			this.BindSharedUI ();

			// Billing setup starts after the layout is in place, because GetInventory later looks
			// up the product list view in it.
			this.StartSetup ();
		}

		protected override void OnDestroy ()
		{
			// Null when the activity is destroyed before StartSetup ran.
			if (ServiceConnection != null)
				ServiceConnection.Disconnect ();

			base.OnDestroy ();
		}

		protected async override void OnResume()
		{
			base.OnResume ();

			bool online = await _app.CheckOnlineStatus(this);
			
			TextView lblStatus = null;
			TextView lblExpiration = null;
			LinearLayout plhExpiration = null;

			try
			{
				lblStatus = this.FindViewById<TextView> (Resource.Id.status);
				lblExpiration = this.FindViewById<TextView> (Resource.Id.expiration);
				plhExpiration = this.FindViewById<LinearLayout> (Resource.Id.plh_subscribe_expiration);

				// State is stored as an int, and GetHashCode on an int-based enum returns its
				// underlying value, so this compares with Canceled's number. Any state other than
				// Canceled is shown as active.
				if (_app.User.State != UserState.Canceled.GetHashCode())
				{
					plhExpiration.Visibility = ViewStates.Visible;
					lblStatus.Text = this.Resources.GetString(Resource.String.ProfileSubscriptionActive);
					// The label and the date are joined with no separator, the date in
					// month/day/two-digit-year form.
					lblExpiration.Text = string.Format("{0}{1}",
						this.Resources.GetString(Resource.String.ProfileDateExpired),
						_app.User.Expiration.ToString("MM/dd/yy"));
				}
				else if (_app.User.State == UserState.Canceled.GetHashCode())
				{
					plhExpiration.Visibility = ViewStates.Visible;
					lblStatus.Text = this.Resources.GetString(Resource.String.ProfileSubscriptionCanceled);
					lblExpiration.Text = string.Format("{0}{1}",
						this.Resources.GetString (Resource.String.ProfileDateCanceled),
						_app.User.Expiration.ToString("MM/dd/yy"));
				}
			}
			finally
			{
				// Only the managed wrappers are disposed; the views themselves stay in the layout.
				if (lblStatus != null)
					lblStatus.Dispose();
				if (lblExpiration != null)
					lblExpiration.Dispose();
				if (plhExpiration != null)
					plhExpiration.Dispose();
			}
		}

		public void StartSetup()
		{
			this.ServiceConnection = new InAppBillingServiceConnection (this, _app.Base64EncodedPublicKey);
			this.ServiceConnection.OnConnected += HandleOnConnected;
			this.ServiceConnection.Connect ();
		}

		async void HandleOnConnected()
		{
			// The handler is only available after the connection is made, which is why events are
			// hooked here and not in StartSetup.
			this.BillingHelper = this.ServiceConnection.BillingHandler;
			this.BillingHelper.OnProductPurchased += BillingHelper_OnProductPurchased;
			this.BillingHelper.OnProductPurchasedError += BillingHelper_OnProductPurchasedError;
			this.BillingHelper.OnPurchaseFailedValidation += BillingHelper_OnPurchaseFailedValidation;
			this.BillingHelper.OnUserCanceled += BillingHelper_OnUserCanceled;

			await this.GetInventory ();
		}

		async Task GetInventory()
		{
			// Asks for subscription details for every product id the app knows; only products the
			// store returns become list items. A null result leaves the current list as it is.
			IList<Xamarin.InAppBilling.Product> purchases = await this.BillingHelper.QueryInventoryAsync (_app.Products.Select (p => p.Id).ToList (), ItemType.Subscription);
			if (purchases != null) 
			{
				_products = purchases.Select (p => new Product(p)).ToList();

				ListView vwProductList = this.FindViewById<ListView> (Resource.Id.listProducts);
				vwProductList.Adapter = new SELRITRO.Droid.Adapters.ProductItemAdapter (this, _products);
			}
		}

		protected override void OnActivityResult (int requestCode, Result resultCode, Intent data)
		{
			// Lets the handler finish the purchase flow and raise one of the events hooked in
			// HandleOnConnected.
			this.BillingHelper.HandleActivityResult (requestCode, resultCode, data);
		}

		/// <summary>
		/// A canceled purchase just returns to Main.
		/// </summary>
		void BillingHelper_OnUserCanceled ()
		{
			this.StartActivity (typeof(Main));
			this.Finish ();
		}

		void BillingHelper_OnPurchaseFailedValidation (Purchase purchase, string purchaseData, string purchaseSignature)
		{
			Toast.MakeText (this.ApplicationContext, "There was an error while processing your payment.", ToastLength.Long).Show ();

			this.StartActivity (typeof(Main));
			this.Finish ();
		}

		void BillingHelper_OnProductPurchasedError (int responseCode, string sku)
		{
			Toast.MakeText (this.ApplicationContext, "There was an error while processing your payment.", ToastLength.Long).Show ();

			this.StartActivity (typeof(Main));
			this.Finish ();
		}

		async void BillingHelper_OnProductPurchased (int response,
			Purchase purchase,
			string purchaseData,
			string purchaseSignature)
		{
			Log.Debug (LogTag, string.Format ("Purchase finished: {0}, purchase: {1}", response, purchase));
		
			// Checks the purchase signature against the app's public key before any call to the
			// service; a failed check shows the error toast at the end.
			if (Security.VerifyPurchase (_app.Base64EncodedPublicKey, purchaseData, purchaseSignature))
			{
				/**
				https://developer.android.com/google/play/licensing/license-response-validation.html
				For your server-side code to store the license data securely, you need to encode the data to avoid any unintentional negative impacts with server-client systems.
				For example, if you use an XML server to communicate the license response, you need to prepend a CDATA tag to prevent any unescaped strings from altering your output structure. 
				You should base-64 encode the signed response data prior to prepending the data with the CDATA tag.

				Another option is to base-64 encode both data and signatureâ€”in this case, you should take care to use a process that has builtin boundaries in the signed data. 
				Prepending and appending a unique token are often sufficient.
				**/
				string cleanReceipt = purchaseData;
				string cleanSignature = purchaseSignature;

				byte[] rBytes = System.Text.Encoding.UTF8.GetBytes(purchaseData);
				byte[] sBytes = System.Text.Encoding.UTF8.GetBytes(purchaseSignature);

				// Both strings are base-64 encoded from their UTF-8 bytes, as the note above
				// suggests, so their content cannot alter the request's structure; for example
				// "abc" becomes "YWJj".
				cleanReceipt = Convert.ToBase64String(rBytes);
				cleanSignature = Convert.ToBase64String (sBytes);

				AndroidLicenseResopnse result = await _app.Services.AndroidActivateLicense(_app.User.Id, cleanReceipt, cleanSignature, purchase.PurchaseToken, purchase.ProductId, "3.0", null);
				// A non-empty record id means the service accepted the license. Otherwise its
				// error text, or a default message when that is empty, is shown and the user is
				// sent to EmailUs.
				if (!string.IsNullOrEmpty (result.LicenseRecordId))
				{
					// Here is where the magic begins...
					if (_app.Expired)
					{
						// Sent only within this process, carrying the message "subscribe" for any
						// receiver of this action.
						Intent local = new Intent ("com.welvevia.application-message");
						local.PutExtra ("message", "subscribe");
						LocalBroadcastManager.GetInstance (this).SendBroadcast (local);

						// update the license status
						User rUser = await _app.Services.GetUser (_app.User.Id);
						// The existing local record is reused when found, otherwise a new one is
						// made. Either way it is overwritten with the server copy and its password
						// is blanked.
						SELRITRO.Droid.DAL.User user = await _app.Data.GetUser (_app.User.Id);
						if (user == null)
							user = new DAL.User ();

						user.Id = rUser.Id;
						user.Email = rUser.Email;
						user.Password = string.Empty;
						user.Expiration = rUser.Expiration;
						user.State = (int)rUser.State;
						user.ReceiveNewsletter = false;
						user.IsLoggedIn = true;
						user.LastUpdated = DateTime.Now;
						user.IsSchool = false;

						// The logoff runs before the save, so the record written last keeps
						// IsLoggedIn set to true.
						await _app.Data.LogoffUsers ();
						await _app.Data.UpdateUser (user);
					}

					// Refresh runs for every accepted license, expired or not, before going back
					// to Main.
					await _app.Refresh ();

					this.StartActivity (typeof(Main));
					this.Finish ();
				}
				else
				{
					Toast.MakeText (this.ApplicationContext, 
						(string.IsNullOrEmpty (result.ErrorText) ? "Your subscription could not be processed by Welvevia at this time. Please email Welvevia by using the Email Us feature of this app." : result.ErrorText) 
						, ToastLength.Long).Show ();

					this.StartActivity (typeof(EmailUs));
					this.Finish ();
				}
			}
			else
			{
				Toast.MakeText (this.ApplicationContext, "There was an error while processing your payment.", ToastLength.Long).Show ();

				this.StartActivity (typeof(Main));
				this.Finish ();
			}
		}	
		#endregion
	}
}
