// Sliding-menu library: the SlidingMenuSharp.Menu namespace, which the app imports and uses nothing of.
namespace SlidingMenuSharp.Menu
{
	static class NamespaceMarker { }
}
