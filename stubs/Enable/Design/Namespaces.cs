// Stand-in for the design system's Enable.Design.Dialog and Enable.Design.Exceptions namespaces, which the client imports but takes nothing from.
namespace Enable.Design.Dialog
{
    internal static class NamespaceMarker;
}

namespace Enable.Design.Exceptions
{
    internal static class NamespaceMarker;
}
