// Stand-in for the Rg.Plugins.Popup package (not served here): the popup stack the app shows its popups on.
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Rg.Plugins.Popup.Contracts;
using Rg.Plugins.Popup.Events;
using Rg.Plugins.Popup.Pages;
using Xamarin.Forms;

namespace Rg.Plugins.Popup.Services
{
    public static class PopupNavigation
    {
        public static IPopupNavigation Instance { get; } = new PopupNavigationImpl();

        [Obsolete("Use PopupNavigation.Instance.PushAsync")]
        public static Task PushAsync(PopupPage page, bool animate = true)
        {
            return Instance.PushAsync(page, animate);
        }
    }

    /// <summary>
    /// The stack itself. The app calls it from any thread, often without awaiting, so every change
    /// is made under a lock; a popped page disappears in a later turn of the main thread. A pushed page is parented to the
    /// application (so its resources and bindings resolve) and gets Appearing; a page leaving the
    /// stack gets Disappearing and raises Popped. Popping an empty stack or removing a page that is
    /// not on it does nothing.
    /// </summary>
    internal sealed class PopupNavigationImpl : IPopupNavigation
    {
        private readonly object gate = new object();
        private readonly List<PopupPage> stack = new List<PopupPage>();

        public event EventHandler<PopupNavigationEventArgs> Popped;

        public IReadOnlyList<PopupPage> PopupStack
        {
            get
            {
                lock (gate)
                    return stack.ToArray();
            }
        }

        public Task PushAsync(PopupPage page, bool animate = true)
        {
            if (page == null)
                throw new ArgumentNullException(nameof(page));
            lock (gate)
            {
                if (stack.Contains(page))
                    return Task.FromException(new InvalidOperationException("The page is already on the popup stack."));
                stack.Add(page);
            }
            page.Parent = Application.Current;
            page.SendAppearing();
            return Task.CompletedTask;
        }

        public Task PopAsync(bool animate = true)
        {
            PopupPage page;
            lock (gate)
            {
                if (stack.Count == 0)
                    return Task.CompletedTask;
                page = stack[stack.Count - 1];
                stack.RemoveAt(stack.Count - 1);
            }
            return Removed(page, animate);
        }

        public Task PopAllAsync(bool animate = true)
        {
            PopupPage[] pages;
            lock (gate)
            {
                pages = stack.ToArray();
                stack.Clear();
            }
            var done = new List<Task>();
            for (int i = pages.Length - 1; i >= 0; i--)
                done.Add(Removed(pages[i], animate));
            return Task.WhenAll(done);
        }

        public Task RemovePageAsync(PopupPage page, bool animate = true)
        {
            if (page == null)
                throw new ArgumentNullException(nameof(page));
            lock (gate)
            {
                if (!stack.Remove(page))
                    return Task.CompletedTask;
            }
            return Removed(page, animate);
        }

        /// <summary>
        /// The page goes away once the platform has taken its view down: after the code that closed it
        /// has run on, in a later turn of the main thread.
        /// </summary>
        private Task Removed(PopupPage page, bool animate)
        {
            var done = new TaskCompletionSource<bool>();
            Device.BeginInvokeOnMainThread(() =>
            {
                Gone(page, animate);
                done.SetResult(true);
            });
            return done.Task;
        }

        private void Gone(PopupPage page, bool animate)
        {
            page.SendDisappearing();
            page.Parent = null;
            Popped?.Invoke(this, new PopupNavigationEventArgs(page, animate));
        }
    }
}
