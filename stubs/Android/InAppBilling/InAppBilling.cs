// Stand-in for the Xamarin.InAppBilling component: a billing service on a device with no paying store account, so purchases end in the error path.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Android.App;
using Android.Content;

namespace Xamarin.InAppBilling
{
	public static class ItemType
	{
		public const string Subscription = "subs";
	}

	public class Product
	{
		public string ProductId { get; set; }
		public string Type { get; set; }
		public string Price { get; set; }
		public string Title { get; set; }
		public string Description { get; set; }
	}

	public class Purchase
	{
		public string ProductId { get; set; }
		public string PurchaseToken { get; set; }
	}

	public class InAppBillingServiceConnection
	{
		public delegate void OnConnectedDelegate ();

		readonly Activity _activity;
		readonly string _publicKey;

		public InAppBillingServiceConnection (Activity activity, string publicKey)
		{
			_activity = activity;
			_publicKey = publicKey;
		}

		public event OnConnectedDelegate OnConnected;

		public InAppBillingHandler BillingHandler { get; private set; }

		// Binds to the billing service; OnConnected follows on the main looper.
		public void Connect ()
		{
			Android.OS.Looper.MainLooper.Post (() => {
				BillingHandler = new InAppBillingHandler (_activity, _publicKey);
				OnConnected?.Invoke ();
			});
		}

		public void Disconnect ()
		{
			BillingHandler = null;
		}
	}

	public class InAppBillingHandler
	{
		// Billing response codes of the store.
		const int ResultOk = 0;
		const int ResultBillingUnavailable = 3;

		// The store answers unpaid. Only a test's own call may set this to make purchases answer paid.
		public static bool AnswersPaid { get; set; }

		public delegate void OnProductPurchasedDelegate (int response, Purchase purchase, string purchaseData, string purchaseSignature);
		public delegate void OnProductPurchaseErrorDelegate (int responseCode, string sku);
		public delegate void OnPurchaseFailedValidationDelegate (Purchase purchase, string purchaseData, string purchaseSignature);
		public delegate void OnUserCanceledDelegate ();

		readonly Activity _activity;
		readonly string _publicKey;

		internal InAppBillingHandler (Activity activity, string publicKey)
		{
			_activity = activity;
			_publicKey = publicKey;
		}

		public event OnProductPurchasedDelegate OnProductPurchased;
		public event OnProductPurchaseErrorDelegate OnProductPurchasedError;
		public event OnPurchaseFailedValidationDelegate OnPurchaseFailedValidation;
		public event OnUserCanceledDelegate OnUserCanceled;

		// The store lists each asked-for product of that type.
		public Task<IList<Product>> QueryInventoryAsync (IList<string> skuList, string itemType)
		{
			IList<Product> products = skuList.Select (sku => new Product {
				ProductId = sku,
				Type = itemType,
				Title = sku,
				Description = sku,
				Price = string.Empty,
			}).ToList ();
			return Task.FromResult (products);
		}

		// Unpaid: the purchase ends in OnProductPurchasedError. Paid (test switch): OnProductPurchased
		// with unsigned purchase data, which the app's signature check then refuses.
		public void BuyProduct (Product product)
		{
			Android.OS.Looper.MainLooper.Post (() => {
				if (!AnswersPaid) {
					OnProductPurchasedError?.Invoke (ResultBillingUnavailable, product.ProductId);
					return;
				}
				var purchase = new Purchase {
					ProductId = product.ProductId,
					PurchaseToken = Guid.NewGuid ().ToString ("N"),
				};
				var data = System.Text.Json.JsonSerializer.Serialize (purchase,
					new System.Text.Json.JsonSerializerOptions { PropertyNamingPolicy = System.Text.Json.JsonNamingPolicy.CamelCase });
				OnProductPurchased?.Invoke (ResultOk, purchase, data, string.Empty);
			});
		}

		// The purchase flow never leaves the app here, so no result comes back to handle.
		public void HandleActivityResult (int requestCode, Result resultCode, Intent data) { }
	}

	public static class Resource
	{
		public static class String
		{
			public static int library_name;
		}
	}
}

namespace Xamarin.InAppBilling.Utilities
{
	public static class Security
	{
		// True only when signature is a valid SHA1withRSA signature of signedData under the
		// base64 X.509 public key; anything malformed is false.
		public static bool VerifyPurchase (string publicKey, string signedData, string signature)
		{
			if (string.IsNullOrEmpty (publicKey) || string.IsNullOrEmpty (signedData) || string.IsNullOrEmpty (signature))
				return false;
			try {
				using (var rsa = System.Security.Cryptography.RSA.Create ()) {
					rsa.ImportSubjectPublicKeyInfo (Convert.FromBase64String (publicKey), out _);
					return rsa.VerifyData (System.Text.Encoding.UTF8.GetBytes (signedData), Convert.FromBase64String (signature),
						System.Security.Cryptography.HashAlgorithmName.SHA1, System.Security.Cryptography.RSASignaturePadding.Pkcs1);
				}
			} catch (Exception) {
				return false;
			}
		}
	}
}
