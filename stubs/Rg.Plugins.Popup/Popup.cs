// Stand-in for the Rg.Plugins.Popup package (not served here): the platform entry point. Only the
// Android Init takes the activity as a plain object, so this assembly needs no Android types.
using System;
using System.Linq;
using Rg.Plugins.Popup.Services;

namespace Rg.Plugins.Popup
{
    public static class Popup
    {
        /// <summary>
        /// Android start-up call (MainActivity passes itself); the stack needs no platform set-up here.
        /// </summary>
        public static void Init(object context)
        {
        }

        /// <summary>
        /// Routes the device's back press: an open popup gets it first (its OnBackButtonPressed), and
        /// is closed unless it handled the press itself; returns true then. With no popup open the
        /// handler runs (the activity's own back action) and false is returned.
        /// </summary>
        public static bool SendBackPressed(Action backPressedHandler = null)
        {
            var top = PopupNavigation.Instance.PopupStack.LastOrDefault();
            if (top == null)
            {
                backPressedHandler?.Invoke();
                return false;
            }
            if (!top.SendBackButtonPressed())
                PopupNavigation.Instance.RemovePageAsync(top);
            return true;
        }
    }
}
