/*
 * Starts a routine on the framework's hidden behaviour through the wrapper that
 * CoroutineOperate.Run makes, and keeps the returned Unity coroutine in that operate so it can be
 * stopped later; an operate that is null or already done is left alone.
 */
using System.Collections;

namespace FrameworkNs
{
    /// <summary>
    /// Runs coroutines for objects that are not behaviours, on the framework's hidden object.
    /// </summary>
    public class CoroutineManager : Singleton<CoroutineManager>
    {
        public CoroutineOperate StartCoroutine(IEnumerator routine)
        {
            var operate = new CoroutineOperate();
            operate.Coroutine = FrameworkBehaviour.Instance.StartCoroutine(operate.Run(routine));
            return operate;
        }

        public void StopCoroutine(CoroutineOperate operate)
        {
            if (operate == null || operate.IsDone)
            {
                return;
            }
            if (operate.Coroutine != null)
            {
                FrameworkBehaviour.Instance.StopCoroutine(operate.Coroutine);
            }
            operate.IsDone = true;
        }
    }
}
