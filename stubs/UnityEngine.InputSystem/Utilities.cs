// Stand-in for the Unity Input System: read-only arrays and control lists (UnityEngine.InputSystem.Utilities).
using System;
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine.InputSystem.Utilities
{
    public struct ReadOnlyArray<TValue> : IReadOnlyList<TValue>
    {
        private readonly TValue[] m_Array;
        /// <summary>
        /// Always wraps the whole array, whereas the real ReadOnlyArray can also view a slice given
        /// by an offset and a length.
        /// </summary>
        public ReadOnlyArray(TValue[] array) { m_Array = array; }
        public int Count => m_Array?.Length ?? 0;
        public TValue this[int index] => m_Array[index];
        public TValue[] ToArray() => m_Array == null ? Array.Empty<TValue>() : (TValue[])m_Array.Clone();
        public int IndexOf(Predicate<TValue> predicate) => m_Array == null ? -1 : Array.FindIndex(m_Array, predicate);
        public IEnumerator<TValue> GetEnumerator() => ((IEnumerable<TValue>)(m_Array ?? Array.Empty<TValue>())).GetEnumerator();
        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
        public static implicit operator ReadOnlyArray<TValue>(TValue[] array) => new ReadOnlyArray<TValue>(array);
    }
}

namespace UnityEngine.InputSystem
{
    /// <summary>A list of controls; a managed list here, so Dispose frees nothing.</summary>
    public struct InputControlList<TControl> : IList<TControl>, IReadOnlyList<TControl>, IDisposable where TControl : InputControl
    {
        private List<TControl> m_List;
        public InputControlList(int capacity) { m_List = new List<TControl>(capacity); }
        public InputControlList(IEnumerable<TControl> values) { m_List = new List<TControl>(values); }
        private List<TControl> L => m_List ??= new List<TControl>();
        public int Count => m_List?.Count ?? 0;
        public bool IsReadOnly => false;
        public TControl this[int index] { get => L[index]; set => L[index] = value; }
        public void Add(TControl item) => L.Add(item);
        public void Clear() => m_List?.Clear();
        public bool Contains(TControl item) => m_List != null && m_List.Contains(item);
        public void CopyTo(TControl[] array, int arrayIndex) => L.CopyTo(array, arrayIndex);
        public int IndexOf(TControl item) => m_List?.IndexOf(item) ?? -1;
        public void Insert(int index, TControl item) => L.Insert(index, item);
        public bool Remove(TControl item) => m_List != null && m_List.Remove(item);
        public void RemoveAt(int index) => L.RemoveAt(index);
        public void SwapElements(int index1, int index2)
        {
            if (index1 < 0 || index2 < 0 || index1 == index2) return;
            (L[index1], L[index2]) = (L[index2], L[index1]);
        }
        public TControl[] ToArray() => L.ToArray();
        public void Dispose() { }
        public IEnumerator<TControl> GetEnumerator() => L.GetEnumerator();
        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
    }
}
