// Stand-in for the Xamarin.CommunityToolkit package (not served here): DelegateWeakEventManager,
// which keeps event handlers without keeping their targets alive.
using System;
using System.Collections.Generic;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Runtime.ExceptionServices;

namespace Xamarin.CommunityToolkit.Helpers
{
    public class DelegateWeakEventManager
    {
        readonly Dictionary<string, List<Subscription>> subscriptions = new Dictionary<string, List<Subscription>>();

        /// <summary>
        /// Any event name is accepted here, the empty string included, and keys its own list; the
        /// toolkit's manager throws ArgumentNullException for a null or white-space event name.
        /// </summary>
        public void AddEventHandler(Delegate handler, [CallerMemberName] string eventName = "")
        {
            if (handler == null)
                throw new ArgumentNullException(nameof(handler));

            lock (subscriptions)
            {
                if (!subscriptions.TryGetValue(eventName, out var list))
                    subscriptions[eventName] = list = new List<Subscription>();

                foreach (var single in handler.GetInvocationList())
                    list.Add(new Subscription(single.Target, single.GetMethodInfo()));
            }
        }

        /// <summary>
        /// As in AddEventHandler, an empty or white-space event name is not rejected here, unlike
        /// in the toolkit.
        /// </summary>
        public void RemoveEventHandler(Delegate handler, [CallerMemberName] string eventName = "")
        {
            if (handler == null)
                throw new ArgumentNullException(nameof(handler));

            lock (subscriptions)
            {
                if (!subscriptions.TryGetValue(eventName, out var list))
                    return;

                foreach (var single in handler.GetInvocationList())
                {
                    var method = single.GetMethodInfo();
                    var index = list.FindIndex(s => s.Method == method && s.Matches(single.Target));
                    if (index >= 0)
                        list.RemoveAt(index);
                }
            }
        }

        // Calls every handler whose target is still alive (static handlers always), dropping the dead ones.
        public void RaiseEvent(object sender, object eventArgs, string eventName)
        {
            var calls = new List<(object Target, MethodInfo Method)>();
            lock (subscriptions)
            {
                if (!subscriptions.TryGetValue(eventName, out var list))
                    return;

                for (var i = list.Count - 1; i >= 0; i--)
                {
                    var subscription = list[i];
                    if (subscription.TryGetTarget(out var target))
                        calls.Insert(0, (target, subscription.Method));
                    else
                        list.RemoveAt(i);
                }
            }

            foreach (var (target, method) in calls)
            {
                try
                {
                    method.Invoke(target, new[] { sender, eventArgs });
                }
                catch (TargetInvocationException e) when (e.InnerException != null)
                {
                    ExceptionDispatchInfo.Capture(e.InnerException).Throw();
                }
            }
        }

        sealed class Subscription
        {
            readonly WeakReference target;

            public Subscription(object target, MethodInfo method)
            {
                this.target = target == null ? null : new WeakReference(target);
                Method = method;
            }

            public MethodInfo Method { get; }

            public bool TryGetTarget(out object value)
            {
                value = target?.Target;
                return target == null || value != null;
            }

            public bool Matches(object other) =>
                target == null ? other == null : ReferenceEquals(target.Target, other);
        }
    }
}
