namespace FrameworkNs.PoolNs
{
    /// <summary>
    /// A pool that hands out objects and takes them back.
    /// </summary>
    public interface IObjectPool<T>
    {
        T TakeOne();

        void Recycle(T obj);
    }
}
