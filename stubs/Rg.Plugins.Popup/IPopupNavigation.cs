// Stand-in for the Rg.Plugins.Popup package (not served here): the popup stack's contract.
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Rg.Plugins.Popup.Events;
using Rg.Plugins.Popup.Pages;

namespace Rg.Plugins.Popup.Contracts
{
    public interface IPopupNavigation
    {
        /// <summary>Raised after a page has left the stack (pop, pop-all or remove).</summary>
        event EventHandler<PopupNavigationEventArgs> Popped;

        /// <summary>The open popups, bottom first; the last one is shown on top.</summary>
        IReadOnlyList<PopupPage> PopupStack { get; }

        Task PushAsync(PopupPage page, bool animate = true);

        Task PopAsync(bool animate = true);

        Task PopAllAsync(bool animate = true);

        Task RemovePageAsync(PopupPage page, bool animate = true);
    }
}
