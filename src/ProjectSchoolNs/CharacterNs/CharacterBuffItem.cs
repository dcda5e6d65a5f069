/*
 * Tracks one buff applied to one character. The constructor takes the buff's duration and effect
 * list, and SetCharacterEntity must run before ActiveBuff, because nothing is valid until then.
 * ActiveBuff either ticks the effects once or hands Tick to a repeating TaskRunner task. It then
 * schedules AutoDeActiveBuff after the duration, raises OnBuffChanged and spawns FX. CleanBuff
 * undoes all of that. The two deactivation entry points differ only in whether the item also
 * leaves the character's Buffs list.
 */
using System.Collections.Generic;
using Zennerix;
using Zennerix.CharacterSystem;
using static Zennerix.TaskRunner;
using ProjectSchoolNs.Core.CharacterSystem;
using ProjectSchoolNs.TagBuffNs;
using UnityEngine;

namespace ProjectSchoolNs.CharacterNs
{
    public class CharacterBuffItem
    {
        public long BuffId => buffData.id;
        public Buff BuffData => buffData;
        public List<EffectData> Effects => effects;

        /// <summary>
        /// False until SetCharacterEntity sees both a buff and a character, and every public action
        /// is a no-op while false.
        /// </summary>
        private bool isValid;
        private Buff buffData;
        private CharacterEntity characterEntity;
        private List<EffectData> effects = new(2);
        private TaskObj task;
        private TaskObj repeatTask;
        private float duration;
        /// <summary>
        /// Version numbers returned with each scheduled task; CleanBuff passes them back so
        /// CancelTask targets exactly the scheduling made here.
        /// </summary>
        private int version;
        private int repeatVer;

        private ParticleEffectElementGroup FXinstance;

        /// <summary>
        /// overwrideDuration replaces buff.duration only when positive, so the default -1 (or 0)
        /// keeps the buff's own duration, while 3.5 forces 3.5 seconds.
        /// </summary>
        public CharacterBuffItem(Buff buff, float overwrideDuration = -1)
        {
            this.buffData = buff;
            if (buff)
            {
                duration = buff.duration;
                buff.GetEffectInstances(effects);
            }


            if (overwrideDuration > 0)
                duration = overwrideDuration;
        }

        public void SetCharacterEntity(CharacterEntity characterEntity)
        {
            this.characterEntity = characterEntity;
            isValid = buffData && characterEntity != null;
        }

        public void ActiveBuff()
        {
            if (!isValid)
            {
                return;
            }

            if (BuffData.isRepeat)
            {
                if (SingletonMonoBehaviour<TaskRunner>.Instance != null)
                {
                    // Repeating buffs are not ticked directly here; their effects run only when
                    // the runner calls Tick every repeatTime.
                    repeatTask = SingletonMonoBehaviour<TaskRunner>.Instance.RunRepeatTask(out repeatVer, BuffData.repeatTime, false, Tick);
                }
            }
            else
            {
                Tick();
            }

            if (SingletonMonoBehaviour<TaskRunner>.Instance != null)
            {
                // Expiry timer: after duration it calls AutoDeActiveBuff, which removes the buff
                // and cleans it up.
                task = SingletonMonoBehaviour<TaskRunner>.Instance.RunDelayTask(out version, duration, false,
                    AutoDeActiveBuff);
            }

            characterEntity.CharacterInfo.OnBuffChanged?.Invoke();

            if (buffData.FX != null)
                FXinstance = ParticleEffectElementGroup.Create(buffData.FX, characterEntity, Vector3.up);
        }

        public float GetLeftTime()
        {
            // Assumes a TaskRunner instance exists and that ActiveBuff has already set task.
            return SingletonMonoBehaviour<TaskRunner>.Instance.GetTaskLeftTime(task);
        }

        private void Tick()
        {
            if (!isValid)
            {
                return;
            }

            // Null entries in the effect list are skipped rather than failing the loop.
            for (int i = 0; i < effects.Count; i++)
            {
                effects[i]?.OnTick(characterEntity);
            }
        }

        private void CleanBuff()
        {
            if (!isValid)
            {
                return;
            }

            for (int i = 0; i < effects.Count; i++)
            {
                effects[i]?.OnEnd(characterEntity);
            }

            FXinstance?.Hide();
            FXinstance = null;

            if (SingletonMonoBehaviour<TaskRunner>.Instance)
                SingletonMonoBehaviour<TaskRunner>.Instance.CancelTask(task, version);

            // The repeat task is cancelled only when it was created, i.e. for repeating buffs that
            // had a runner.
            if (repeatTask != null)
                SingletonMonoBehaviour<TaskRunner>.Instance.CancelTask(repeatTask, repeatVer);

            characterEntity.CharacterInfo.OnBuffChanged?.Invoke();
        }

        public void DeActiveBuff()
        {
            // Unlike AutoDeActiveBuff, this leaves the character's Buffs list untouched, so the
            // caller must remove the item itself.
            CleanBuff();
        }

        public void AutoDeActiveBuff()
        {
            // Removal happens before CleanBuff, so handlers of the OnBuffChanged raised there
            // already see the list without this buff.
            characterEntity.CharacterInfo.Buffs.Remove(this);
            CleanBuff();
        }
    }
}
