// Stand-in for Add-in Express (not served here): the caller imports these namespaces but uses no type from them;
// each holds one internal marker so that its using directive resolves.
namespace AddinExpress.MSO
{
    internal static class NamespaceMarker
    {
    }
}

namespace AddinExpress.Extensions
{
    internal static class NamespaceMarker
    {
    }
}

namespace AddinExpress.OL.Regions
{
    internal static class NamespaceMarker
    {
    }
}

namespace AddinExpress.OL.Regions.Wrapper
{
    internal static class NamespaceMarker
    {
    }
}
