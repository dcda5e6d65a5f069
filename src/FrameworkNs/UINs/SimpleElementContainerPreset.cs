using System;
using UnityEngine;

namespace FrameworkNs.UINs
{
    /// <summary>
    /// A SimpleElementContainer set up in the inspector: the element prefab and the root that the
    /// copies go under (the prefab's parent when none is set).
    /// </summary>
    [Serializable]
    public class SimpleElementContainerPreset<T> where T : Component
    {
        [SerializeField] private T prefab;
        [SerializeField] private Transform root;

        private SimpleElementContainer<T> container;

        public SimpleElementContainer<T> Container =>
            container ??= new SimpleElementContainer<T>(prefab, root ? root : prefab.transform.parent);
    }
}
