using System;

namespace FrameworkNs.Serializtion
{
    /// <summary>
    /// A serializable pair with value semantics, read like a ValueTuple.
    /// </summary>
    [Serializable]
    public struct SerializableValueTuple<T1, T2>
    {
        public T1 Item1;
        public T2 Item2;

        public SerializableValueTuple(T1 item1, T2 item2)
        {
            Item1 = item1;
            Item2 = item2;
        }

        public void Deconstruct(out T1 item1, out T2 item2)
        {
            item1 = Item1;
            item2 = Item2;
        }
    }
}
