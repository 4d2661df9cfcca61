/*
 * Binds Station models to the group_listitem layout and puts each station's name into its
 * GroupName text view. The constructor loads the initial stations and logs their count at debug
 * level. AddStations replaces the stations and Clear empties them, each notifying the list. A row
 * is reused when the recycled view is an ActivityView. A station slides in from the bottom only on
 * its first display, and only while Scrolled is true.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Android.Content;
using Android.Graphics;
using Android.OS;
using Android.Util;
using Android.Views;
using Android.Views.Animations;
using Android.Widget;
using Java.Lang;
using String = Java.Lang.String;
using SELRITRO.Core.Models;

namespace SELRITRO.Droid.Adapters
{
    public class StationItemAdapter : BaseAdapter
    {
        readonly Context _context;
        readonly List<Station> _stations = new List<Station>();

        public StationItemAdapter(Context context, IEnumerable<Station> stations)
        {
            _context = context;
            _stations.AddRange(stations);
            // The logged count comes from the passed sequence, not from _stations.
            Log.Debug("StationItemAdapter", "Stations: {0}", stations.Count());
        }

        public void AddStations(IEnumerable<Station> stations)
        {
            _stations.Clear();
            _stations.AddRange(stations);

            NotifyDataSetChanged();
        }

        public void Clear()
        {
            _stations.Clear();

            NotifyDataSetChanged();
        }

        public bool Scrolled { get; set; }

        public override View GetView(int position, View convertView, ViewGroup parent)
        {
            var view = EnsureView(convertView);

            var station = _stations[position];

            // The row layout is shared with the group list, so the station name goes into
            // GroupName.
            using(TextView name = view.FindViewById<TextView>(Resource.Id.GroupName))
                name.Text = station.Name;
            // Consumed is set on first display whether or not the animation runs.
            if (!station.Consumed) 
            {
                station.Consumed = true;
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
            // Id is formatted with invariant culture so the Java string does not change with the
            // device locale.
            return new String(_stations[position].Id.ToString(System.Globalization.CultureInfo.InvariantCulture));
        }

        public Station GetStation(int position)
        {
            return _stations[position];
        }

        public override long GetItemId(int position)
        {
            // The row id is the hash of Id, widened to long.
            return _stations[position].Id.GetHashCode();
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
                return _stations.Count;
            }
        }
    }
}
