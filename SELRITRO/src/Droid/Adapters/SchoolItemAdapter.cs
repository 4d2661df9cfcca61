/*
 * Binds SchoolItem models to school_listitem rows that show the school name and its area.
 * AddSchools replaces the list and Clear empties it, and both trigger a redraw. A row is reused
 * whenever the recycled view is an ActivityView. Each school runs the bottom slide-in animation
 * only at its first display, and only if Scrolled is set at that moment.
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
    public class SchoolItemAdapter : BaseAdapter
    {
        readonly Context _context;
        readonly List<SchoolItem> _schools = new List<SchoolItem>();

        public SchoolItemAdapter(Context context)
        {
            _context = context;
        }

        public void AddSchools(IEnumerable<SchoolItem> schools)
        {
            _schools.Clear();
            _schools.AddRange(schools);

            NotifyDataSetChanged();
        }

        public void Clear()
        {
            _schools.Clear();

            NotifyDataSetChanged();
        }

        public bool Scrolled { get; set; }

        public override View GetView(int position, View convertView, ViewGroup parent)
        {
            var view = EnsureView(convertView);

            var school = _schools[position];

            // In this layout the school name goes into the view with id Country.
            using(TextView name = view.FindViewById<TextView>(Resource.Id.Country))
                name.Text = school.School;
            using (TextView area = view.FindViewById<TextView>(Resource.Id.Area))
                area.Text = school.Area;

            // First display marks the item consumed whether or not it animates.
            if (!school.Consumed) 
            {
                school.Consumed = true;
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
            return (convertView as ActivityView) ?? new ActivityView(Resource.Layout.school_listitem, _context);
        }

        public override Java.Lang.Object GetItem(int position)
        {
            // GetItem gives the school's StateOrProvince as a Java string, not the name shown in
            // the row.
            return new String(_schools[position].StateOrProvince);
        }

        public SchoolItem GetSchool(int position)
        {
            return _schools[position];
        }

        public override long GetItemId(int position)
        {
            // The id hashes School and DomainPart joined by @. For example "North" and "abc" give
            // "North@abc", so two schools with the same name but different DomainPart hash
            // different strings.
            return (_schools[position].School + "@" + _schools[position].DomainPart).GetHashCode();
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
                return _schools.Count;
            }
        }
    }
}
