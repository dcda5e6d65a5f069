using System;
using System.Collections.Generic;

namespace FrameworkNs.EventNs
{
    /// <summary>
    /// Events are values of an enum. A listener registers a handler for one value; a sender's
    /// Dispatch of that value calls every handler registered for it, in registration order, with
    /// the sender's argument. A handler without argument is called whatever the argument is; a
    /// handler with an argument is called when the argument is of its type (or null).
    /// </summary>
    public static class EventHelper
    {
        private class Handler
        {
            public IEventListener Listener;
            public Delegate Original;
            public Action<object> Invoke;
        }

        private static readonly Dictionary<(Type, long), List<Handler>> handlers =
            new Dictionary<(Type, long), List<Handler>>();

        private static (Type, long) Key<TEvent>(TEvent e) where TEvent : struct, Enum
        {
            return (typeof(TEvent), Convert.ToInt64(e));
        }

        private static void Add<TEvent>(IEventListener listener, TEvent e, Delegate original, Action<object> invoke)
            where TEvent : struct, Enum
        {
            if (original == null)
            {
                return;
            }
            var key = Key(e);
            if (!handlers.TryGetValue(key, out var list))
            {
                list = new List<Handler>();
                handlers.Add(key, list);
            }
            list.Add(new Handler { Listener = listener, Original = original, Invoke = invoke });
        }

        private static void Remove<TEvent>(IEventListener listener, TEvent e, Delegate original) where TEvent : struct, Enum
        {
            if (!handlers.TryGetValue(Key(e), out var list))
            {
                return;
            }
            int index = list.FindIndex(h => h.Listener == listener && Equals(h.Original, original));
            if (index >= 0)
            {
                list.RemoveAt(index);
            }
        }

        public static void Register<TEvent>(this IEventListener listener, TEvent e, Action handler) where TEvent : struct, Enum
        {
            Add(listener, e, handler, _ => handler());
        }

        public static void Register<TEvent, TArgs>(this IEventListener listener, TEvent e, Action<TArgs> handler)
            where TEvent : struct, Enum
        {
            Add(listener, e, handler, args =>
            {
                if (args is TArgs typed)
                {
                    handler(typed);
                }
                else if (args == null)
                {
                    handler(default);
                }
            });
        }

        public static void Unregister<TEvent>(this IEventListener listener, TEvent e, Action handler) where TEvent : struct, Enum
        {
            Remove(listener, e, handler);
        }

        public static void Unregister<TEvent, TArgs>(this IEventListener listener, TEvent e, Action<TArgs> handler)
            where TEvent : struct, Enum
        {
            Remove(listener, e, handler);
        }

        public static void Dispatch<TEvent>(this IEventSender sender, TEvent e) where TEvent : struct, Enum
        {
            Invoke(e, null);
        }

        /// <summary>
        /// Returns the argument, so a pooled argument can be recycled after the call.
        /// </summary>
        public static TArgs Dispatch<TEvent, TArgs>(this IEventSender sender, TEvent e, TArgs args)
            where TEvent : struct, Enum
        {
            Invoke(e, args);
            return args;
        }

        private static void Invoke<TEvent>(TEvent e, object args) where TEvent : struct, Enum
        {
            if (!handlers.TryGetValue(Key(e), out var list) || list.Count == 0)
            {
                return;
            }
            // A copy, so handlers may register or unregister while the event runs.
            foreach (var handler in list.ToArray())
            {
                handler.Invoke(args);
            }
        }
    }
}
