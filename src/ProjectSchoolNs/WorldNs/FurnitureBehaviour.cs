/*
 * Base component for scripts attached to a placed furniture instance. It gives them that instance
 * and overridable hooks for init, move, break, repair, destroy, saving, build mode and UI. Init
 * stores the instance and then runs OnInit, while InitTemp stores it without running OnInit. By
 * default breaking runs the pre-move teardown and disables the component, and repairing runs the
 * post-move rebuild and enables it. Subclasses that clean up in OnFurnitureBeforeMove and rebuild
 * in OnFurnitureAfterMove therefore get break and repair handling too.
 */
using System;
using Sirenix.OdinInspector;
using Unity.Mathematics;

namespace ProjectSchoolNs.WorldNs
{
    public class FurnitureBehaviour : SerializedMonoBehaviour
    {
        FurnitureInstance currentFurniture;
        public FurnitureInstance CurrentFurniture => currentFurniture;

        public void Init(FurnitureInstance furnitureInstance)
        {
            currentFurniture = furnitureInstance;
            OnInit();
        }

        public void InitTemp(FurnitureInstance furnitureInstance)
        {
            currentFurniture = furnitureInstance;
        }
        
        protected virtual void OnInit() { }

        public virtual void OnFurnitureBeforeMove() { }

        public virtual void OnFurnitureAfterMove() { }

        public virtual void OnFurnitureDestory() { }

        public virtual void OnFurnitureBreak()
        {
            OnFurnitureBeforeMove();
            this.enabled = false;
        }

        public virtual void OnFurnitureRepair()
        {
            OnFurnitureAfterMove();
            this.enabled = true;
        }

        public virtual bool IsLocked(out string reason)
        {
            reason = null;
            return false;
        }

        public virtual void OnFurnitureSpawnAnimationEnd()
        {
        }

        public virtual void LoadPO(string str)
        {
        }

        public virtual string SavePO()
        {
            return null;
        }

        public virtual void OnFurnitureLevelUp(FurnitureInstance oldFurniture)
        {
        }

        public virtual Type GetUIWidget()
        {
            return null;
        }

        public virtual void OnStartBuild()
        {
        }

        public virtual void OnEndBuild()
        {
        }

        public virtual void OnUpdateBuild()
        {
            
        }
    }
}
