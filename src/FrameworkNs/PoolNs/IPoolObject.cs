namespace FrameworkNs.PoolNs
{
    /// <summary>
    /// An object that a pool hands out again: OnTake runs each time it is taken, OnRecycle each
    /// time it is given back.
    /// </summary>
    public interface IPoolObject
    {
        void OnTake();

        void OnRecycle();
    }
}
