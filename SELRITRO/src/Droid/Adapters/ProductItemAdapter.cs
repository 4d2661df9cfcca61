/*
 * Binds IProduct entries to subscribe_listitem rows that show a title and price, with a purchase
 * button on each row. The owning Subscribe screen supplies the Android context for inflating rows
 * and also the BillingHelper that the button calls. The constructor sets the product list,
 * AddProducts replaces it and Clear empties it, each followed by a redraw notification. Unlike the
 * other list adapters here, these rows have no first-display animation.
 */
using System;
using System.Collections.Generic;
using Android.Graphics;
using Android.OS;
using Android.Views;
using Android.Views.Animations;
using Android.Widget;
using Java.Lang;
using String = Java.Lang.String;
using SELRITRO.Core.Models;

namespace SELRITRO.Droid.Adapters
{
    public class ProductItemAdapter : BaseAdapter
    {
        /// <summary>
        /// Typed as Subscribe rather than Context so the purchase handler can reach its
        /// BillingHelper; it also serves as the Context when rows are inflated.
        /// </summary>
        readonly Subscribe _context;
        readonly List<IProduct> _products = new List<IProduct>();

        public ProductItemAdapter(Subscribe context, IEnumerable<IProduct> products)
        {
            _context = context;
            _products.AddRange(products);
        }

        public void AddProducts(IEnumerable<IProduct> products)
        {
            _products.Clear();
            _products.AddRange(products);

            NotifyDataSetChanged();
        }

        public void Clear()
        {
            _products.Clear();

            NotifyDataSetChanged();
        }

        public bool Scrolled { get; set; }

        public override View GetView(int position, View convertView, ViewGroup parent)
        {
            var view = EnsureView(convertView);
            var product = _products[position];

            using(TextView title = view.FindViewById<TextView>(Resource.Id.ProductTitle))
                title.Text = product.Title;
            using(TextView price = view.FindViewById<TextView>(Resource.Id.ProductPrice))
                price.Text = product.Price;
            // The handler captures this row's product and converts it with ToXamarinProduct before
            // handing it to BillingHelper.BuyProduct.
            using (Button purchase = view.FindViewById<Button>(Resource.Id.PurchaseButton))
                purchase.Click += (sender, args) => _context.BillingHelper.BuyProduct(product.ToXamarinProduct());

            return view;
        }

        ActivityView EnsureView(View convertView)
        {
            return (convertView as ActivityView) ?? new ActivityView(Resource.Layout.subscribe_listitem, _context);
        }

        public override Java.Lang.Object GetItem(int position)
        {
            return new String(_products[position].ProductId.ToString(System.Globalization.CultureInfo.InvariantCulture));
        }

        public IProduct GetProduct(int position)
        {
            return _products[position];
        }

        public override long GetItemId(int position)
        {
            // The row id is the hash of ProductId, widened to long.
            return _products[position].ProductId.GetHashCode();
        }

        public override bool HasStableIds
        {
            get
            {
                return true;
            }
        }

        public override int ViewTypeCount
        {
            get
            {
                return 1;
            }
        }

        public override int Count
        {
            get
            {
                return _products.Count;
            }
        }
    }
}
