/*
 * Flattens an audio story record and its episode list into an Android Parcel and rebuilds it, so
 * it can be passed between Android components. WriteToParcel writes each property in a fixed
 * sequence, and the Parcel constructor reads them back in exactly that sequence. The static
 * creator exported as CREATOR is what the platform calls to run that constructor. Booleans and the
 * publish date travel as strings. Episodes go last, as a count followed by each nested parcelable.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using Android.OS;
using Java.Interop;
using Java.Lang;

namespace SELRITRO.Droid.DAL
{
    [TypeConverter(typeof(StoryConverter))]
    public class ParcelableStory : Java.Lang.Object, IParcelable
    {
        /// <summary>
        /// This is only needed when ParcelableStory needs to be created from Java code. 
        /// </summary>
        public ParcelableStory()
        {
            
        }

        /// <summary>
        /// Exposing the creator as a Java CREATOR field lets the Android runtime find it when it
        /// rebuilds a ParcelableStory from a parcel.
        /// </summary>
        [ExportField("CREATOR")]
        public static GenericParcelableCreator<ParcelableStory> GetCreator()
        {
            return Creator;
        }


        //We're going to use a Func now too.
        static readonly GenericParcelableCreator<ParcelableStory> Creator = new GenericParcelableCreator<ParcelableStory>((parcel) => new ParcelableStory(parcel));

        /// <summary>
        /// Reads an unbunded request from a Parcel
        /// </summary>
        /// <param name="parcel">Parcel to read the request from</param>
        public ParcelableStory(Parcel parcel)
        {
            //Order must match the write order exactly
            Id = parcel.ReadInt();
            Fid = parcel.ReadInt();
            Name = parcel.ReadString();
            Author = parcel.ReadString();
            Narrator = parcel.ReadString();
            Publisher = parcel.ReadString();
            Type = parcel.ReadString();
            Age = parcel.ReadString();
            Abridged = parcel.ReadString();
            Description = parcel.ReadString();
            FormattedDuration = parcel.ReadString();
            Thumbnail = parcel.ReadString();
            Thumbnail328 = parcel.ReadString();
            Thumbnail430 = parcel.ReadString();
            // Offset is a plain int here, so unlike the nullable Episode offset no sentinel value
            // is involved.
            Offset = parcel.ReadInt();
            IdEpisode = parcel.ReadString();
            Episode = parcel.ReadInt();
            // Booleans are written with ToString, giving "True" or "False", and bool.Parse turns
            // them back, so a reordered field that lands a non-boolean string here makes
            // bool.Parse throw.
            Cached = bool.Parse(parcel.ReadString());
            AudioUrl = parcel.ReadString();
            Duration = parcel.ReadDouble();
            Skippable = bool.Parse(parcel.ReadString());
            string publishedText = parcel.ReadString();
            // An empty string is the marker for no date, and in that case Published is left null.
            if (!string.IsNullOrEmpty(publishedText))
            {
                // DateTime.ToString on write and DateTime.Parse on read both use the current
                // culture, so the text round-trips when both ends share that culture.
                Published = DateTime.Parse(publishedText);
            }
            PublishedDateTimeString = parcel.ReadString();
            DisplayAds = bool.Parse(parcel.ReadString());
            IsFavorite = bool.Parse(parcel.ReadString());
            RatingCount = parcel.ReadString();
            Ratings = parcel.ReadInt();
            Rating = parcel.ReadInt();
            MyRating = parcel.ReadInt();
            AverageRating = parcel.ReadFloat();
            Grade = parcel.ReadString();
            Language = parcel.ReadString();
            Fiction = parcel.ReadString();
            ATOS = parcel.ReadString();
            ARPoints = parcel.ReadString();
            Lexile = parcel.ReadString();
            Consumed = bool.Parse(parcel.ReadString());

            //Read the array into episodes. Note this may be null.
            Episodes = new List<ParcelableEpisode>();
            // The count is written before the items, so the loop knows how many nested parcelables
            // follow; a count of 0 yields an empty list.
            int episodeCount = parcel.ReadInt();
            for (int i = 0; i < episodeCount; i++)
            {
                // The class loader lets the parcel locate the nested type's creator; the cast
                // throws if the stored object is not a ParcelableEpisode.
                Episodes.Add((ParcelableEpisode)parcel.ReadParcelable(Class.ClassLoader));
            }
        }

        public int DescribeContents()
        {
            // Returning 0 declares that the parcel carries no file descriptors.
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
            dest.WriteInt(Fid);
            dest.WriteString(Name);
            dest.WriteString(Author);
            dest.WriteString(Narrator);
            dest.WriteString(Publisher);
            dest.WriteString(Type);
            dest.WriteString(Age);
            dest.WriteString(Abridged);
            dest.WriteString(Description);
            dest.WriteString(FormattedDuration);
            dest.WriteString(Thumbnail);
            dest.WriteString(Thumbnail328);
            dest.WriteString(Thumbnail430);
            dest.WriteInt(Offset);
            dest.WriteString(IdEpisode);
            dest.WriteInt(Episode);
            dest.WriteString(Cached.ToString());
            dest.WriteString(AudioUrl);
            dest.WriteDouble(Duration);
            dest.WriteString(Skippable.ToString());
            // A missing date is written as an empty string, which the reader treats as null.
            dest.WriteString(Published.HasValue ? Published.ToString() : string.Empty);
            dest.WriteString(PublishedDateTimeString);
            dest.WriteString(DisplayAds.ToString());
            dest.WriteString(IsFavorite.ToString());
            dest.WriteString(RatingCount);
            dest.WriteInt(Ratings);
            dest.WriteInt(Rating);
            dest.WriteInt(MyRating);
            dest.WriteFloat(AverageRating);
            dest.WriteString(Grade);
            dest.WriteString(Language);
            dest.WriteString(Fiction);
            dest.WriteString(ATOS);
            dest.WriteString(ARPoints);
            dest.WriteString(Lexile);
            dest.WriteString(Consumed.ToString());

            // Episodes must be non-null here because its Count is read. A story made with the
            // parameterless constructor has no list until one is assigned.
            dest.WriteInt(Episodes.Count);
            foreach (ParcelableEpisode pe in Episodes)
            {
                // Each episode is written with its own type information, which ReadParcelable
                // needs on the reading side.
                dest.WriteParcelable(pe, ParcelableWriteFlags.ReturnValue);
            }
        }

        /// <summary>
        /// The order of these declarations does not matter for parceling; only the sequence in
        /// WriteToParcel and the Parcel constructor does, and the two must stay in step when a
        /// property is added.
        /// </summary>
        public int Id { get; set; }
        public int Fid { get; set; }
        public string Name { get; set; }
        public string Author { get; set; }
        public string Narrator { get; set; }
        public string Publisher { get; set; }
        public string Type { get; set; }
        public string Age { get; set; }
        public string Abridged { get; set; }
        public string Description { get; set; }
        public string FormattedDuration { get; set; }
        public string Thumbnail { get; set; }
        public string Thumbnail328 { get; set; }
        public string Thumbnail430 { get; set; }
        public int Offset { get; set; }
        public string IdEpisode { get; set; }
        public int Episode { get; set; }
        public bool Cached { get; set; }
        public string AudioUrl { get; set; }
        public double Duration { get; set; }
        public bool Skippable { get; set; }
        public DateTime? Published { get; set; }
        public string PublishedDateTimeString { get; set; }
        public bool DisplayAds { get; set; }
        public bool IsFavorite { get; set; }
        public string RatingCount { get; set; }
        public int Ratings { get; set; }
        public int Rating { get; set; }
        public int MyRating { get; set; }
        public float AverageRating { get; set; }
        public string Grade { get; set; }
        public string Language { get; set; }
        public string Fiction { get; set; }
        public string ATOS { get; set; }
        public string ARPoints { get; set; }
        public string Lexile { get; set; }
        public bool Consumed { get; set; }
        /// <summary>
        /// The Parcel constructor always sets this to a new list, even when the count is 0.
        /// </summary>
        public List<ParcelableEpisode> Episodes { get; set; }

    }
}
