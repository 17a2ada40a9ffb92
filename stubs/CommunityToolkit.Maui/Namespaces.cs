// Stand-in for namespaces of CommunityToolkit.Maui that the app imports but takes nothing from; a
// namespace exists in another assembly only if it holds a type.
namespace CommunityToolkit.Maui.Alerts
{
	internal static class NamespaceMarker { }
}

namespace CommunityToolkit.Maui.Core
{
	internal static class NamespaceMarker { }
}

namespace CommunityToolkit.Maui.Core.Extensions
{
	internal static class NamespaceMarker { }
}

namespace CommunityToolkit.Maui.Core.Handlers
{
	internal static class NamespaceMarker { }
}

namespace CommunityToolkit.Maui.Core.Primitives
{
	internal static class NamespaceMarker { }
}

namespace CommunityToolkit.Maui.MediaElement
{
	internal static class NamespaceMarker { }
}
