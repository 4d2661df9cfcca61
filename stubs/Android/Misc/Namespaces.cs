// Stand-in for the Android.Speech, Android.Opengl and Android.Preferences namespaces of Mono.Android: the app imports them and uses none of their types.
namespace Android.Speech
{
	static class NamespaceMarker { }
}

namespace Android.Opengl
{
	static class NamespaceMarker { }
}

namespace Android.Preferences
{
	static class NamespaceMarker { }
}
