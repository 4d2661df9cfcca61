// Stand-in for the Android.Text.Method namespace of Mono.Android: the app imports it and uses none of its types.
namespace Android.Text.Method
{
	static class NamespaceMarker
	{
	}
}
