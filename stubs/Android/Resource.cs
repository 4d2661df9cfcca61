// Stand-in for Android.Resource of Mono.Android: the framework's own resource ids the app uses.
namespace Android
{
	public sealed class Resource
	{
		public sealed class Id
		{
			public const int Empty = 16908292;
			public const int List = 16908298;
		}

		public sealed class Drawable
		{
			public const int IcMenuGallery = 17301570;
			public const int IcMenuReportImage = 17301589;
		}
	}
}
