using System;
using System.Collections.Generic;
using System.ComponentModel;
using Android.OS;
using Java.Interop;
using Java.Lang;

namespace SELRITRO.Droid.DAL
{
    /// <summary>
    /// Story shares StoryConverter with ParcelableStory.
    /// </summary>
    [TypeConverter(typeof(StoryConverter))]
    public class Story : Java.Lang.Object, IParcelable
    {
        /// <summary>
        /// Key name kept as a public static string.
        /// </summary>
        public static string StoryType = "STORY_TYPE";

        public Story()
        {
            
        }

        /// <summary>
        /// The list starts out non-null so the reading constructor can Add to it straight away.
        /// WriteToParcel can also read Count without a null check.
        /// </summary>
        private List<Episode> _episodes = new List<Episode>();

        [ExportField("CREATOR")]
        public static GenericParcelableCreator<Story> GetCreator()
        {
            return Creator;
        }


        //We're going to use a Func now too.
        static readonly GenericParcelableCreator<Story> Creator = new GenericParcelableCreator<Story>((parcel) => new Story(parcel));

        /// <summary>
        /// Reads an unbunded request from a Parcel
        /// </summary>
        /// <param name="parcel">Parcel to read the request from</param>
        public Story(Parcel parcel)
        {
            //Order must match the write order exactly
            Id = parcel.ReadInt();
            // The reads follow the write order: Id, Name, Offset, Episode, AudioUrl, then the
            // episode count and the items.
            Name = parcel.ReadString();
            Offset = parcel.ReadInt();
            Episode = parcel.ReadInt();
            AudioUrl = parcel.ReadString();

            //Read the array into episodes. Note this may be null.
            int episodeCount = parcel.ReadInt();
            // A count of 0 leaves the list empty.
            for (int i = 0; i < episodeCount; i++)
            {
                // Each entry is rebuilt through the Episode CREATOR, found with this class loader.
                Episodes.Add((Episode)parcel.ReadParcelable(Class.ClassLoader));
            }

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
            dest.WriteString(Name);
            dest.WriteInt(Offset);
            dest.WriteInt(Episode);
            dest.WriteString(AudioUrl);
            // The count must come before the items so the reader knows how many to read back.
            dest.WriteInt(Episodes.Count);
            foreach (Episode pe in Episodes)
            {
                dest.WriteParcelable(pe, ParcelableWriteFlags.ReturnValue);
            }
        }

        public int Id { get; set; }
        public string Name { get; set; }
        public int Offset { get; set; }
        public int Episode { get; set; }
        public string AudioUrl { get; set; }
        public List<Episode> Episodes
        {
            get
            {
                return _episodes;
            }
            set
            {
                // Setting this to null would make WriteToParcel fail on Episodes.Count.
                _episodes = value;
            }
        }
    }
}
