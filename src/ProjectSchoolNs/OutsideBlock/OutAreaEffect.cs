/*
 * Defines the effects an outside plot applies while a content is active. Each effect is a
 * serializable object with virtual hooks that OutsideBlock drives. A block copies each effect from
 * its content asset and calls Initialize to store itself in parient. It then calls OnOpen for a
 * freshly opened content or OnResume for one restored from a save, ticks OnUpdate each frame, and
 * calls OnClose when the content is replaced. Subclasses either only carry display data, or push a
 * change into another module on open or resume and take it back on close: a salary discount, an
 * influence entry, or a daily event circle.
 */
using System.Collections.Generic;
using FrameworkNs;
using Helpers2;
using Zennerix;
using Zennerix.MissionSystem;
using ProjectSchoolNs.CharacterNs;
using ProjectSchoolNs.InfluenceNs;
using ProjectSchoolNs.MissionNs;
using ProjectSchoolNs.TimeNs;
using ProjectSchoolNs.WorldNs;
using Sirenix.Serialization;
using UnityEngine;
using EventCircleNs = ProjectSchoolNs.EventCircleNs;
using ActorFinder;
using static FrameworkNs.Framework;

namespace ProjectSchoolNs.OutsideBlock
{
    /// <summary>
    /// Base for every plot effect; describe1 and describe2 give the title and value text of its
    /// inspector row, and ShowInfo and Icon decide whether and how that row appears.
    /// </summary>
    public abstract class OutAreaEffect
    {
        [UniqueId]
        public long id;

        public abstract string describe1 { get; }
        public abstract string describe2 { get; }
        public bool ShowInfo;
        public Sprite Icon;

        /// <summary>
        /// Set by Initialize to the block that owns this copy; OutAreaTriggerEventCircleV2 searches
        /// its transform for a spawn point.
        /// </summary>
        public OutsideBlock parient;

        /// <summary>
        /// 该效果被创建
        /// </summary>
        public virtual void Initialize(OutsideBlock block)
        {
            parient = block;
        }

        /// <summary>
        /// 效果被激活
        /// </summary>
        public virtual void OnOpen()
        {

        }

        /// <summary>
        /// 效果是否继续
        /// </summary>
        public virtual void OnResume()
        {
            
        }

        /// <summary>
        /// 每天刷新
        /// </summary>
        public virtual void OnDayStart()
        {
            
        }

        /// <summary>
        /// 逐帧刷新
        /// </summary>
        public virtual void OnUpdate(float dt)
        {
            
        }

        /// <summary>
        /// 效果被关闭
        /// </summary>
        public virtual void OnClose()
        {
            
        }

        /// <summary>
        /// OutsideBlockInspector parents any non-null result under its button group; the base adds
        /// no control.
        /// </summary>
        public virtual GameObject OnGetInspectorUI()
        {
            return null;
        }
    }

    /// <summary>
    /// Holds only its texts and a GameEvent in eventPerDay; it overrides no lifecycle hook, so
    /// opening or closing its content changes nothing beyond the inspector row.
    /// </summary>
    public class OutAreaTriggerEvent : OutAreaEffect
    {
        public I18nText describe1Text;
        public I18nText describe2Text;
        public GameEvent eventPerDay;

        public override string describe1 => describe1Text.GetText();
        public override string describe2 => describe2Text.GetText();
    }

    
    /// <summary>
    /// Adds a teacher salary discount, keyed by the string in reason, while the content is active.
    /// </summary>
    public class ModifyTeacherSalaryDiscountEvent:OutAreaEffect
    {
        public I18nText describe1Text;
        public I18nText describe2Text;
        public string reason;
        public float TeacherSalaryDiscountAdded;

        public override string describe1 => describe1Text.GetText();
        public override string describe2 => describe2Text.GetText();

        public override void OnOpen()
        {
            base.OnOpen();
            Module<CharacterModule>.Instance.StaffSubModule.AddSalaryDiscount(reason, TeacherSalaryDiscountAdded);
        }

        public override void OnResume()
        {
            base.OnResume();
            // Repeats the add because a block restored by LoadContent calls OnResume and never
            // OnOpen.
            Module<CharacterModule>.Instance.StaffSubModule.AddSalaryDiscount(reason, TeacherSalaryDiscountAdded);
        }

        public override void OnClose()
        {
            base.OnClose();
            // Removal is keyed by reason, the same string passed when adding.
            Module<CharacterModule>.Instance.StaffSubModule.RemoveSalaryDiscount(reason);
        }
    }

    /// <summary>
    /// Adds an influence entry of modifyValue to InfluenceModule's list while the content is
    /// active, labelled by reason.
    /// </summary>
    public class InfluenceEffect : OutAreaEffect
    {
        public int modifyValue;
        public I18nText reason;

        public override string describe1
        {
            get { return I18nMgr.GetFormartText("影响力", "影响力", reason);}
        }

        public override string describe2
        {
            get{return TextTable.GetTwoColorNumber(modifyValue);}
        }

        /// <summary>
        /// Kept so OnClose can reach the entry this copy added.
        /// </summary>
        private InfluenceModule.InfluenceAdded added;
        public override void OnOpen()
        {
            base.OnOpen();

            added = new InfluenceModule.InfluenceAdded(reason.Value,reason.GetText(), modifyValue, 999999);
            
            Module<InfluenceModule>.Instance.InfluenceAddedList.Add(added);
        }

        public override void OnResume()
        {
            base.OnResume();
            // Builds and adds a new entry exactly as a fresh open does.
            this.OnOpen();
        }

        public override void OnClose()
        {
            base.OnClose();

            // The entry stays in InfluenceAddedList; closing only sets its remaing field to 0.
            added.remaing = 0;
        }
    }

    /// <summary>
    /// Carries a character condition and a character event effect with its texts; it overrides no
    /// lifecycle hook.
    /// </summary>
    public class SkySchoolPoint : OutAreaEffect
    {
        public I18nText describe1Text;
        public I18nText describe2Text;

        public CharacterCondition selecter;

        public CharacterEventEffect effect;

        public override string describe1 => describe1Text.GetText();
        public override string describe2 => describe2Text.GetText();
    }

    
    /// <summary>
    /// Spawns an event circle from createTemplate once per in-game day, when the time of day is
    /// inside TriggerDayHours, and stops that circle when the content closes.
    /// </summary>
    public class OutAreaTriggerEventCircleV2 : OutAreaEffect
    {
        public I18nText describe1Text;
        public I18nText describe2Text;
        public EventCircle.EventCircleInstanceV2 createTemplate;
        /// <summary>
        /// -1 keeps the template's priority; any other value replaces the created circle's
        /// priority.
        /// </summary>
        public int OverwridePriority = -1;

        /// <summary>
        /// Name of a child under the owning block where the circle is placed; empty or not found
        /// leaves the circle where it was created.
        /// </summary>
        public string PointName;

        /// <summary>
        /// Maps a role key to the actor finder whose results fill that key's character list when a
        /// circle is created.
        /// </summary>
        public Dictionary<string,I_ActorFindConfig> ActorFindConfigs;

        /// <summary>
        /// Only the most recently created circle is kept, so OnClose stops that one alone.
        /// </summary>
        EventCircle.EventCircleInstanceV2 currentInstance;

        /// <summary>
        /// Inclusive window, x the first hour and y the last: with 7 to 18, an update at 6.9 does
        /// nothing and the first update at or after 7 fires; if no update runs inside the window,
        /// that day gets no circle.
        /// </summary>
        public Vector2 TriggerDayHours = new Vector2(7, 18);
        public override string describe1 => describe1Text.GetText();
        public override string describe2 => describe2Text.GetText();

        public override void OnDayStart()
        {
            base.OnDayStart();
            todayIsTrigger = false;
        }

        /// <summary>
        /// Set once the event fires and cleared at day start, so the event fires at most
        /// once per in-game day.
        /// </summary>
        bool todayIsTrigger = false;
        public override void OnUpdate(float dt)
        {
            base.OnUpdate(dt);

            if(todayIsTrigger)
                return;

            if(Module<TimeModule>.Instance.DayHours>= TriggerDayHours.x && Module<TimeModule>.Instance.DayHours <= TriggerDayHours.y)
            {
                 TriggerEventCircle(PointName);
                todayIsTrigger = true;
            }
        }

        public override void OnClose()
        {
            base.OnClose();

            // Skips a circle that was never created or is already destroyed.
            if (currentInstance != null && currentInstance.isDestroy == false)
            {
                currentInstance.Stop();
            }
        }

        void TriggerEventCircle(string pointName)
        {
            Dictionary<string, List<Zennerix.CharacterSystem.CharacterEntity>> list = new Dictionary<string, List<Zennerix.CharacterSystem.CharacterEntity>>();

            foreach (var variable in ActorFindConfigs)
            {
                // Every config is queried anew on each trigger, and its result is copied into a
                // new list under the same key.
                list.Add(variable.Key, new List<Zennerix.CharacterSystem.CharacterEntity>(variable.Value.GetActorList( - 1, default(Vector3))));
            }


            this.currentInstance = Module<EventCircleNs.EventCircleModule>.Instance
                                       .CreateEventCircleFromCharacterList(createTemplate, list);


            // temp starts as the circle's own transform, so when no point is found the position
            // and rotation below are set to their current values.
            Transform temp = this.currentInstance.transform;

            if (!string.IsNullOrEmpty(pointName))
            {
                // DeepFindChild searches below the owning block's transform by name.
                Transform target = parient.transform.DeepFindChild(pointName);
                if (target != null)
                {
                    temp = target;
                }
            }

            this.currentInstance.transform.position = temp.position;
            this.currentInstance.transform.rotation = temp.rotation;

            if (OverwridePriority != -1)
            {
                this.currentInstance.priority = OverwridePriority;
            }
        }
    }
}
