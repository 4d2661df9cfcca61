/*
 * Binds StationGroup models to group_listitem rows and shows each group's name. The constructor
 * takes the initial groups, AddGroups replaces them all and Clear empties them, each notifying the
 * list. A row is recycled when the incoming view is an ActivityView. A group animates in from the
 * bottom only on its first display, and only if Scrolled is true at that moment.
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
    public class GroupItemAdapter : BaseAdapter
    {
        readonly Context _context;
        readonly List<StationGroup> _groups = new List<StationGroup>();

        public GroupItemAdapter(Context context, IEnumerable<StationGroup> groups)
        {
            _context = context;
            _groups.AddRange(groups);
        }

        public void AddGroups(IEnumerable<StationGroup> groups)
        {
            _groups.Clear();
            _groups.AddRange(groups);

            NotifyDataSetChanged();
        }

        public void Clear()
        {
            _groups.Clear();

            NotifyDataSetChanged();
        }

        public bool Scrolled { get; set; }

        public override View GetView(int position, View convertView, ViewGroup parent)
        {
            var view = EnsureView(convertView);

            var stationGroup = _groups[position];

            using(TextView name = view.FindViewById<TextView>(Resource.Id.GroupName))
                name.Text = stationGroup.Name;
            // The flag flips on first display whatever Scrolled is, so the animation can run at
            // most once per StationGroup object.
            if (!stationGroup.Consumed) 
            {
                stationGroup.Consumed = true;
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
            return (convertView as ActivityView) ?? new ActivityView(Resource.Layout.group_listitem, _context);
        }

        public override Java.Lang.Object GetItem(int position)
        {
            // BaseAdapter needs a Java object, so the Id is wrapped as a Java string formatted
            // with invariant culture, which gives the same text whatever the device locale.
            return new String(_groups[position].Id.ToString(System.Globalization.CultureInfo.InvariantCulture));
        }

        public StationGroup GetStationGroup(int position)
        {
            return _groups[position];
        }

        public override long GetItemId(int position)
        {
            // The row id is the hash of Id widened to long, and HasStableIds tells the list to
            // treat it as the same for a group across data changes.
            return _groups[position].Id.GetHashCode();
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
                return _groups.Count;
            }
        }
    }
}
