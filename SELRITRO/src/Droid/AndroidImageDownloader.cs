/*
 * The Android form of ImageDownloader decodes image streams into Bitmap objects with BitmapFactory
 * and builds its base with the argument 2.
 */
using SELRITRO.Core;
using System.IO;

namespace SELRITRO.Droid
{
    public class AndroidImageDownloader : ImageDownloader
    {
        public AndroidImageDownloader () : base(2)
        {
        }

        protected override object LoadImage(Stream stream)
        {
            return Android.Graphics.BitmapFactory.DecodeStream (stream);
        }
    }
}
