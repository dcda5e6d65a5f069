/*
 * Runs one-off actions a given number of frames later, driven by the update event of a proxy
 * created on the first request. Each run moves the pending list into running, then re-queues every
 * call with more than one frame left at one less and invokes the rest. Calls queued by an action
 * go to the emptied list and wait for a later run.
 */
using System;
using System.Collections.Generic;

namespace FrameworkNs.UtilitiesNs
{
    public static class TimerUtility
    {
        private static MonoProxy proxy;
        private static readonly List<KeyValuePair<Action, int>> nextFrame = new List<KeyValuePair<Action, int>>();
        private static readonly List<KeyValuePair<Action, int>> running = new List<KeyValuePair<Action, int>>();

        /// <summary>
        /// Calls action once, at the update frameCount frames later (the next frame by default).
        /// </summary>
        public static void NextFrameCall(Action action, int frameCount = 1)
        {
            if (proxy == null)
            {
                MonoProxyUtil.Create(typeof(TimerUtility), out proxy);
                proxy.OnUpdate += RunCalls;
            }
            nextFrame.Add(new KeyValuePair<Action, int>(action, Math.Max(1, frameCount)));
        }

        private static void RunCalls()
        {
            running.AddRange(nextFrame);
            nextFrame.Clear();
            foreach (var call in running)
            {
                // Example: a frameCount of 3 is re-queued as 2, then as 1, and runs on the third
                // update.
                if (call.Value > 1)
                {
                    nextFrame.Add(new KeyValuePair<Action, int>(call.Key, call.Value - 1));
                    continue;
                }
                call.Key?.Invoke();
            }
            running.Clear();
        }
    }
}
