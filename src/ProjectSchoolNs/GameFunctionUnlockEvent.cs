/*
 * Models game features that can be locked and unlocked, together with serializable unlock actions
 * that apply such changes. GameFunction keeps an IsUnlock flag. Unlock and Lock act only when the
 * flag actually changes, and then run the private handlers, the virtual hook, OnChanged and
 * OnStateChanged in that order. SetDefaultState changes the flag without running handlers or
 * hooks. Each GameFunctionUnlocker subclass turns Unlock and Lock into a call on one module, or
 * into a one-way grant, and supplies a localized message through I18nMgr.
 */
using System;
using FrameworkNs;
using ProjectSchoolNs.DispatchNs;
using ProjectSchoolNs.OrganizationalNs;
using ProjectSchoolNs.SchoolNs;
using UnityEngine;

namespace ProjectSchoolNs
{
    public class GameFunction
    {
        public bool IsUnlock { get; private set; } = false;
        public event Action OnChanged;
        public event Action<bool> OnStateChanged;
        
        public GameFunction()
        {

        }

        /// <summary>
        /// Handlers passed here become the first subscribers; SetUnlockHandle and SetLockHandle can
        /// add more later.
        /// </summary>
        public GameFunction(Action unlock, Action lockEvent = null)
        {
            this.unlock = unlock;
            this.lockEvent = lockEvent;
        }

        public void SetUnlockHandle(Action unlock)
        {
            // Removing before adding stops the same delegate from being subscribed twice when this
            // is called again.
            this.unlock -= unlock;
            this.unlock += unlock;
        }

        public void SetLockHandle(Action lockEvent)
        {
            this.lockEvent -= lockEvent;
            this.lockEvent += lockEvent;
        }

        public void Unlock()
        {
            // Repeated calls do nothing, so handlers run only on a real change from locked to
            // unlocked.
            if (IsUnlock) return;
            IsUnlock = true;
            unlock?.Invoke();
            OnUnlock();
            OnChanged?.Invoke();
            OnStateChanged?.Invoke(true);
        }

        public void Lock()
        {
            if (!IsUnlock) return;
            IsUnlock = false;
            lockEvent?.Invoke();
            OnLock();
            OnChanged?.Invoke();
            OnStateChanged?.Invoke(false);
        }
        
        public void SetDefaultState(bool isUnlock, bool notifyChanged = true)
        {
            // Unlike Unlock and Lock, this runs no handlers or hooks; an unchanged state does
            // nothing, and with notifyChanged false no event fires either.
            if (IsUnlock == isUnlock) return;
            IsUnlock = isUnlock;
            if (!notifyChanged) return;
            OnChanged?.Invoke();
            OnStateChanged?.Invoke(isUnlock);
        }
        
        private event Action unlock;
        private event Action lockEvent;
        
        /// <summary>
        /// Subclass hooks run after the handlers and before the public events.
        /// </summary>
        protected virtual void OnUnlock() { }
        protected virtual void OnLock() { }
    }
    
    [Serializable]
    public abstract class GameFunctionUnlocker
    {
        protected abstract void OnUnlock();
        protected abstract void OnLock();

        public abstract string GetMessage();
        
        public void Unlock()
        {
            OnUnlock();
        }

        public void Lock()
        {
            OnLock();
        }


    }
    
    [Serializable]
    public class ClubGameFunctionUnlocker : GameFunctionUnlocker
    {
        protected override void OnUnlock()
        {
            // Forwards to the club module's ClubFunction; the other module unlockers below follow
            // the same pattern, each with its own module object.
            Module<ClubNs.ClubModule>.Instance.ClubFunction.Unlock();
        }

        protected override void OnLock()
        {
            Module<ClubNs.ClubModule>.Instance.ClubFunction.Lock();
        }
        public override string GetMessage()
        {
            return Framework.I18nMgr.GetText("社团功能开放");
        }
    }

    [Serializable]
    public class CityDispatchFunctionUnlocker : GameFunctionUnlocker
    {
        protected override void OnUnlock()
        {
            Module<DispatchModule>.Instance.DispatchFunction.Unlock();
        }

        protected override void OnLock()
        {
            Module<DispatchModule>.Instance.DispatchFunction.Lock();
        }
        public override string GetMessage()
        {
            return Framework.I18nMgr.GetText("派遣功能开放");
        }
    }

    [Serializable]
    public class CloneFacilityFunctionUnlocker : GameFunctionUnlocker
    {
        protected override void OnUnlock()
        {
        }

        protected override void OnLock()
        {
        }
        public override string GetMessage()
        {
            return Framework.I18nMgr.GetText("复制设施功能开放");
        }
    }

    [Serializable]
    public class DispatchMapUnlocker : GameFunctionUnlocker
    {
        /// <summary>
        /// Map index passed unchanged to DispatchModule's UnlockMap and LockMap.
        /// </summary>
        public int index;
        protected override void OnUnlock()
        {
            Module<DispatchModule>.Instance.UnlockMap(index);
        }

        protected override void OnLock()
        {
            Module<DispatchModule>.Instance.LockMap(index);
        }
        public override string GetMessage()
        {
            return Framework.I18nMgr.GetText("解锁更多可以探索的派遣区域");
        }
        
    }

    [Serializable]
    public class AutoPlanFunctionUnlocker : GameFunctionUnlocker
    {
        protected override void OnUnlock()
        {
            Module<CourseNs.LessonModule>.Instance.AutoPlan.Unlock();
        }

        protected override void OnLock()
        {
            Module<CourseNs.LessonModule>.Instance.AutoPlan.Lock();
        }
        public override string GetMessage()
        {
            return Framework.I18nMgr.GetText("自动排课功能开放");
        }
        
    }
    
    [Serializable]
    public class TeachingPipelineFunctionUnlocker : GameFunctionUnlocker
    {
        protected override void OnUnlock()
        {
            Module<TeachingPipelineModule>.Instance.TeachingPipeline.Unlock();
        }

        protected override void OnLock()
        {
            Module<TeachingPipelineModule>.Instance.TeachingPipeline.Lock();
        }
        
        public override string GetMessage()
        {
            return Framework.I18nMgr.GetText("解锁教学管线");
        }
    }
    
    [Serializable]
    public class FestivalFunctionUnlocker : GameFunctionUnlocker
    {
        protected override void OnUnlock()
        {
            Module<FestivalModule>.Instance.GameFunction.Unlock();
        }

        protected override void OnLock()
        {
            Module<FestivalModule>.Instance.GameFunction.Lock();
        }
        public override string GetMessage()
        {
            return Framework.I18nMgr.GetText("解锁节日功能");
        }
    }
    
    [Serializable]
    public class AddPrincipalPower : GameFunctionUnlocker
    {
        /// <summary>
        /// Amount passed to PrincipalPowerWidget.AddValue on unlock.
        /// </summary>
        public int Percount;
        protected override void OnUnlock()
        {
            // Nothing is added when the root organization has no PrincipalPowerWidget; OnLock is
            // empty, so the addition is never taken back.
            if (Module<OrganizationModule>.Instance.RootOrganization.TryGetModule(out PrincipalPowerWidget powerWidget))
            {
                powerWidget.AddValue(Percount);
            }
        }
        protected override void OnLock()
        {
        }
        public override string GetMessage()
        {
            return Framework.I18nMgr.GetText("为校长室增加额外的管理能力");
        }
    }

    [Serializable]
    public class AddCurrency : GameFunctionUnlocker
    {
        public SchoolNs.Currency data;
        /// <summary>
        /// Defaults to bonus and is passed together with the packet to ModifyCurrency.
        /// </summary>
        public MoneyUseType type = MoneyUseType.bonus;
        
        protected override void OnUnlock()
        {
            // Wraps data in a CurrencyPacket; as with AddPrincipalPower, Lock does nothing, so the
            // grant stays.
            var packet = new CurrencyPacket();
            packet.Set(data);
            Module<SchoolModule>.Instance.ModifyCurrency(packet, type);
        }
        protected override void OnLock()
        {
        }
        public override string GetMessage()
        {
            // {0} is filled with TextTable's text for data.Type.
            return Framework.I18nMgr.GetFormartText("获取额外的{0}补助", "获取额外的{0}补助", TextTable.CurrencyTypeText(data.Type));
        }
        
    }



}
