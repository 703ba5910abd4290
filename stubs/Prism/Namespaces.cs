// Stand-in for the Prism namespaces that the desktop's `using` lines name and nothing in them is
// used. A namespace reaches another assembly only through a type in it, hence one marker each.
namespace Prism.Events
{
    internal static class NamespaceMarker;
}

namespace Prism.Navigation
{
    internal static class NamespaceMarker;
}

namespace Prism.Regions
{
    internal static class NamespaceMarker;
}
