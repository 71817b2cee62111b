// Stand-in for the Xamarin.CommunityToolkit package (not served here): namespaces the app imports
// but takes no member from. A namespace is only visible to other assemblies when it holds a type,
// so each gets one internal marker.
namespace Xamarin.CommunityToolkit.Extensions
{
    internal static class NamespaceMarker { }
}

namespace Xamarin.CommunityToolkit.Behaviors
{
    internal static class NamespaceMarker { }
}

namespace Xamarin.CommunityToolkit.Effects
{
    internal static class NamespaceMarker { }
}
