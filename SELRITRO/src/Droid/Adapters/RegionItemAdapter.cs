/*
 * Binds RegionItem models to the same country_listitem layout used for countries and writes the
 * StateOrProvince into its CountryCode text view. AddRegions replaces the contents and Clear
 * empties them, each notifying the list. Recycled ActivityView rows are reused. A region plays the
 * bottom slide-in only the first time it is drawn, and only while Scrolled is true.
 */
using System;
using System.Collections.Generic;
using Android.Content;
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
    public class RegionItemAdapter : BaseAdapter
    {
        readonly Context _context;
        readonly List<RegionItem> _regions = new List<RegionItem>();

        public RegionItemAdapter(Context context)
        {
            _context = context;
        }

        public void AddRegions(IEnumerable<RegionItem> regions)
        {
            _regions.Clear();
            _regions.AddRange(regions);

            NotifyDataSetChanged();
        }

        public void Clear()
        {
            _regions.Clear();

            NotifyDataSetChanged();
        }

        public bool Scrolled { get; set; }

        public override View GetView(int position, View convertView, ViewGroup parent)
        {
            var view = EnsureView(convertView);

            var region = _regions[position];

            // The layout is shared with the country list, which is why the region name goes into
            // the CountryCode id.
            using(TextView name = view.FindViewById<TextView>(Resource.Id.CountryCode))
                name.Text = region.StateOrProvince;

            // Consumed is set on first display even when there is no animation, so later redraws
            // never animate this region.
            if (!region.Consumed) 
            {
                region.Consumed = true;
                if (Scrolled) 
                {
                    var animation = AnimationUtils.MakeInChildBottomAnimation (_context);
                    view.StartAnimation (animation);
                } 
            }
            return view;
        }

        ActivityView EnsureView(View convertView)
        {
            return (convertView as ActivityView) ?? new ActivityView(Resource.Layout.country_listitem, _context);
        }

        public override Java.Lang.Object GetItem(int position)
        {
            return new String(_regions[position].StateOrProvince);
        }

        public RegionItem GetRegion(int position)
        {
            return _regions[position];
        }

        public override long GetItemId(int position)
        {
            // Country and StateOrProvince are joined with a slash before hashing so the pairs stay
            // apart: "AB" with "C" gives "AB/C" and "A" with "BC" gives "A/BC". Equal pairs still
            // share an id.
            return (_regions[position].Country + "/" + _regions[position].StateOrProvince).GetHashCode();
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
                return _regions.Count;
            }
        }
    }
}
