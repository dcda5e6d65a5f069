using System.Collections;
using UnityEngine;

namespace FrameworkNs
{
    /// <summary>
    /// A coroutine started by the CoroutineManager; IsDone once it ended or was stopped.
    /// </summary>
    public class CoroutineOperate
    {
        public Coroutine Coroutine { get; internal set; }
        public bool IsDone { get; internal set; }

        internal IEnumerator Run(IEnumerator routine)
        {
            yield return routine;
            IsDone = true;
        }
    }
}
