/*
 * Raises a generic event handler only when it has subscribers, so callers need no null check of
 * their own.
 */
using System;

namespace VELBELIO.Shared
{
    /// <summary>
    /// Null-safe raising of events.
    /// </summary>
    public static class EventHandlerExtensions
    {
        public static void Raise<TArgs>(this EventHandler<TArgs> handler, object sender, TArgs e)
        {
            handler?.Invoke(sender, e);
        }
    }
}
