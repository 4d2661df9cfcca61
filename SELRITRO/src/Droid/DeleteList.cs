/*
 * Extends the TitleList story screen with a settable integer DeletePosition property.
 */
using Android.OS;
using Android.Views;
using Android.Widget;
using Android.Content;
using Android.Runtime;
using SELRITRO.Droid.Adapters;
using SlidingMenuSharp.App;
using SlidingMenuSharp.Menu;

namespace SELRITRO.Droid
{
  public class DeleteList : TitleList
  {
    public int DeletePosition { get; set; }
  }
}
