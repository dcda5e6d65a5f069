/*
 * Adapts plain delegates to the callback interfaces. A request reports its outcome by calling
 * Succeed or Failed, and each call goes to the action given at construction; the typed variant
 * also passes the result through.
 */
using System;

namespace FrameworkNs
{
    /// <summary>
    /// An IRequestCallback calling the given actions.
    /// </summary>
    public class RequestCallback : IRequestCallback
    {
        private readonly Action onSucceed;
        private readonly Action<string> onFailed;

        /// <summary>
        /// Either action may be null, and the matching call then does nothing, so a caller that
        /// ignores failures can leave out onFailed.
        /// </summary>
        public RequestCallback(Action onSucceed, Action<string> onFailed = null)
        {
            this.onSucceed = onSucceed;
            this.onFailed = onFailed;
        }

        public void Succeed()
        {
            onSucceed?.Invoke();
        }

        public void Failed(string error)
        {
            onFailed?.Invoke(error);
        }
    }

    public class RequestCallback<T> : IRequestCallback<T>
    {
        private readonly Action<T> onSucceed;
        private readonly Action<string> onFailed;

        public RequestCallback(Action<T> onSucceed, Action<string> onFailed = null)
        {
            this.onSucceed = onSucceed;
            this.onFailed = onFailed;
        }

        public void Succeed(T result)
        {
            onSucceed?.Invoke(result);
        }

        public void Failed(string error)
        {
            onFailed?.Invoke(error);
        }
    }
}
