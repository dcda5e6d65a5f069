/*
 * Disposable scope that records the focused GameObject and locks focus changes on the
 * FocusManager. On Dispose it unlocks at once if nothing was recorded. Otherwise it waits two
 * frames, then unlocks and refocuses the recorded object through FocusUtil.TryFocusTarget.
 */
using FrameworkNs;
using UnityEngine;

namespace ProjectSchoolNs.FocusNs
{
    /// <summary>
    /// 用于锁定当前焦点，比如在鼠标中，需要想切换输入设备时，快速切换焦点对象需要锁定
    /// </summary>
    public class LockFocusScope : System.IDisposable
    {
        GameObject focusGameObject;
        
        public LockFocusScope()
        {
            this.focusGameObject = Singleton<FocusManager>.Instance.CurrentFocusGameObject;
            Singleton<FocusManager>.Instance.FocusChangeLock.Lock(this);
        }
        
        
        public virtual void Dispose()
        {
            var focusGo = focusGameObject;
            
            // Cleared first, so a second Dispose takes the immediate-unlock path.
            focusGameObject = null;
            
            // 为了保证是从其他类型的设备切换至鼠标此时鼠标才会又焦点
            if (focusGo == false)
            {
                Singleton<FocusManager>.Instance.FocusChangeLock.Unlock(this);
                return;
            }
            
            Singleton<TimerManager>.Instance.AddDelayFrameCall(2, () =>
            {
                Singleton<FocusManager>.Instance.FocusChangeLock.Unlock(this);
                FocusUtil.TryFocusTarget(focusGo);
            }, TimerScope.Global);
        }
    }
}
