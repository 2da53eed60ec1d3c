/*
 * Attaches a separate forwarder delegate to an event found by reflection for each handler, so the
 * source's event holds only the forwarder. Each forwarder captures a WeakSubscription, which keeps
 * the handler's MethodInfo and a weak reference to its target and calls the method through
 * reflection. Subscriptions are also listed per source in a ConditionalWeakTable. RemoveHandler
 * searches that list by event name, method and target before removing the forwarder.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Runtime.ExceptionServices;

namespace VELBELIO.Data.DF.Utils
{
    /// <summary>
    /// Subscribes handlers to a named event without keeping the handler's target alive: once the
    /// target is collected, the next raise of the event unsubscribes it.
    /// </summary>
    public static class WeakEventManagerHelper
    {
        /// <summary>
        /// Keyed weakly by source, so a source's list lives only as long as the source. Both Invoke
        /// and RemoveHandler drop subscriptions from it.
        /// </summary>
        private static readonly ConditionalWeakTable<object, List<WeakSubscription>> Subscriptions =
            new ConditionalWeakTable<object, List<WeakSubscription>>();

        public static void AddHandler<TSource, TEventArgs>(TSource source, string eventName, EventHandler<TEventArgs> handler)
            where TSource : class
        {
            if (source == null || handler == null)
                return;
            var eventInfo = GetEvent(source, eventName);
            var list = Subscriptions.GetOrCreateValue(source);
            // A multicast handler is split so that each delegate gets its own subscription and can
            // be removed or dropped on its own.
            foreach (var single in handler.GetInvocationList())
            {
                var subscription = new WeakSubscription(source, eventInfo, single);
                // Stored on the subscription because Unsubscribe must remove this exact delegate
                // instance.
                subscription.Forwarder = CreateForwarder<TEventArgs>(subscription);
                lock (list)
                    list.Add(subscription);
                eventInfo.AddEventHandler(source, subscription.Forwarder);
            }
        }

        public static void RemoveHandler<TSource, TEventArgs>(TSource source, string eventName, EventHandler<TEventArgs> handler)
            where TSource : class
        {
            if (source == null || handler == null)
                return;
            List<WeakSubscription> list;
            if (!Subscriptions.TryGetValue(source, out list))
                return;
            foreach (var single in handler.GetInvocationList())
            {
                WeakSubscription found = null;
                lock (list)
                {
                    // Only the first match is removed, so a handler added twice needs two
                    // removals.
                    found = list.Find(s => s.EventName == eventName && s.Matches(single));
                    if (found != null)
                        list.Remove(found);
                }
                found?.Unsubscribe();
            }
        }

        private static EventInfo GetEvent(object source, string eventName)
        {
            var eventInfo = source.GetType().GetEvent(eventName, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic);
            // Public and non-public instance events are searched; an unknown name throws instead
            // of subscribing nothing.
            if (eventInfo == null)
                throw new ArgumentException($"Event '{eventName}' not found on {source.GetType().Name}", nameof(eventName));
            return eventInfo;
        }

        private static EventHandler<TEventArgs> CreateForwarder<TEventArgs>(WeakSubscription subscription)
        {
            // The lambda captures the subscription, so the event keeps the subscription alive
            // while the handler's target is only weakly held.
            return (sender, e) => subscription.Invoke(sender, e);
        }

        private sealed class WeakSubscription
        {
            private readonly object _source;
            private readonly EventInfo _event;
            private readonly WeakReference _target;
            private readonly bool _isStatic;
            private readonly MethodInfo _method;

            public WeakSubscription(object source, EventInfo eventInfo, Delegate handler)
            {
                _source = source;
                _event = eventInfo;
                _method = handler.Method;
                // A static handler has no target that can be collected, so it is never dropped by
                // Invoke.
                _isStatic = handler.Target == null;
                if (!_isStatic)
                    _target = new WeakReference(handler.Target);
            }

            public Delegate Forwarder { get; set; }

            public string EventName => _event.Name;

            public bool Matches(Delegate handler)
            {
                // Static handlers match on method alone; instance handlers also need the same live
                // target, so a collected target matches nothing.
                return handler.Method == _method
                       && (_isStatic ? handler.Target == null : ReferenceEquals(_target.Target, handler.Target));
            }

            public void Invoke(object sender, object e)
            {
                // Copying the target into a local keeps it alive until the call below finishes.
                var target = _isStatic ? null : _target.Target;
                if (!_isStatic && target == null)
                {
                    List<WeakSubscription> list;
                    if (Subscriptions.TryGetValue(_source, out list))
                    {
                        lock (list)
                            list.Remove(this);
                    }
                    Unsubscribe();
                    return;
                }
                try
                {
                    _method.Invoke(target, new[] { sender, e });
                }
                catch (TargetInvocationException ex) when (ex.InnerException != null)
                {
                    // Rethrows the handler's own exception with its original stack trace instead
                    // of the reflection wrapper.
                    ExceptionDispatchInfo.Capture(ex.InnerException).Throw();
                }
            }

            public void Unsubscribe()
            {
                _event.RemoveEventHandler(_source, Forwarder);
            }
        }
    }
}
