// Stand-in for the Rg.Plugins.Popup package (not served here): the sides a popup pads by the system insets.
using System;

namespace Rg.Plugins.Popup.Pages
{
    // The app's XAML names it with the Pages xmlns (<pages:PaddingSide>), so it lives beside PopupPage.
    [Flags]
    public enum PaddingSide
    {
        Left = 1,
        Top = 2,
        Right = 4,
        Bottom = 8,
        All = Left | Top | Right | Bottom
    }
}

namespace Rg.Plugins.Popup.Enums
{
    // The app imports this namespace but uses nothing from it; a namespace only exists with a type in it.
    internal static class NamespaceMarker
    {
    }
}
