using Android.App;
using Android.Content.PM;
using Android.OS;
using Android.Views;
using Android.Widget;
using Android.Graphics;
using SlidingMenuSharp;


namespace SELRITRO.Droid
{
	[Activity (Theme = "@style/Theme.SELRITRO", ScreenOrientation = ScreenOrientation.Portrait)]						
	public class StoryDetails : AppActivity
	{		
        WelveVia _app;

        /// <summary>
        /// Enables / disables the slider based on the report
        /// of the network state. The method is called from an event.
        /// </summary>
        public void ChangeNetworkState(bool isConnected)
        {
            try
            {
                // Sliding is gated on the connection state; the catch swallows any failure, so a
                // call before the menu exists leaves sliding unchanged until the next event or
                // OnCreate.
                SlidingMenu.IsSlidingEnabled = isConnected;
            }
            catch // if the slider is not ready
            {
            }
        }
    
        

        //We need to override the hardware menu key so it controls the slide menu and not the older
        //android menu mechanism
        public override bool OnKeyUp(Keycode keyCode, KeyEvent e)
        {
            if (keyCode == Keycode.Menu)
            {                
                // Offline, the menu key shows the notice instead of opening the menu, and the key
                // is still consumed so the older options menu never appears.
                if (_app.IsConnected)
                    SlidingMenu.Toggle();
                else
                    OfflineToast();
                return true;
            }
            else
            {
                // Every other key keeps its default handling.
                return base.OnKeyUp(keyCode, e);
            }
        }


        /// <summary>
        /// This method overrides the default back button behavior, whioch
        /// is to kill the activity.
        /// </summary>
        public override void OnBackPressed()
        {
            // Offline, back navigation is blocked so the user stays on this screen and only sees
            // the notice.
            if (_app.IsConnected)
            {
                // default back button behavior (kills activity)
                base.OnBackPressed(); 
            }
            else
            {
                OfflineToast();
            }
        }


        public void OfflineToast()
        {
            Toast.MakeText(this, "A network connection is required to " +
                "access this feature. Please check your connection and try again.", 
                ToastLength.Long).Show();
        }


        /// <summary>
        /// Overriden method for handling incomming intents / parameters
        /// </summary>
		protected override void OnCreate (Bundle bundle)
		{
			base.OnCreate (bundle);
            // The application object holds the connection state read by the key and back handlers,
            // so it must be set before any input arrives.
            _app = Application as WelveVia; // get a reference to the application

            // The following code attempts to remove dithering that causes the background to not be purely solid black on some Android devices
            Window.SetFormat(Android.Graphics.Format.Rgba8888);
            // The pixel format and dither flag are set before the menu and views are built.
            Window.AddFlags(WindowManagerFlags.Dither);                        
            
            // Add the menu to the page
            this.SetupMenu(Resource.Layout.StoryDetails, SlidingMenu);
            // The shared UI is bound after the menu is attached so it can refer to the menu.
            BindSharedUI();
            
            // Each extra is read by key; a missing key yields null, which shows as an empty field,
            // except Lexile, which hides its row.
            string name = Intent.GetStringExtra ("Name");
            string author = Intent.GetStringExtra ("Author");
            string narrator = Intent.GetStringExtra ("Narrator");
            string publisher = Intent.GetStringExtra ("Publisher");
            string age = Intent.GetStringExtra ("Age");
            string grade = Intent.GetStringExtra ("Grade");
            string fiction = Intent.GetStringExtra ("Fiction");
            string language = Intent.GetStringExtra ("Language");
            string lexile = Intent.GetStringExtra ("Lexile");
            string ATOS = Intent.GetStringExtra ("ATOS");
            string ARPoints = Intent.GetStringExtra ("ARPoints");
            string duration = Intent.GetStringExtra ("FormattedDuration");

            // Set the text for each point in the layout        
            using (TextView name_view = FindViewById<TextView> (Resource.Id.name))
            {
                name_view.Text = name;
            }
            using (TextView author_view = FindViewById<TextView> (Resource.Id.author))
            {
                author_view.Text = author;
            }
            using (TextView narrator_view = FindViewById<TextView> (Resource.Id.narrator))
            {
                narrator_view.Text = narrator;
            }
            using (TextView publisher_view = FindViewById<TextView> (Resource.Id.publisher))
            {
                publisher_view.Text = publisher;
            }
            using (TextView age_view = FindViewById<TextView> (Resource.Id.age))
            {
                age_view.Text = age;
            }
            using (TextView grade_view = FindViewById<TextView> (Resource.Id.grade))
            {
                grade_view.Text = grade;
            }
            using (TextView fiction_view = FindViewById<TextView> (Resource.Id.fiction))
            {
                fiction_view.Text = fiction;
            }
            using (TextView language_view = FindViewById<TextView> (Resource.Id.language))
            {
                language_view.Text = language;
            }
            using (TextView lexile_view = FindViewById<TextView> (Resource.Id.lexile))
            {
                // if blank, remove / hide line
                if (!string.IsNullOrEmpty(lexile))
                {
                    lexile_view.Text = lexile;
                }
                else
                {
                    // When Lexile is null or empty, the row and its label are both hidden, and the
                    // stripe colours of the age, grade and fiction rows are reassigned so the
                    // remaining rows still alternate.
                    using (TableRow lexile_row = FindViewById<TableRow> (Resource.Id.lexile_row))
                    {
                        lexile_row.Visibility = ViewStates.Gone;
                    }
                    using (TextView lexile_label = FindViewById<TextView> (Resource.Id.lexile_label))
                    {
                        lexile_label.Visibility = ViewStates.Gone;
                    }
                    // change the row colors
                    using (TableRow age_row = FindViewById<TableRow> (Resource.Id.age_row))
                    {
                        age_row.SetBackgroundColor(Color.Transparent);
                    }
                    using (TableRow grade_row = FindViewById<TableRow> (Resource.Id.grade_row))
                    {
                        grade_row.SetBackgroundColor(Resources.GetColor(Resource.Color.story_detail_row));
                    }
                    using (TableRow fiction_row = FindViewById<TableRow> (Resource.Id.fiction_row))
                    {
                        fiction_row.SetBackgroundColor(Color.Transparent);
                    }
                }
            }
            using (TextView ATOS_view = FindViewById<TextView> (Resource.Id.ATOS))
            {
                ATOS_view.Text = ATOS;
            }
            using (TextView ar_points_view = FindViewById<TextView> (Resource.Id.ar_points))
            {
                ar_points_view.Text = ARPoints;
            }
            using (TextView duration_view = FindViewById<TextView> (Resource.Id.duration))
            {
                duration_view.Text = duration;
            }

            // if not connected to the internet, disable the sliding function
            if (!_app.IsConnected)
            {
                SlidingMenu.IsSlidingEnabled = false;
            }
		}
	}
}
