// Stand-in for the Unity.Collections package: NativeArray<T> on a managed array, Allocator; Unity.Jobs/UnityEngine.Jobs names the files import.
using System;
using System.Collections;
using System.Collections.Generic;

namespace Unity.Collections
{
    public enum Allocator { Invalid, None, Temp, TempJob, Persistent, AudioKernel, Domain }
    public enum NativeArrayOptions { UninitializedMemory, ClearMemory }
    [AttributeUsage(AttributeTargets.Field | AttributeTargets.Parameter)] public sealed class ReadOnlyAttribute : Attribute { }

    public struct NativeArray<T> : IDisposable, IEnumerable<T>, IEquatable<NativeArray<T>> where T : struct
    {
        T[] m_Array;
        /// <summary>
        /// The allocator is ignored and memory is always cleared, even for UninitializedMemory.
        /// Unity leaves such memory unset.
        /// </summary>
        public NativeArray(int length, Allocator allocator, NativeArrayOptions options = NativeArrayOptions.ClearMemory) { m_Array = new T[length]; }
        public NativeArray(T[] array, Allocator allocator) { m_Array = (T[])array.Clone(); }
        public NativeArray(NativeArray<T> array, Allocator allocator) { m_Array = (T[])array.m_Array.Clone(); }
        public int Length => m_Array?.Length ?? 0;
        public bool IsCreated => m_Array != null;
        public T this[int index] { get => m_Array[index]; set => m_Array[index] = value; }
        public T[] ToArray() => (T[])m_Array.Clone();
        public void CopyFrom(T[] array) => Array.Copy(array, m_Array, m_Array.Length);
        public void CopyFrom(NativeArray<T> array) => Array.Copy(array.m_Array, m_Array, m_Array.Length);
        public void CopyTo(T[] array) => Array.Copy(m_Array, array, m_Array.Length);
        public void Dispose() { m_Array = null; }
        public IEnumerator<T> GetEnumerator() => ((IEnumerable<T>)(m_Array ?? new T[0])).GetEnumerator();
        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
        public bool Equals(NativeArray<T> other) => m_Array == other.m_Array;
        public override bool Equals(object o) => o is NativeArray<T> n && Equals(n);
        public override int GetHashCode() => m_Array?.GetHashCode() ?? 0;
    }
}

namespace Unity.Collections.LowLevel.Unsafe
{
    public static class UnsafeUtility
    {
        public static int SizeOf<T>() where T : struct => System.Runtime.CompilerServices.Unsafe.SizeOf<T>();
    }
}

namespace Unity.Jobs
{
    public struct JobHandle
    {
        /// <summary>
        /// Complete does nothing and IsCompleted is always true, where Unity waits for and tracks
        /// scheduled jobs.
        /// </summary>
        public bool IsCompleted => true;
        public void Complete() { }
    }
}

namespace UnityEngine.Jobs
{
    public struct TransformAccess
    {
        public Vector3 position { get; set; }
        public Quaternion rotation { get; set; }
    }
}
