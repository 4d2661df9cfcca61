/*
 * Shows one of three pickable lists (countries, states or schools), chosen by the "Title" extra,
 * lets the user narrow it by typing, and on a tap starts LoginSchool with the chosen values.
 * OnCreate only wires the search box, item click and back button handlers. OnResume reads the
 * extras, installs the adapter that matches the mode and loads its data, either from the
 * application's Countries list or, after an online check, from the service calls. Both handlers
 * cast the list adapter with the same switch on _title, so they rely on OnResume having installed
 * the matching adapter type. The loaded _regions and _schools lists stay unfiltered and are the
 * source each filter pass starts from.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using Android.App;
using Android.Content;
using Android.Graphics;
using Android.OS;
using Android.Runtime;
using Android.Text;
using Android.Util;
using Android.Views;
using Android.Widget;
using Newtonsoft.Json;
using SELRITRO.Core;
using SELRITRO.Droid.Adapters;
using SELRITRO.Core.Models;

namespace SELRITRO.Droid
{
    /// <summary>
    /// StateHidden keeps the soft keyboard closed when the screen opens, even though a search box
    /// is present.
    /// </summary>
    [Activity(Theme = "@style/Theme.SELRITRO", ScreenOrientation = Android.Content.PM.ScreenOrientation.Portrait, WindowSoftInputMode = SoftInput.StateHidden)]
    public class SchoolSearch : AppReceiverActivity
    {
        private WelveVia _app;
        private TextView _txtListSearch;
        private ListView _lstItems;
        /// <summary>
        /// Mode selector read from the "Title" extra: "Country" and "State" are matched exactly,
        /// and any other value, including null, means the school list.
        /// </summary>
        private string _title;
        /// <summary>
        /// ID and Password are not used here; they are passed on unchanged to LoginSchool.
        /// </summary>
        private string _id;
        private string _password;

        /// <summary>
        /// Country and region are the query arguments for the region and school service calls.
        /// </summary>
        private string _country;
        private string _region;

        /// <summary>
        /// Full results from the service, kept so that each keystroke filters from the complete
        /// list; they stay null until loaded.
        /// </summary>
        private List<RegionItem> _regions;
        private List<SchoolItem> _schools;

        protected override void OnCreate(Bundle bundle)
        {
            base.OnCreate(bundle);
            Window.SetFormat(Format.Rgba8888);
            Window.AddFlags(WindowManagerFlags.Dither);
            SetContentView(Resource.Layout.SchoolSearch);
            _app = (WelveVia)Application;
            _txtListSearch = FindViewById<TextView>(Resource.Id.txtListSearch);
            _lstItems = FindViewById<ListView>(Resource.Id.lstItems);
            ImageView btnBack = FindViewById<ImageView>(Resource.Id.btnBack);

            //* Add a listener for the list search txt box
            _txtListSearch.TextChanged += (sender, e) =>
            {
                // A wrong adapter type, a missing adapter or a list that was never loaded throws
                // here, and the catch emails the details instead of letting the handler fail.
                try
                {
                    // Both sides are lowered with the invariant culture, so "new" matches "New
                    // Zealand". An empty keyword hands the whole list back to the adapter.
                    string keyword = _txtListSearch.Text;
                    switch (_title)
                    {
                        case "Country":
                            var countries = (CountryItemAdapter)_lstItems.Adapter;
                            countries.AddCountries(!string.IsNullOrEmpty(keyword) ? _app.Countries.Where(c => c.Country.ToLowerInvariant().Contains(keyword.ToLowerInvariant())) : _app.Countries);
                            break;
                        case "State":
                            var regions = (RegionItemAdapter)_lstItems.Adapter;
                            regions.AddRegions(!string.IsNullOrEmpty(keyword) ? _regions.Where(r => r.StateOrProvince.ToLowerInvariant().Contains(keyword.ToLowerInvariant())) : _regions);
                            break;
                        default:
                            var schools = (SchoolItemAdapter)_lstItems.Adapter;
                            // A school matches if the keyword occurs in either its School name or
                            // its Area.
                            schools.AddSchools(!string.IsNullOrEmpty(keyword) ? _schools.Where(s => s.School.ToLowerInvariant().Contains(keyword.ToLowerInvariant()) || s.Area.ToLowerInvariant().Contains(keyword.ToLowerInvariant())) : _schools);
                            break;
                    }
                }
                catch (Exception ex)
                {
                    // Ignoring reference loops lets Json.NET serialize the exception object graph
                    // without throwing on cycles.
                    string message = string.Format("Title: {0}\n\nText: {1}\n\nException: {2}", _title, _txtListSearch.Text,
                        JsonConvert.SerializeObject(ex, Formatting.Indented, new JsonSerializerSettings() { ReferenceLoopHandling = ReferenceLoopHandling.Ignore }));
                    _app.EmailException(message);
                }
            };

            //* Add a listener for the user clicking on an item in the list
            _lstItems.ItemClick += (sender, args) =>
            {
                // Every branch carries the ID and Password forward, plus whatever of Country,
                // State and School the current mode knows.
                Intent intent = new Intent(this, typeof(LoginSchool));
                intent.PutExtra("ID", _id);
                intent.PutExtra("Password", _password);
                switch (_title)
                {
                    case "Country":
                        var countryAdapter = (CountryItemAdapter)_lstItems.Adapter;
                        // The position is resolved through the adapter, not through
                        // _app.Countries, because the visible list may be filtered.
                        intent.PutExtra("Country", countryAdapter.GetCountry(args.Position).Country);
                        break;
                    case "State":
                        var regionAdapter = (RegionItemAdapter)_lstItems.Adapter;
                        var region = regionAdapter.GetRegion(args.Position);
                        intent.PutExtra("Country", region.Country);
                        intent.PutExtra("State", region.StateOrProvince);
                        break;
                    default:
                        var schoolAdapter = (SchoolItemAdapter)_lstItems.Adapter;
                        // The school item is converted through DAL.SchoolConverter, and the whole
                        // result is passed as the "School" extra alongside its country and state.
                        var school = DAL.SchoolConverter.ConvertToSchool(schoolAdapter.GetSchool(args.Position));
                        intent.PutExtra("Country", school.Country);
                        intent.PutExtra("State", school.StateOrProvince);
                        intent.PutExtra("School", school);
                        break;
                }
                StartActivity(intent);
            };

            // The layout may lack a back button, so the handler is only attached when the view
            // exists.
            if (btnBack != null)
                btnBack.Click += (sender, e) => { OnBackPressed(); };
        }

        /// <summary>
        /// This runs on every resume, so the extras are re-read and the adapter is rebuilt and
        /// reloaded each time the screen returns to the front.
        /// </summary>
        protected async override void OnResume()
        {
            base.OnResume();
            _id = Intent.GetStringExtra("ID");
            _password = Intent.GetStringExtra("Password");
            _title = Intent.GetStringExtra("Title");
            _country = Intent.GetStringExtra("Country");
            _region = Intent.GetStringExtra("State");

            // The using block disposes only the managed wrapper after the title text is set.
            using (var txtTitle = FindViewById<TextView>(Resource.Id.txtTitle))
                txtTitle.Text = _title;
            switch (_title)
            {
                case "Country":
                    _lstItems.Adapter = new CountryItemAdapter(this);
                    ((CountryItemAdapter)_lstItems.Adapter).AddCountries(_app.Countries);
                    break;
                case "State":
                    // When offline, the break leaves whatever adapter was already installed,
                    // possibly none, and _regions keeps its earlier value.
                    if (!await _app.CheckOnlineStatus(this))
                        break;
                    // The adapter is installed before the awaited load, so the list shows empty
                    // until the regions arrive.
                    _lstItems.Adapter = new RegionItemAdapter(this);
                    _regions = await _app.Services.Regions(_country);
                    ((RegionItemAdapter)_lstItems.Adapter).AddRegions(_regions);
                    break;
                default:
                    if (!await _app.CheckOnlineStatus(this))
                        break;
                    _lstItems.Adapter = new SchoolItemAdapter(this);
                    _schools = await _app.Services.Schools(_country, _region);
                    ((SchoolItemAdapter)_lstItems.Adapter).AddSchools(_schools);
                    break;
            }
        }

        /// <summary>
        /// The list view is disposed only when it has an adapter; the adapter is disposed first.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            base.Dispose(disposing);
            if (_lstItems != null && _lstItems.Adapter != null)
            {
                _lstItems.Adapter.Dispose();
                _lstItems.Dispose();
            }
        }
    }
}
