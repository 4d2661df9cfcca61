/*
 * Shuts the app down. It clears playback and student state on the application object, then
 * broadcasts "quit" so each LoginQuitReceiver registered on that action finishes its activity. It
 * then sends the user to the home screen and finishes itself.
 */
using Android.App;
using Android.Content;
using Android.OS;
using Android.Support.V4.Content;
using Android.Content.PM;
using SELRITRO.Droid.Services;

namespace SELRITRO.Droid
{

    /// <summary>
    /// NoHistory keeps this activity out of the back stack, so Back never returns to it.
    /// </summary>
    [Activity (Theme="@style/Theme.SELRITRO", LaunchMode = LaunchMode.SingleTop, NoHistory = true, ScreenOrientation = ScreenOrientation.Portrait, Icon="@drawable/icon")]
        public class QuitWelveVia : Activity
        {

            protected override void OnCreate (Bundle bundle)
            {
                base.OnCreate (bundle);
                
                var app = (WelveVia)Application;
                app.IsPlaying = false;
                app.PlayingStoryId = 0;
                app.StudentId = 0;            

                // Must match the action Main registers its LoginQuitReceiver for.
                var messageIntent = new Intent("com.welvevia.application-message");
                messageIntent.PutExtra("message", "quit");
                LocalBroadcastManager.GetInstance (this).SendBroadcast (messageIntent);

                // An ActionMain intent with the Home category opens the device launcher.
                Intent homeIntent = new Intent(Intent.ActionMain);
                homeIntent.AddCategory(Intent.CategoryHome);
                homeIntent.SetFlags(ActivityFlags.NewTask);
                StartActivity(homeIntent);
                // Finishing itself after launching the home screen leaves no screen of this
                // activity open.
                Finish();
            }
        }
    }
