using System;
using System.ComponentModel;
using Android.OS;
using Java.Interop;
using Java.Lang;

namespace SELRITRO.Droid.DAL
{
    /// <summary>
    /// The converter attribute points to SchoolConverter, which maps this type to and from the core
    /// SchoolItem.
    /// </summary>
    [TypeConverter(typeof(SchoolConverter))]
    public class SchoolItem : Java.Lang.Object, IParcelable
    {
        /// <summary>
        /// This is created once and shared by every unparcel call. Android reaches it through the
        /// exported CREATOR field.
        /// </summary>
        static readonly GenericParcelableCreator<SchoolItem> Creator = new GenericParcelableCreator<SchoolItem>((parcel) => new SchoolItem(parcel));

        /// <summary>
        /// A parameterless constructor is needed for object initializers and for creating the
        /// object from Java.
        /// </summary>
        public SchoolItem()
        {

        }

        /// <summary>
        /// This is in lieu of the static Creator above. This is required to create the Java object wrapper.
        /// </summary>
        /// <returns>The creator.</returns>
        [ExportField("CREATOR")]
        public static GenericParcelableCreator<SchoolItem> GetCreator()
        {
            return Creator;
        }
        /// <summary>
        /// Reads an unbunded request from a Parcel
        /// </summary>
        /// <param name="parcel">Parcel to read the request from</param>
        public SchoolItem(Parcel parcel)
        {
            //Order must match the write order exactly
            Country = parcel.ReadString();
            // All five fields are strings, read in the same order they are written below.
            StateOrProvince = parcel.ReadString();
            Area = parcel.ReadString();
            School = parcel.ReadString();
            DomainPart = parcel.ReadString();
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
            dest.WriteString(Country);
            // Adding a field means adding it here and in the reading constructor at the same
            // position.
            dest.WriteString(StateOrProvince);
            dest.WriteString(Area);
            dest.WriteString(School);
            dest.WriteString(DomainPart);
        }

        public string Country { get; set; }
        public string StateOrProvince { get; set; }
        public string Area { get; set; }
        public string School { get; set; }
        public string DomainPart { get; set; }
    }

    /// <summary>
    /// These are extension methods that copy the five school fields across. A null input always
    /// gives a null result.
    /// </summary>
    public static class SchoolConverter
    {
        /// <summary>
        /// Turns a core-model school into the parcelable Android type.
        /// </summary>
        public static SchoolItem ConvertToSchool(this SELRITRO.Core.Models.SchoolItem school)
        {
            if (school != null)
            {
                return new SchoolItem()
                    {
                        Country = school.Country,
                        StateOrProvince = school.StateOrProvince,
                        Area = school.Area,
                        School = school.School,
                        DomainPart = school.DomainPart
                    };
            }
            return null;
        }

        /// <summary>
        /// This has the same name as the method above, but the receiver type picks the direction:
        /// this one goes from the Android type to the core model.
        /// </summary>
        public static SELRITRO.Core.Models.SchoolItem ConvertToSchool(this SELRITRO.Droid.DAL.SchoolItem school)
        {
            if (school != null)
            {
                return new SELRITRO.Core.Models.SchoolItem()
                    {
                        Country = school.Country,
                        StateOrProvince = school.StateOrProvince,
                        Area = school.Area,
                        School = school.School,
                        DomainPart = school.DomainPart
                    };
            }
            return null;
        }
    }
}
