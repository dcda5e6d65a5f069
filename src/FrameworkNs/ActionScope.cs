using System;

namespace FrameworkNs
{
    /// <summary>
    /// Runs onEnter when made and onExit when disposed, so a using block puts a state back even
    /// when it is left by an exception.
    /// </summary>
    public class ActionScope : IDisposable
    {
        private Action onExit;

        public ActionScope(Action onExit)
        {
            this.onExit = onExit;
        }

        public ActionScope(Action onEnter, Action onExit)
        {
            this.onExit = onExit;
            onEnter?.Invoke();
        }

        public void Dispose()
        {
            var action = onExit;
            onExit = null;
            action?.Invoke();
        }
    }
}
