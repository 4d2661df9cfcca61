/*
 * Describes a store product as a set of settable text properties, and requires each implementation
 * to convert itself into the Xamarin.InAppBilling Product type.
 */
using System;
using Android.App;
using Android.Content;
using Android.Widget;
using Android.OS;
using Xamarin.InAppBilling;
using Xamarin.InAppBilling.Utilities;
using SELRITRO.Droid;

namespace SELRITRO.Droid
{
	public interface IProduct
	{
		string Title { get; set; }

		string Price { get; set; }

		string Type { get; set; }

		string Description { get; set; }

		string ProductId { get; set; }

		string ToString();

		Xamarin.InAppBilling.Product ToXamarinProduct();
	}
}
