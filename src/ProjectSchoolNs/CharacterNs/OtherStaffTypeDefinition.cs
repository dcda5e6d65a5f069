/*
 * Serializable per-type data for other staff: its ability type, a localized name, icons in three
 * sizes and two backgrounds. GetIcon maps a SpriteTable size to the matching sprite and returns
 * null for any other size value.
 */
using System;
using ProjectSchoolNs.AssetNs;
using UnityEngine;

namespace ProjectSchoolNs.CharacterNs
{
    [Serializable]
    [I18nText]
    public class OtherStaffTypeDefinition
    {
        public OtherStaffType type;
        public StaffAbilityType abilityType;


        [SerializeField] private I18nText nameI18n;

        [SerializeField] private Sprite smallIcon;
        [SerializeField] private Sprite midIcon;
        [SerializeField] private Sprite bigIcon;
        public Sprite typeBG;
        public Sprite portraitBG;

        public string GetName()
        {
            return nameI18n.GetText();
        }

        public Sprite GetIcon(SpriteTable.Size size)
        {
            return size switch
            {
                SpriteTable.Size.small => smallIcon,
                SpriteTable.Size.middle => midIcon,
                SpriteTable.Size.big => bigIcon,
                _ => null
            };
        }
    }
}
