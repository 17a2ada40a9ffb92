// Stand-in for the namespaces of Plugin.Media (Xam.Plugin.Media) that the app imports; it calls
// nothing from them. A namespace exists in another assembly only if it holds a type.
namespace Plugin.Media
{
	internal static class NamespaceMarker { }
}

namespace Plugin.Media.Abstractions
{
	internal static class NamespaceMarker { }
}
