using System;

namespace FrameworkNs
{
    /// <summary>
    /// A stored call, for UI elements that keep what to do when they are used.
    /// </summary>
    public interface ICallback
    {
        void Invoke();
    }

    public interface ICallback<in T>
    {
        void Invoke(T arg);
    }

    public interface IResultCallback<out TResult>
    {
        TResult Invoke();
    }

    public class Callback<T> : ICallback<T>
    {
        private readonly Action<T> callback;

        public Callback(Action<T> callback)
        {
            this.callback = callback;
        }

        public void Invoke(T arg)
        {
            callback?.Invoke(arg);
        }
    }

    /// <summary>
    /// Calls back with the user data given when it was made.
    /// </summary>
    public class UserDataCallback<TUserData> : ICallback
    {
        private readonly TUserData userData;
        private readonly Action<TUserData> callback;

        public UserDataCallback(TUserData userData, Action<TUserData> callback)
        {
            this.userData = userData;
            this.callback = callback;
        }

        public void Invoke()
        {
            callback?.Invoke(userData);
        }
    }

    /// <summary>
    /// Calls back with the user data given when it was made and the argument of the call.
    /// </summary>
    public class UserDataCallback<TUserData, T> : ICallback<T>
    {
        private readonly TUserData userData;
        private readonly Action<TUserData, T> callback;

        public UserDataCallback(TUserData userData, Action<TUserData, T> callback)
        {
            this.userData = userData;
            this.callback = callback;
        }

        public void Invoke(T arg)
        {
            callback?.Invoke(userData, arg);
        }
    }

    public class ResultCallback<TResult> : IResultCallback<TResult>
    {
        private readonly Func<TResult> callback;

        public ResultCallback(Func<TResult> callback)
        {
            this.callback = callback;
        }

        public TResult Invoke()
        {
            return callback != null ? callback() : default;
        }
    }

    public class UserDataResultCallback<TUserData, TResult> : IResultCallback<TResult>
    {
        private readonly TUserData userData;
        private readonly Func<TUserData, TResult> callback;

        public UserDataResultCallback(TUserData userData, Func<TUserData, TResult> callback)
        {
            this.userData = userData;
            this.callback = callback;
        }

        public TResult Invoke()
        {
            return callback != null ? callback(userData) : default;
        }
    }
}
