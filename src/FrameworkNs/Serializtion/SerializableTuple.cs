using System;

namespace FrameworkNs.Serializtion
{
    /// <summary>
    /// A pair that the engine's serializer can store (lower-case fields, as serialized).
    /// </summary>
    [Serializable]
    public class SerializableTuple<T1, T2>
    {
        public T1 item1;
        public T2 item2;

        public SerializableTuple()
        {
        }

        public SerializableTuple(T1 item1, T2 item2)
        {
            this.item1 = item1;
            this.item2 = item2;
        }
    }
}
