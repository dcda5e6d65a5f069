using UnityEngine;

namespace FrameworkNs
{
    /// <summary>
    /// Drives the framework from the engine's frame loop: each frame the updatables, the timers
    /// and the started modules are updated, then the modules late-updated and the end-of-frame
    /// calls run. One hidden object holds it; it also runs the framework's coroutines.
    /// </summary>
    public class FrameworkBehaviour : SingletonMonoBehaviour<FrameworkBehaviour>
    {
        private void Update()
        {
            var dt = Time.deltaTime;
            if (Singleton<UpdatableManager>.HasInstance)
            {
                UpdatableManager.Instance.Update(dt);
            }
            if (Singleton<TimerManager>.HasInstance)
            {
                TimerManager.Instance.Update();
            }
            Framework.ModuleMgr?.Update(dt);
        }

        private void LateUpdate()
        {
            Framework.ModuleMgr?.LateUpdate(Time.deltaTime);
            if (Singleton<TimerManager>.HasInstance)
            {
                TimerManager.Instance.LateUpdate();
            }
        }
    }
}
