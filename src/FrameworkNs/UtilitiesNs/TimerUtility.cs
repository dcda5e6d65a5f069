using System;
using System.Collections.Generic;

namespace FrameworkNs.UtilitiesNs
{
    public static class TimerUtility
    {
        private static MonoProxy proxy;
        private static readonly List<Action> nextFrame = new List<Action>();
        private static readonly List<Action> running = new List<Action>();

        /// <summary>
        /// Calls action once, at the next frame's update.
        /// </summary>
        public static void NextFrameCall(Action action)
        {
            if (proxy == null)
            {
                MonoProxyUtil.Create(typeof(TimerUtility), out proxy);
                proxy.OnUpdate += RunCalls;
            }
            nextFrame.Add(action);
        }

        private static void RunCalls()
        {
            running.AddRange(nextFrame);
            nextFrame.Clear();
            foreach (var action in running)
            {
                action?.Invoke();
            }
            running.Clear();
        }
    }
}
