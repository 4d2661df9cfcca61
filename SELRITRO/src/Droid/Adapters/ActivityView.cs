/*
 * A FrameLayout that inflates a given layout resource into itself when constructed, so list
 * adapters can use it as a row container and recognise their own recycled rows by type.
 */
using Android.Content;
using Android.Runtime;
using Android.Util;
using Android.Views;
using Android.Widget;
using Java.Lang;

namespace SELRITRO.Droid.Adapters
{
    public class ActivityView : FrameLayout
    {
        public ActivityView(int res, Context context) : base(context)
        {
            Initialize(res);
        }

        public ActivityView(int res, Context context, IAttributeSet attrs) : base(context, attrs)
        {
            Initialize(res);
        }

        public ActivityView(int res, Context context, IAttributeSet attrs, int defStyle) : base(context, attrs, defStyle)
        {
            Initialize(res);
        }

        void Initialize(int res)
        {
            // Passing this with true as the third argument makes the inflated layout's root a
            // child of the frame.
            var inflater = Context.GetSystemService(Context.LayoutInflaterService).JavaCast<LayoutInflater>();
            inflater.Inflate(res, this, true);
        }
    }
}
