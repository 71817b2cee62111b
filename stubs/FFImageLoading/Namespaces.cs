// Stand-in for the FFImageLoading.Forms package (not served here): namespaces the app imports but
// takes nothing from. A namespace only exists with a type in it.
namespace FFImageLoading
{
    internal static class NamespaceMarker
    {
    }
}

namespace FFImageLoading.Work
{
    internal static class NamespaceMarker
    {
    }
}

namespace FFImageLoading.Transformations
{
    internal static class NamespaceMarker
    {
    }
}
