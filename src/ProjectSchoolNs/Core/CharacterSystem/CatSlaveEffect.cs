/*
 * Raises a teacher's teaching ability by the number of cats times value. The first OnTick
 * registers one additive modifier. Each tick sets its amount and subscribes OnCatListChange, so
 * the amount follows the cat list. OnEnd unregisters the modifier and drops the subscription.
 */
using FrameworkNs;
using UnityEngine;

namespace ProjectSchoolNs.Core.CharacterSystem
{
    [System.Serializable]
    public class CatSlaveEffect : EffectData
    {
        private MathFloatPropertyModifier modifier;

        public override void OnTick(Zennerix.CharacterSystem.CharacterEntity character)
        {
            if (character.Job is not CharacterNs.Teacher teacher) return;
            if (modifier == null)
            {
                modifier = new MathFloatPropertyModifier()
                {
                    Type = MathFloatPropertyModifier.MathType.Add
                };
                teacher.TeachingAbility.RegisterModifier(modifier);
            }
            OnCatListChange();
            // Removing the handler before adding it leaves one subscription, however often OnTick
            // runs.
            Module<CharacterNs.CharacterModule>.Instance.CatSubModule.onCatListChange -= OnCatListChange;
            Module<CharacterNs.CharacterModule>.Instance.CatSubModule.onCatListChange += OnCatListChange;
        }

        public override void OnEnd(Zennerix.CharacterSystem.CharacterEntity character)
        {
            if (character.Job is not CharacterNs.Teacher teacher) return;
            teacher.TeachingAbility.UnregisterModifier(modifier);
            modifier = null;
            Module<CharacterNs.CharacterModule>.Instance.CatSubModule.onCatListChange -= OnCatListChange;
        }
        private void OnCatListChange()
        {
            // The amount is recomputed, not accumulated, so with 3 cats and value 0.5 the bonus is
            // 1.5.
            modifier.Value = Module<CharacterNs.CharacterModule>.Instance.CatSubModule.catList.Count * value;
        }

        public override string GetInfo()
        {
            return null;
        }

        public override Sprite GetIcon()
        {
            return null;
        }
    }
}
