/*
 * Collects advanced search criteria and hands them to SearchResults as a query string. OnCreate
 * binds the filter spinners to _app.SearchAttributes, and each spinner records its non-placeholder
 * choice in _searchOptions under its attribute name. When Search is tapped, AdvancedSearch turns
 * those options and the two Lexile fields into a "&key=value" string, checks the Lexile range, and
 * starts SearchResults with the "type", "term" and "advanced" extras.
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
using Android.Views;
using Android.Widget;

using SlidingMenuSharp;
using SlidingMenuSharp.App;

using SELRITRO.Core;

namespace SELRITRO.Droid
{
    [Activity(Theme = "@style/Theme.SELRITRO", ScreenOrientation = Android.Content.PM.ScreenOrientation.Portrait)]
    public class Search : AppActivity
    {
        WelveVia _app;
        TextView _advancedKeyword;
        Spinner _genre;
        Spinner _age;
        Spinner _grade;
        Spinner _duration;
        Spinner _author;
        Spinner _narrator;
        Spinner _publisher;
        TextView _lexileMin;
        TextView _lexileMax;

        /// <summary>
        /// Holds only real selections, keyed by the name passed to BindSpinner, for example
        /// "provider" for the publisher spinner; a placeholder pick removes the key.
        /// </summary>
        Dictionary<string, string> _searchOptions = new Dictionary<string, string>();

        protected override void OnCreate(Bundle bundle)
        {
            base.OnCreate(bundle);
            Window.SetFormat(Format.Rgba8888);
            Window.AddFlags(WindowManagerFlags.Dither);

            _app = (WelveVia)Application;

            // The layout is set inside this call, so every view lookup below must come after it.
            this.SetupMenu(Resource.Layout.Search, SlidingMenu);
            BindSharedUI();

            _advancedKeyword = FindViewById<TextView>(Resource.Id.advancedKeyword);
            _genre = FindViewById<Spinner>(Resource.Id.genre);
            _age = FindViewById<Spinner>(Resource.Id.age);
            _grade = FindViewById<Spinner>(Resource.Id.grade);
            _duration = FindViewById<Spinner>(Resource.Id.duration);
            _author = FindViewById<Spinner>(Resource.Id.author);
            _narrator = FindViewById<Spinner>(Resource.Id.narrator);
            _publisher = FindViewById<Spinner>(Resource.Id.publisher);
            _lexileMin = FindViewById<EditText>(Resource.Id.lexileMin);
            // The 0 to 2000 bounds match the maximum that AdvancedSearch enforces.
            _lexileMin.SetFilters(new IInputFilter[] { new MinMaxInputFilter(0, 2000) });
            _lexileMax = FindViewById<TextView>(Resource.Id.lexileMax);
            _lexileMax.SetFilters(new IInputFilter[] { new MinMaxInputFilter(0, 2000) });
            var btnSearch = FindViewById<Button>(Resource.Id.btnSearch);

            BindSpinner(_genre, "genre", "Genre");
            BindSpinner(_age, "age", "Age");
            BindSpinner(_grade, "grade", "Grade");
            BindSpinner(_duration, "duration", "Duration");
            BindSpinner(_author, "author", "Author");
            BindSpinner(_narrator, "narrator", "Narrator");
            // "provider" is both the attribute looked up and the query key sent for the Publisher
            // choice.
            BindSpinner(_publisher, "provider", "Publisher");

            btnSearch.Click += (sender, e) =>
            {
                AdvancedSearch();
            };
        }

        private void AdvancedSearch()
        {
            // build the advanced search string
            var advanced = new System.Text.StringBuilder();
            // Each non-empty option becomes "&key=escapedValue", for example genre "Sci Fi" gives
            // "&genre=Sci%20Fi"; the "duration" key alone is renamed to "dur".
            foreach (var option in _searchOptions)
            {
                if (!string.IsNullOrEmpty(option.Value))
                {
                    if (option.Key.Equals("duration"))
                        advanced.AppendFormat("&{0}={1}", "dur", Uri.EscapeDataString(option.Value));
                    else
                        advanced.AppendFormat("&{0}={1}", option.Key, Uri.EscapeDataString(option.Value));
                }
            }

            // A field that is empty or not a number fails TryParse, which leaves its nullable
            // value null and so omits that bound.
            int lexileMin, lexileMax;
            int? minLex = null, maxLex = null;
            if (int.TryParse(_lexileMin.Text, out lexileMin))
                minLex = lexileMin;
            if (int.TryParse(_lexileMax.Text, out lexileMax))
                maxLex = lexileMax;

            // Only when both bounds parse is the range checked; a single bound is appended without
            // any check.
            if (minLex.HasValue && maxLex.HasValue)
            {
                string adv = advanced.ToString();
                // If all fields are empty -- display error message
                if (string.IsNullOrEmpty(_advancedKeyword.Text) && string.IsNullOrEmpty(adv) &&
                    minLex.Value == 0 && maxLex.Value == 0)
                {
                    // All inputs empty and both Lexile values 0 counts as no search at all.
                    this.Alert(Resource.String.search_no_input);
                    return;
                }
                else if (maxLex.Value > 2000)
                {
                    this.Alert("To use Lexile search please input a maximum value of 2000.");
                    return;
                }
                else if (minLex.Value > maxLex.Value && maxLex.Value != 0)
                {
                    this.Alert("To use Lexile search the minimum value cannot be larger than the maximum.");
                    return;
                }
                else
                {
                    // A maximum of 0 means no upper bound: min 500 and max 0 gives
                    // "&lexile_min=500", while min 300 and max 800 gives
                    // "&lexile_min=300&lexile_max=800".
                    if (maxLex.Value > 0)
                        advanced.AppendFormat("&lexile_min={0}&lexile_max={1}", minLex.Value, maxLex.Value);
                    else
                        advanced.AppendFormat("&lexile_min={0}", minLex.Value);
                }
            }
            else if (minLex.HasValue)
                advanced.AppendFormat("&lexile_min={0}", minLex.Value);
            else if (maxLex.HasValue)
                advanced.AppendFormat("&lexile_max={0}", maxLex.Value);
            else
            {
                // Neither field parsed, so any leftover non-numeric text is cleared.
                _lexileMin.Text = "";
                _lexileMax.Text = "";
            }

            // Either the keyword or this string must be non-empty for a search to start.
            string searchOptions = advanced.ToString();

            // If either the keyword or the advanced search fields have input perform a search ...
            if (!string.IsNullOrEmpty(_advancedKeyword.Text) || !string.IsNullOrEmpty(searchOptions))
            {
                // Send the Advanced Search infomation to the server search page
                var intent = new Intent(this, typeof(SearchResults));
                // "type" marks the search as advanced for SearchResults; the keyword travels
                // separately from the option string.
                intent.PutExtra("type", "advanced");
                intent.PutExtra("term", _advancedKeyword.Text);
                intent.PutExtra("advanced", searchOptions);
                StartActivity(intent);
            }
            else
            {
                this.Alert(Resource.String.search_no_input);
            }
        }

        /// <summary>
        /// If no attribute matches the name, ignoring case, the spinner gets no adapter and never
        /// contributes an option.
        /// </summary>
        private void BindSpinner(Spinner spinner, string name, string title)
        {
            // populate the appropriate spinner with choices
            var attribute = _app.SearchAttributes.Attributes.FirstOrDefault(a => a.Name.Equals(name, StringComparison.CurrentCultureIgnoreCase));
            if (attribute != null)
            {
                // The title is put first as a placeholder item, so that position 0 means "no
                // filter".
                List<string> items = (new List<string>() { title }).Concat(attribute.Values).ToList();
                spinner.Adapter = new ArrayAdapter<string>(this, Resource.Layout.SpinnerItem, items);
                spinner.ItemSelected += (object sender, Spinner.ItemSelectedEventArgs args) =>
                {
                    Spinner currSpinner = (Spinner)sender;
                    string selectedItem = (string)currSpinner.GetItemAtPosition(args.Position);

                    // Choosing the placeholder removes the key; Remove on an absent key simply
                    // returns false.
                    if (title == selectedItem)
                    {
                        _searchOptions.Remove(name);
                    }
                    else
                    {
                        // This adds the key on the first choice and overwrites it on later ones,
                        // so each spinner keeps at most one entry.
                        if (!_searchOptions.ContainsKey(name))
                            _searchOptions.Add(name, selectedItem);
                        else
                            _searchOptions[name] = selectedItem;
                    }
                };
            }
        }
    }
}
