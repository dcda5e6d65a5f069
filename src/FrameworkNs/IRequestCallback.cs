namespace FrameworkNs
{
    /// <summary>
    /// The outcome of a request: Succeed, or Failed with an error text (null when unknown).
    /// </summary>
    public interface IRequestCallback
    {
        void Succeed();

        void Failed(string error);
    }

    /// <summary>
    /// The outcome of a request that gives a result.
    /// </summary>
    public interface IRequestCallback<in T>
    {
        void Succeed(T result);

        void Failed(string error);
    }
}
