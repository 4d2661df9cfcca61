/*
 * Feeds CountryItem models to an Android list and shows each country string in a country_listitem
 * row. Callers replace the whole list through AddCountries or empty it with Clear, and both tell
 * the list to redraw. GetView reuses recycled ActivityView rows. Each item's Consumed flag lets a
 * slide-in animation play at most once per item, and only while Scrolled is set.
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
    public class CountryItemAdapter : BaseAdapter
    {
        readonly Context _context;
        readonly List<CountryItem> _countries = new List<CountryItem>();

        public CountryItemAdapter(Context context)
        {
            _context = context;
        }

        public void AddCountries(IEnumerable<CountryItem> countries)
        {
            _countries.Clear();
            _countries.AddRange(countries);

            NotifyDataSetChanged();
        }

        public void Clear()
        {
            _countries.Clear();

            NotifyDataSetChanged();
        }

        public bool Scrolled { get; set; }

        public override View GetView(int position, View convertView, ViewGroup parent)
        {
            var view = EnsureView(convertView);

            var country = _countries[position];

            using(TextView name = view.FindViewById<TextView>(Resource.Id.CountryCode))
                name.Text = country.Country;

            // Consumed is set even when Scrolled is false, so an item first shown before scrolling
            // never animates later.
            if (!country.Consumed) 
            {
                country.Consumed = true;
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
            // With ViewTypeCount at 1 every row has the same layout, so any recycled ActivityView
            // can be refilled; any other view is replaced by a fresh inflation.
            return (convertView as ActivityView) ?? new ActivityView(Resource.Layout.country_listitem, _context);
        }

        public override Java.Lang.Object GetItem(int position)
        {
            return new String(_countries[position].Country);
        }

        public CountryItem GetCountry(int position)
        {
            return _countries[position];
        }

        public override long GetItemId(int position)
        {
            // Ids come from the hash of the country string, so two items with the same Country
            // share an id.
            return _countries[position].Country.GetHashCode();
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
                return _countries.Count;
            }
        }
    }
}
