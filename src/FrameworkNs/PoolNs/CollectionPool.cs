/*
 * Each collection type gets its own static Pool<T> holding a stack of idle instances, made the
 * first time that type is used. Its static constructor finds Clear and Count by reflection and
 * registers a clearer for ClearAllPool. Take pops an instance or makes a new one, and Recycle
 * clears one and pushes it; both work under a lock on the stack. The scope structs call Recycle
 * from Dispose, so a using block returns the collection.
 */
using System;
using System.Collections.Generic;
using System.Reflection;

namespace FrameworkNs.PoolNs
{
    /// <summary>
    /// Shared pools of empty collections (List, Dictionary, HashSet, LinkedList...), one per
    /// collection type. A collection comes out empty and is cleared when it is recycled. The
    /// scopes give the collection back when they are disposed.
    /// </summary>
    public static class CollectionPool
    {
        /// <summary>
        /// One action per pool type that empties its stack; filled by the Pool&lt;T&gt; static
        /// constructors and read by ClearAllPool.
        /// </summary>
        private static readonly Dictionary<Type, Action> clearers = new Dictionary<Type, Action>();

        /// <summary>
        /// A static generic class, so every closed T has its own fields and its static constructor
        /// runs once per T.
        /// </summary>
        private static class Pool<T> where T : class, new()
        {
            public static readonly Stack<T> Items = new Stack<T>();
            public static readonly Action<T> Clear;
            public static readonly Func<T, int> Count;

            static Pool()
            {
                MethodInfo clear = typeof(T).GetMethod("Clear", Type.EmptyTypes);
                // An open-instance delegate to a public parameterless Clear; a type without one is
                // pushed back with its contents still in it.
                Clear = clear != null ? (Action<T>)Delegate.CreateDelegate(typeof(Action<T>), clear) : null;
                PropertyInfo count = typeof(T).GetProperty("Count", typeof(int));
                // The int Count getter, used only by Scope.HasItem.
                Count = count != null ? (Func<T, int>)Delegate.CreateDelegate(typeof(Func<T, int>), count.GetGetMethod()) : null;
                // The dictionary is shared by all pool types, whose static constructors may run on
                // different threads.
                lock (clearers)
                {
                    clearers[typeof(T)] = () =>
                    {
                        lock (Items)
                        {
                            Items.Clear();
                        }
                    };
                }
            }

            public static T Take()
            {
                lock (Items)
                {
                    // An empty stack makes a fresh instance, so Take never returns null.
                    return Items.Count > 0 ? Items.Pop() : new T();
                }
            }

            public static void Recycle(T collection)
            {
                if (collection == null)
                {
                    return;
                }
                // Cleared before the lock is taken, so the stack lock is held only for the push.
                Clear?.Invoke(collection);
                lock (Items)
                {
                    Items.Push(collection);
                }
            }
        }

        public static T GetCollection<T>() where T : class, new()
        {
            return Pool<T>.Take();
        }

        /// <summary>
        /// Same as GetCollection, safe to call from another thread.
        /// </summary>
        public static T GetConcurrentCollection<T>() where T : class, new()
        {
            return Pool<T>.Take();
        }

        public static HashSet<T> GetHashSet<T>()
        {
            // Same pool as GetCollection<HashSet<T>>, without the new() constraint on the call.
            return Pool<HashSet<T>>.Take();
        }

        public static void Recycle<T>(T collection) where T : class, new()
        {
            Pool<T>.Recycle(collection);
        }

        public static void ConcurrentRecycle<T>(T collection) where T : class, new()
        {
            Pool<T>.Recycle(collection);
        }

        public static Scope<T> GetCollectionScope<T>() where T : class, new()
        {
            return new Scope<T>(Pool<T>.Take());
        }

        public static Scope<T> GetCollectionScope<T>(out T collection) where T : class, new()
        {
            collection = Pool<T>.Take();
            return new Scope<T>(collection);
        }

        public static HashSetScope<T> GetHashSetScope<T>()
        {
            return new HashSetScope<T>(Pool<HashSet<T>>.Take());
        }

        public static HashSetScope<T> GetHashSetScope<T>(out HashSet<T> hashSet)
        {
            hashSet = Pool<HashSet<T>>.Take();
            return new HashSetScope<T>(hashSet);
        }

        /// <summary>
        /// Drops every pooled collection.
        /// </summary>
        public static void ClearAllPool()
        {
            Action[] all;
            lock (clearers)
            {
                // The actions are copied under the lock and run after it, so each clearer takes
                // its stack lock without holding the registry lock.
                all = new Action[clearers.Count];
                clearers.Values.CopyTo(all, 0);
            }
            foreach (var clear in all)
            {
                clear();
            }
        }

        /// <summary>
        /// A pooled collection that is recycled when the scope is disposed.
        /// </summary>
        public struct Scope<T> : IDisposable where T : class, new()
        {
            public T Collection { get; private set; }

            public Scope(T collection)
            {
                Collection = collection;
            }

            /// <summary>
            /// False when T has no int Count property, whatever the collection holds.
            /// </summary>
            public bool HasItem => Collection != null && Pool<T>.Count != null && Pool<T>.Count(Collection) > 0;

            /// <summary>
            /// Whether something was put in the collection.
            /// </summary>
            public bool HasBeenUsed => HasItem;

            public static Scope<T> Get(out T collection)
            {
                return GetCollectionScope(out collection);
            }

            public void Dispose()
            {
                if (Collection != null)
                {
                    Pool<T>.Recycle(Collection);
                    // Nulled so a second Dispose of this same value does nothing.
                    Collection = null;
                }
            }
        }

        public struct HashSetScope<T> : IDisposable
        {
            public HashSet<T> Collection { get; private set; }

            public HashSetScope(HashSet<T> collection)
            {
                Collection = collection;
            }

            public bool HasItem => Collection != null && Collection.Count > 0;

            public void Dispose()
            {
                if (Collection != null)
                {
                    Pool<HashSet<T>>.Recycle(Collection);
                    Collection = null;
                }
            }
        }
    }
}
