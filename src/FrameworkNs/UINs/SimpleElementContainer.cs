using System;
using System.Collections.Generic;
using UnityEngine;

namespace FrameworkNs.UINs
{
    /// <summary>
    /// Reuses a list of UI elements for a list of data: each refresh takes elements in order from
    /// the start of the list (creating one when the list runs out) and hides the elements that
    /// were not taken.
    /// </summary>
    public class SimpleElementContainer<T> where T : Component
    {
        private readonly Func<int, T> createMethod;
        private readonly Action<T> hideMethod;
        private readonly List<T> elements = new List<T>();
        private int visibleCount;

        /// <summary>
        /// Every element created so far, visible or not, in taking order.
        /// </summary>
        public List<T> Elements => elements;

        public SimpleElementContainer(Func<T> createMethod, Action<T> hideMethod = null)
            : this(_ => createMethod(), hideMethod)
        {
        }

        /// <summary>
        /// createMethod gets the index the new element will have in Elements.
        /// </summary>
        public SimpleElementContainer(Func<int, T> createMethod, Action<T> hideMethod = null)
        {
            this.createMethod = createMethod;
            this.hideMethod = hideMethod;
        }

        /// <summary>
        /// New elements are copies of prefab under root; a template that stands among root's
        /// children is hidden, so that only the copies show.
        /// </summary>
        public SimpleElementContainer(T prefab, Transform root)
            : this(_ => UnityEngine.Object.Instantiate(prefab, root))
        {
            if (prefab.transform.parent == root)
            {
                prefab.gameObject.SetActive(false);
            }
        }

        /// <summary>
        /// Starts a refresh: elements taken from the scope are shown, the others are hidden when
        /// the scope is disposed.
        /// </summary>
        public InitElementScope InitVisibleElementByScope()
        {
            visibleCount = 0;
            return new InitElementScope(this);
        }

        /// <summary>
        /// Shows count elements and hides the rest once the enumeration ends; yields each index
        /// with its element.
        /// </summary>
        public IEnumerable<(int, T)> InitVisibleElement(int count)
        {
            using (var scope = InitVisibleElementByScope())
            {
                for (int i = 0; i < count; i++)
                {
                    yield return (i, scope.TakeOne());
                }
            }
        }

        /// <summary>
        /// Shows one element for each value and hides the rest once the enumeration ends.
        /// </summary>
        public IEnumerable<(T, TValue)> InitVisibleElement<TValue>(IEnumerable<TValue> values)
        {
            using (var scope = InitVisibleElementByScope())
            {
                foreach (var value in values)
                {
                    yield return (scope.TakeOne(), value);
                }
            }
        }

        public void HideAll()
        {
            visibleCount = 0;
            HideFrom(0);
        }

        private T TakeNext(bool setAsLastSibling)
        {
            if (visibleCount >= elements.Count)
            {
                elements.Add(createMethod(elements.Count));
            }
            T element = elements[visibleCount++];
            element.gameObject.SetActive(true);
            if (setAsLastSibling)
            {
                element.transform.SetAsLastSibling();
            }
            return element;
        }

        private void HideFrom(int index)
        {
            for (int i = index; i < elements.Count; i++)
            {
                T element = elements[i];
                if (element == null)
                {
                    continue;
                }
                if (hideMethod != null)
                {
                    hideMethod(element);
                }
                else
                {
                    element.gameObject.SetActive(false);
                }
            }
        }

        public struct InitElementScope : IDisposable
        {
            private SimpleElementContainer<T> container;

            public InitElementScope(SimpleElementContainer<T> container)
            {
                this.container = container;
            }

            /// <summary>
            /// Whether an element was taken since the scope started.
            /// </summary>
            public bool IsUsed => container.visibleCount > 0;

            public T TakeOne(bool setAsLastSibling = false)
            {
                return container.TakeNext(setAsLastSibling);
            }

            public void Dispose()
            {
                if (container != null)
                {
                    container.HideFrom(container.visibleCount);
                    container = null;
                }
            }
        }
    }
}
