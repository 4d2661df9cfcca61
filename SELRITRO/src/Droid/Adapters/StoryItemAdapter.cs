/*
 * Binds Story models to story_listitem rows that show a name, a description, an age/grade line and
 * a thumbnail loaded from a URL. Refresh replaces the list, AddStories extends it, Remove shrinks
 * it and Clear empties it, each followed by a redraw notification. StoryDeleteListItemAdapter
 * reuses the same protected list and context but inflates delete_listitem rows. In those rows the
 * delete icon reports its position to the owning DeleteList screen and opens the
 * WelveVia.DeleteBookmarkFavoritesDialog dialog. In both adapters a story slides in from the
 * bottom only the first time it is drawn, and only while Scrolled is set.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Threading.Tasks;
using Android.App;
using Android.Content;
using Android.Graphics;
using Android.OS;
using Android.Views;
using Android.Views.Animations;
using Android.Widget;
using Java.Lang;
using UrlImageViewHelper;
using String = Java.Lang.String;
using SELRITRO.Core.Models;
using Console = System.Console;

namespace SELRITRO.Droid.Adapters
{
    public class StoryItemAdapter : BaseAdapter
    {
        /// <summary>
        /// Protected so the delete subclass can cast it back to its DeleteList screen.
        /// </summary>
        protected readonly Context Context;
        readonly Handler _handler;
        readonly ConcurrentDictionary<string, Task<Bitmap>> _imageCache = new ConcurrentDictionary<string, Task<Bitmap>>();
        /// <summary>
        /// Protected so the subclass reads the same stories by position.
        /// </summary>
        protected readonly List<Story> Stories = new List<Story>();

        public StoryItemAdapter(Context context)
        {
            Context = context;
            _handler = new Handler(context.MainLooper);
        }

        public StoryItemAdapter(Context context, IEnumerable<Story> stories)
        {
            Context = context;
            _handler = new Handler(context.MainLooper);
            Stories.AddRange(stories);
        }

        public void Refresh(IEnumerable<Story> stories)
        {
            Stories.Clear();
            Stories.AddRange(stories);

            NotifyDataSetChanged();
        }

        /// <summary>
        /// Unlike Refresh, this appends, so existing stories and their Consumed state are kept.
        /// </summary>
        public void AddStories(IEnumerable<Story> stories)
        {
            Stories.AddRange(stories);

            NotifyDataSetChanged();
        }

        public void Remove(Story story)
        {
            // List.Remove drops only the first equal entry, and a story that is not in the list
            // leaves it unchanged.
            Stories.Remove(story);
            NotifyDataSetChanged();
        }

        public void Clear()
        {
            Stories.Clear();

            NotifyDataSetChanged();
        }

        public bool Scrolled { get; set; }

        public override View GetView(int position, View convertView, ViewGroup parent)
        {
            var view = EnsureView(convertView);

            Story story = Stories[position];

            using(TextView name = view.FindViewById<TextView>(Resource.Id.Name))
                name.Text = story.Name;
            using (TextView description = view.FindViewById<TextView>(Resource.Id.Description))
                description.Text = story.Description;

            System.Text.StringBuilder ageGrade = new System.Text.StringBuilder();
            // With Age "8" and Grade "3" both set the text is "8 / 3"; with only Grade it is "3";
            // otherwise Age is used alone, and it may itself be empty.
            if (!string.IsNullOrEmpty(story.Age) && !string.IsNullOrEmpty(story.Grade))
            {
                ageGrade.AppendFormat("{0} / {1}", story.Age, story.Grade);
            }
            else if(!string.IsNullOrEmpty(story.Grade))
            {
                ageGrade.Append(story.Grade);
            }
            else
            {
                ageGrade.Append(story.Age);
            }

            using(TextView ageGradeView = view.FindViewById<TextView>(Resource.Id.ageGrade))
                ageGradeView.Text = ageGrade.ToString();

            ImageView thumbnail = view.FindViewById<ImageView>(Resource.Id.Thumbnail);
            
            // The URL helper fills the ImageView from story.Thumbnail and uses the platform
            // report-image icon as the placeholder drawable.
            thumbnail.SetUrlDrawable(story.Thumbnail, Android.Resource.Drawable.IcMenuReportImage);

            // Consumed is set on first display even without animating, so a story animates at most
            // once.
            if (!story.Consumed)
            {
                story.Consumed = true;
                if (Scrolled)
                {
                    var animation = AnimationUtils.MakeInChildBottomAnimation(Context);
                    view.StartAnimation(animation);
                }
            }
            return view;
        }

        ActivityView EnsureView(View convertView)
        {
            return (convertView as ActivityView) ?? new ActivityView(Resource.Layout.story_listitem, Context);
        }

        public override Java.Lang.Object GetItem(int position)
        {
            // The Id is formatted with invariant culture so the Java string is the same in any
            // locale.
            return new String(Stories[position].Id.ToString(System.Globalization.CultureInfo.InvariantCulture));
        }

        public Story GetStory(int position)
        {
            return Stories[position];
        }

        public override long GetItemId(int position)
        {
            // The row id is the hash of the story's Id, widened to long.
            return Stories[position].Id.GetHashCode();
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
                return Stories.Count;
            }
        }
    }

    /// <summary>
    /// A delete-list variant that binds rows the same way as the base and adds a delete icon. Its
    /// context must be a DeleteList, which the constructor requires by its parameter type, so the
    /// casts in GetView hold.
    /// </summary>
    public class StoryDeleteListItemAdapter : StoryItemAdapter
    {
        public StoryDeleteListItemAdapter(DeleteList context, IEnumerable<Story> stories) : base (context, stories)
        {

        }

        public override View GetView(int position, View convertView, ViewGroup parent)
        {
            var view = EnsureView(convertView);

            var story = Stories[position];

            using (var name = view.FindViewById<TextView>(Resource.Id.Name))
                name.Text = story.Name;
            using (var description = view.FindViewById<TextView>(Resource.Id.Description))
                description.Text = story.Description;

            // Same age/grade rule as the base adapter: Age "8" with an empty Grade gives "8".
            System.Text.StringBuilder ageGrade = new System.Text.StringBuilder();
            if (!string.IsNullOrEmpty(story.Age) && !string.IsNullOrEmpty(story.Grade))
            {
                ageGrade.AppendFormat("{0} / {1}", story.Age, story.Grade);
            }
            else if (!string.IsNullOrEmpty(story.Grade))
            {
                ageGrade.Append(story.Grade);
            }
            else
            {
                ageGrade.Append(story.Age);
            }

            using (var ageGradeView = view.FindViewById<TextView>(Resource.Id.ageGrade))
                ageGradeView.Text = ageGrade.ToString();
            // The click captures this row's position and writes it to DeletePosition on the
            // DeleteList before ShowDialog is called.
            using (var deleteView = view.FindViewById<ImageView>(Resource.Id.DeleteImage))
                deleteView.Click += (sender, args) =>
                {
                    ((DeleteList) Context).DeletePosition = position;
                    ((DeleteList) Context).ShowDialog(WelveVia.DeleteBookmarkFavoritesDialog);
                };
            var thumbnail = view.FindViewById<ImageView>(Resource.Id.Thumbnail);
            thumbnail.SetUrlDrawable(story.Thumbnail, Android.Resource.Drawable.IcMenuReportImage);
            if (!story.Consumed)
            {
                story.Consumed = true;
                if (Scrolled)
                {
                    var animation = AnimationUtils.MakeInChildBottomAnimation(Context);
                    view.StartAnimation(animation);
                }
            }
            return view;
        }

        /// <summary>
        /// This method is separate from the base's private EnsureView, which this class cannot see,
        /// so rows here are inflated from delete_listitem.
        /// </summary>
        ActivityView EnsureView(View convertView)
        {
            return (convertView as ActivityView) ?? new ActivityView(Resource.Layout.delete_listitem, Context);
        }
    }
}
