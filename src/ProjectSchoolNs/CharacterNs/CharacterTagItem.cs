/*
 * Applies one tag to one character. The constructor splits the tag's effects into a one-shot list
 * and a repeating list. Active ticks the one-shot effects once, starts a repeat timer for the
 * repeating list when the tag repeats, raises OnTagChanged and spawns FX. Unlike a buff, a tag has
 * no expiry timer and stays until DeActive is called. CharacterTagItemCompare sorts tags by
 * whether they are positive, mixed or negative.
 */
using System.Collections.Generic;
using Zennerix;
using Zennerix.CharacterSystem;
using ProjectSchoolNs.Core.CharacterSystem;
using ProjectSchoolNs.TagBuffNs;

using static Zennerix.TaskRunner;
using UnityEngine;

namespace ProjectSchoolNs.CharacterNs
{
    public class CharacterTagItem
    {
        public long TagId => tag.id;
        public List<EffectData> Effects => effects;
        public List<EffectData> RepeateEffects => repeateEffects;
        public Tag Tag => tag;
        private bool isValid;
        private Tag tag;
        private CharacterEntity characterEntity;
        private ParticleEffectElementGroup FXinstance;
        private List<EffectData> effects = new(2);
        private List<EffectData> repeateEffects = new(2);

        private TaskObj task;
        private TaskObj repeatTask;
        private int repeatVer;

        public CharacterTagItem(Tag tag)
        {
            this.tag = tag;
            if (tag)
                tag.GetTagEffectInstances(effects, repeateEffects);
        }

        public void SetCharacterEntity(CharacterEntity characterEntity)
        {
            this.characterEntity = characterEntity;
            // Every later call checks this flag, so Active and DeActive do nothing until a tag and
            // character are both present.
            isValid = tag && characterEntity != null;
        }

        public void Active()
        {
            if (!isValid)
            {
                return;
            }

            if (tag.isRepeat)
                repeatTask = SingletonMonoBehaviour<TaskRunner>.Instance.RunRepeatTask(out repeatVer, tag.repeatTime, false, Tick);

            // One-shot effects run exactly once at activation, while repeateEffects run only
            // through Tick.
            for (int i = 0; i < effects.Count; i++)
            {
                effects[i]?.OnTick(characterEntity);
            }

            characterEntity.CharacterInfo.OnTagChanged?.Invoke();

            if (tag.FX != null)
                FXinstance = ParticleEffectElementGroup.Create(tag.FX, characterEntity, Vector3.up);
        }

        private void Tick()
        {
            if (!isValid)
            {
                return;
            }

            for (int i = 0; i < repeateEffects.Count; i++)
            {
                repeateEffects[i]?.OnTick(characterEntity);
            }
        }

        /// <summary>
        /// OnEnd is called on the effects list here; repeateEffects receive no OnEnd call and
        /// simply stop when the repeat task is cancelled.
        /// </summary>
        public void DeActive()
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

            if (repeatTask != null)
                SingletonMonoBehaviour<TaskRunner>.Instance.CancelTask(repeatTask, repeatVer);

            characterEntity.CharacterInfo.OnTagChanged?.Invoke();
        }
    }

    /// <summary>
    /// Ranks Positive as 1, Mixed as 0 and Negative as -1. With Reverse false the order is
    /// descending, so Positive tags come first. With Reverse true, Negative tags come first.
    /// </summary>
    public class CharacterTagItemCompare : IComparer<CharacterTagItem>
    {
        public bool Reverse;

        public int Compare(CharacterTagItem x, CharacterTagItem y)
        {
            // Any tag type outside the three cases keeps 0 and sorts alongside Mixed.
            int valueX = 0;
            switch (x.Tag.tagType)
            {
                case Tag.TagType.Positive:
                    valueX = 1;
                    break;
                case Tag.TagType.Negative:
                    valueX = -1;
                    break;
                case Tag.TagType.Mixed:
                    valueX = 0;
                    break;
            }

            int valueY = 0;
            switch (y.Tag.tagType)
            {
                case Tag.TagType.Positive:
                    valueY = 1;
                    break;
                case Tag.TagType.Negative:
                    valueY = -1;
                    break;
                case Tag.TagType.Mixed:
                    valueY = 0;
                    break;
            }

            // Example with Reverse false, x Positive (1) and y Negative (-1): (-1).CompareTo(1) is
            // negative, so x sorts before y.
            return Reverse ? valueX.CompareTo(valueY) : valueY.CompareTo(valueX);
        }
    }
}
