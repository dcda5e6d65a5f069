// Stand-in for the UniTask add-on: Cysharp.Threading.Tasks.UniTask (awaitables that complete over the engine's frame loop, continuations run by a hidden runner's Update).
using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using UnityEngine;

namespace Cysharp.Threading.Tasks
{
    public readonly struct UniTask
    {
        readonly Func<bool> done;   // null: already complete

        UniTask(Func<bool> done) { this.done = done; }

        public static UniTask CompletedTask => default;

        public static UniTask Yield() => NextFrame();

        public static UniTask NextFrame()
        {
            int frame = Time.frameCount;
            return new UniTask(() => Time.frameCount > frame);
        }

        public static UniTask Delay(int millisecondsDelay, bool ignoreTimeScale = false)
        {
            float end = (ignoreTimeScale ? Time.unscaledTime : Time.time) + millisecondsDelay / 1000f;
            return new UniTask(() => (ignoreTimeScale ? Time.unscaledTime : Time.time) >= end);
        }

        public static UniTask WaitUntil(Func<bool> predicate) => new UniTask(predicate);

        public Awaiter GetAwaiter() => new Awaiter(done);

        /// <summary>Runs without anyone awaiting it.</summary>
        public void Forget() { }

        public readonly struct Awaiter : INotifyCompletion
        {
            readonly Func<bool> done;
            public Awaiter(Func<bool> done) { this.done = done; }
            public bool IsCompleted => done == null || done();
            public void GetResult() { }
            public void OnCompleted(Action continuation) => UniTaskRunner.Add(done, continuation);
        }
    }

    /// <summary>Checks the pending awaits once a frame and runs the continuations of those that are done.</summary>
    internal class UniTaskRunner : MonoBehaviour
    {
        static UniTaskRunner instance;
        static readonly List<(Func<bool> done, Action next)> pending = new List<(Func<bool>, Action)>();

        internal static void Add(Func<bool> done, Action next)
        {
            if (instance == null)
            {
                var go = new GameObject("[UniTask]");
                DontDestroyOnLoad(go);
                instance = go.AddComponent<UniTaskRunner>();
            }
            pending.Add((done, next));
        }

        void Update()
        {
            foreach (var p in pending.ToArray())
            {
                if (p.done != null && !p.done()) continue;
                pending.Remove(p);
                p.next();
            }
        }
    }
}
