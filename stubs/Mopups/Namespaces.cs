// Stand-in for namespaces of the Mopups package that the app imports but takes nothing from; a
// namespace exists in another assembly only if it holds a type.
namespace Mopups
{
	internal static class NamespaceMarker { }
}

namespace Mopups.Animations
{
	internal static class NamespaceMarker { }
}

namespace Mopups.Extensions
{
	internal static class NamespaceMarker { }
}

namespace Mopups.PreBuilt
{
	internal static class NamespaceMarker { }
}

namespace Mopups.PreBuilt.Pages
{
	internal static class NamespaceMarker { }
}
