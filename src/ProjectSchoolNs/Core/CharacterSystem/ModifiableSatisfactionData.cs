/*
 * Lets an effect apply a satisfaction modifier to a character, or make the character immune to
 * one, for as long as the effect lasts. The enum picks which of the two actions `OnTick` performs,
 * and `OnEnd` undoes the matching one. `GetInfo` builds a label from a localized verb and the
 * modifier's reason.
 */
using FrameworkNs.UtilitiesNs;

namespace ProjectSchoolNs.Core.CharacterSystem
{
    using FrameworkNs;
    using ProjectSchoolNs.AssetNs;
    using ProjectSchoolNs.CharacterNs.SatisfactionNs;
    using System;
    using UnityEngine;
    using Zennerix.CharacterSystem;

    public class ModifiableSatisfactionData : EffectData
    {
        public SatisfactionModifyerSelecter modifyer;
        public SatisfactionModifyerMothed satisfactionModifyerMothed;
        /// <summary>
        /// `add` applies the selected modifier to the character; `immune` registers the character
        /// as immune to it.
        /// </summary>
        public enum SatisfactionModifyerMothed
        {
            add,
            immune
        }

        public override string GetInfo()
        {
            //满意度修改器的原因
            try
            {
                // With no modifier selected, there is no text to show and null is returned.
                var satisfactionModifyer = modifyer.satisfactionModifyer;
                if (satisfactionModifyer == null)
                {
                    return null;
                }
                var stringBuilderScope = StringUtility.NewStringBuilderScope();
                switch (satisfactionModifyerMothed)
                {
                    case SatisfactionModifyerMothed.add:
                        stringBuilderScope += Framework.I18nMgr.GetText("获得");
                        break;
                    case SatisfactionModifyerMothed.immune:
                        stringBuilderScope += Framework.I18nMgr.GetText("免疫");
                        break;
                }
                // The reason text is appended right after the verb, with no separator.
                stringBuilderScope += satisfactionModifyer.GetReason(-1);
                return stringBuilderScope.ToStringAndDispose();
            }
            catch (Exception e)
            {
                // Any failure while building the text is logged and the method returns null, so
                // tooltip display does not throw.
                Debug.LogException(e);
            }
            return null;
        }
        public override Sprite GetIcon()
        {
            return SpriteTable.GetSprite("Icon_SatisfactionGood");
        }
        public override void OnTick(CharacterEntity character)
        {
            switch (satisfactionModifyerMothed)
            {
                case SatisfactionModifyerMothed.add:
                    // Called on every tick. `OnEnd` removes the modifier again through
                    // `RemoveSatisfactionModifyer`.
                    character.SetSatisfactionMdify(modifyer, 0);
                    break;
                case SatisfactionModifyerMothed.immune:
                    character.AddSatisfactionImmune(modifyer);
                    break;
            }
        }

        public override void OnEnd(CharacterEntity character)
        {
            // Dispatches on the same field as `OnTick`, so each action is undone by its
            // counterpart.
            switch (satisfactionModifyerMothed)
            {
                case SatisfactionModifyerMothed.add:
                    character.RemoveSatisfactionModifyer(modifyer);
                    break;
                case SatisfactionModifyerMothed.immune:
                    character.RemoveSatisfactionImmune(modifyer);
                    break;
            }
        }
    }
}
