/*
 * Carries an episode's id, title, duration, audio URL and offset between Android activities by
 * writing them to a Parcel and reading them back. WriteToParcel and the Parcel constructor must
 * keep the same field order and types, because a Parcel is read sequentially. The static creator
 * rebuilds instances through that constructor.
 */
using System;
using Android.OS;
using Java.Interop;

namespace SELRITRO.Droid.DAL
{
    /// <summary>
    /// This is need to pass objects between activities
    /// </summary>
    public class ParcelableEpisode : Java.Lang.Object, IParcelable
    {
        /// <summary>
        /// ExportField publishes this method's result as the Java static field CREATOR, which
        /// Android requires on every IParcelable type.
        /// </summary>
        [ExportField("CREATOR")]
        public static GenericParcelableCreator<ParcelableEpisode> GetCreator() { return Creator; }
        private static readonly GenericParcelableCreator<ParcelableEpisode> Creator =
            new GenericParcelableCreator<ParcelableEpisode>(
                parcel => new ParcelableEpisode(parcel));

        public int Id { get; set; }
        public string Title { get; set; }
        public double Duration { get; set; }
        public string AudioUrl { get; set; }
        public string OffsetAsString { get; set; }
        public int? Offset { get; set; }
        public ParcelableEpisode()
        {
        }

        public ParcelableEpisode(Parcel parcel)
        {
            Id = parcel.ReadInt();
            Title = parcel.ReadString();
            Duration = parcel.ReadDouble();
            AudioUrl = parcel.ReadString();
            OffsetAsString = parcel.ReadString();
            var offset = parcel.ReadInt();
            // Values of -1 or less read back as null, which matches the -1 written for a missing
            // Offset.
            Offset = offset <= -1 ? null : (int?)offset;
        }

        public int DescribeContents()
        {
            return 0;
        }

        public void WriteToParcel(Parcel dest, ParcelableWriteFlags flags)
        {
            dest.WriteInt(Id);
            dest.WriteString(Title);
            dest.WriteDouble(Duration);
            dest.WriteString(AudioUrl);
            dest.WriteString(OffsetAsString);
            if (Offset.HasValue)
            {
                dest.WriteInt(Offset.Value);
            }
            else
            {
                // A Parcel int cannot hold null, so -1 marks an absent Offset.
                dest.WriteInt(-1);
            }
        }
    }
}
