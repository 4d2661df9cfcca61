/*
 * Builds T instances from an Android Parcel through a factory delegate supplied at construction
 * and allocates typed arrays, letting a parcelable type expose it as its static CREATOR.
 */
using System;
using Android.OS;
using Java.Interop;

namespace SELRITRO.Droid.DAL
{
    /// <summary>
    /// This is need to pass objects between activities
    /// </summary>
    public sealed class GenericParcelableCreator<T>
        : Java.Lang.Object, IParcelableCreator where T : Java.Lang.Object
    {
        private readonly Func<Parcel, T> _createFunc;

        public GenericParcelableCreator(Func<Parcel, T> createFromParcelFunc)
        {
            _createFunc = createFromParcelFunc;
        }

        public Java.Lang.Object CreateFromParcel(Parcel source)
        {
            return _createFunc(source);
        }

        public Java.Lang.Object[] NewArray(int size)
        {
            // Returns a T array of the requested length with every slot null.
            return new T[size];
        }
    }
}
