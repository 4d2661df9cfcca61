using System;
using Android.OS;
using Java.Interop;
using Java.Lang;

namespace SELRITRO.Droid.DAL
{
    public class Episode : Java.Lang.Object, IParcelable
    {
        public Episode()
        {
            
        }

        /// <summary>
        /// Android finds this through the static CREATOR field when it unparcels each episode
        /// inside a Story.
        /// </summary>
        [ExportField("CREATOR")]
        public static GenericParcelableCreator<Episode> GetCreator()
        {
            return Creator;
        }


        //We're going to use a Func now too.
        static readonly GenericParcelableCreator<Episode> Creator = new GenericParcelableCreator<Episode>((parcel) => new Episode(parcel));

        /// <summary>
        /// Reads an unbunded request from a Parcel
        /// </summary>
        /// <param name="parcel">Parcel to read the request from</param>
        public Episode(Parcel parcel)
        {
            //Order must match the write order exactly
            Id = parcel.ReadInt();
            AudioUrl = parcel.ReadString();
            int offset = parcel.ReadInt();
            // -1 stands for "no offset", because a parcel int cannot be null. Any value of -1 or
            // less reads back as null. For example, null is written as -1 and read back as null,
            // while 5 stays 5. So a real negative offset cannot make the round trip.
            Offset = offset <= -1 ? (int?)null : offset;
        }

        public int DescribeContents()
        {
            return 0;
        }

        /// <summary>
        /// Writes teh interbal values of this request to a parcel
        /// </summary>
        /// <param name="parcel">Parcel to write to</param>
        /// <param name="flags">Flags for writing. (Ignored in this sample)</param>
        public void WriteToParcel(Parcel dest, ParcelableWriteFlags flags)
        {
            //Order is arbitrary, just remember to keep it the same for other read methods.
            dest.WriteInt(Id);
            dest.WriteString(AudioUrl);
            // A null Offset is written as -1 so the reader can restore null.
            dest.WriteInt(Offset ?? -1);
        }

        public int Id { get; set; }
        public string AudioUrl { get; set; }
        public int? Offset { get; set; }
    }
}
