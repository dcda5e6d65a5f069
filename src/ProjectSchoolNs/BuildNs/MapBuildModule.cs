/*
 * Tracks whether the map is in build mode and whether deleting is locked, and raises an event when
 * either one changes. Build mode is on while at least one build panel is registered. Deleting is
 * locked while any locker object holds the lock. OnLoad must run before the first update, because
 * it creates the mouse helper that each update drives.
 */
using System.Collections.Generic;
using UnityEngine;
using FrameworkNs;
using Zennerix.CharacterSystem;
using ProjectSchoolNs.UINs;
using ProjectSchoolNs.WorldNs;
using Sirenix.OdinInspector;

namespace ProjectSchoolNs.BuildNs
{
    public class MapBuildModule : Module<MapBuildModule>, IUpdatable
    {
        private HashSet<UI_BuildMode_BasePanel> buildModePanels = new HashSet<UI_BuildMode_BasePanel>();
        private LogicLock deleteLock = new LogicLock();
        private MapBuildMouseHelper mapBuildMouseHelper;
        public event System.Action OnBuildModeChanged;
        public bool IsBuildMode => buildModePanels.Count > 0;
        public event System.Action OnDeleteLockStateChanged;
        public bool IsLockDelete => deleteLock.IsLocked;
        public MapBuildMouseHelper MapBuildMouseHelper => mapBuildMouseHelper;
        protected override void OnLoad()
        {
            base.OnLoad();
            mapBuildMouseHelper = new MapBuildMouseHelper();
        }
        void IUpdatable.OnUpdate(float dt)
        {
            mapBuildMouseHelper.Update();
        }
        /// <summary>
        /// Matches panels whose Unity object has been destroyed. Registering or unregistering
        /// therefore also drops stale entries that would otherwise keep build mode on.
        /// </summary>
        private static System.Predicate<UI_BuildMode_BasePanel> clearEmpty = t => !t;
        public void RegisterDeleteLocker(object locker)
        {
            // The lock state is compared before and after, so the event fires only on a real
            // transition, such as the first locker arriving or the last one leaving. A handler
            // exception is logged rather than thrown back to the caller.
            var actLocked = deleteLock.IsLocked;
            deleteLock.Lock(locker);
            if (actLocked == deleteLock.IsLocked) return;
            try
            {
                OnDeleteLockStateChanged?.Invoke();
            }
            catch (System.Exception e)
            {
                Debug.LogException(e);
            }
        }
        public void UnregisterDeleteLocker(object locker)
        {
            var actLocked = deleteLock.IsLocked;
            deleteLock.Unlock(locker);
            if (actLocked == deleteLock.IsLocked) return;
            try
            {
                OnDeleteLockStateChanged?.Invoke();
            }
            catch (System.Exception e)
            {
                Debug.LogException(e);
            }
        }
        public void RegisterBuildPanel(UI_BuildMode_BasePanel buildPanel)
        {
            if(buildPanel == null) return;
            // A panel already in the set returns here, so registering it twice raises no second
            // event.
            if(!buildModePanels.Add(buildPanel)) return;
            buildModePanels.RemoveWhere(clearEmpty);
            OnBuildModeChanged?.Invoke();
        }
        public void UnregisterBuildPanel(UI_BuildMode_BasePanel buildPanel)
        {
            if(buildPanel == null) return;
            if(!buildModePanels.Remove(buildPanel)) return;
            buildModePanels.RemoveWhere(clearEmpty);
            OnBuildModeChanged?.Invoke();
        }
    }
}
