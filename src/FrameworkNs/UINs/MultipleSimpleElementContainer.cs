/*
 * Manages one SimpleElementContainer per key and runs a shared refresh across all of them.
 * InitVisibleElementByScope opens a scope on every container built so far and returns a handle.
 * TakeOne on the handle takes an element from that key's scope, building the container the first
 * time the key is used. Disposing the handle disposes every open scope and forgets them, which
 * ends the refresh for all keys at once.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace FrameworkNs.UINs
{
    /// <summary>
    /// One SimpleElementContainer per template key: getMethods gives the create and hide methods
    /// for a key the first time the key is taken.
    /// </summary>
    public class MultipleSimpleElementContainer<TKey, T> where T : Component
    {
        private readonly Func<TKey, (Func<T>, Action<T>)> getMethods;
        private readonly Dictionary<TKey, SimpleElementContainer<T>> containers = new Dictionary<TKey, SimpleElementContainer<T>>();
        private readonly Dictionary<TKey, SimpleElementContainer<T>.InitElementScope> scopes =
            new Dictionary<TKey, SimpleElementContainer<T>.InitElementScope>();

        public MultipleSimpleElementContainer(Func<TKey, (Func<T>, Action<T>)> getMethods)
        {
            this.getMethods = getMethods;
        }

        /// <summary>
        /// Starts a refresh over every key: elements not taken are hidden when the scope is
        /// disposed.
        /// </summary>
        public InitElementScope InitVisibleElementByScope()
        {
            scopes.Clear();
            foreach (var (key, container) in containers)
            {
                scopes[key] = container.InitVisibleElementByScope();
            }
            return new InitElementScope(this);
        }

        private T TakeNext(TKey key)
        {
            // Every existing container got a scope when the refresh started, so a missing scope
            // means a key not seen before. getMethods is therefore called only once per key, here.
            if (!scopes.TryGetValue(key, out var scope))
            {
                var (create, hide) = getMethods(key);
                var container = new SimpleElementContainer<T>(create, hide);
                containers[key] = container;
                scope = container.InitVisibleElementByScope();
                scopes[key] = scope;
            }
            return scope.TakeOne();
        }

        private void EndScopes()
        {
            foreach (var scope in scopes.Values)
            {
                scope.Dispose();
            }
            scopes.Clear();
        }

        public struct InitElementScope : IDisposable
        {
            private MultipleSimpleElementContainer<TKey, T> container;

            public InitElementScope(MultipleSimpleElementContainer<TKey, T> container)
            {
                this.container = container;
            }

            public T TakeOne(TKey key)
            {
                return container.TakeNext(key);
            }

            /// <summary>
            /// Nulling the field makes a second Dispose on the same variable do nothing; a copy of
            /// the struct still holds the container.
            /// </summary>
            public void Dispose()
            {
                container?.EndScopes();
                container = null;
            }
        }
    }
}
