/*
 * Removes items of one template from a character's bag, either the first visible one or by
 * template with an option to remove all, optionally dropping them on the ground. The event message
 * names the item and says whether all copies are removed.
 */
using Zennerix.CharacterSystem;
using Zennerix.GameItemSystem;
using ProjectSchoolNs;
using ProjectSchoolNs.GameItemNs;
using UnityEngine;
using XNode;
using FrameworkNs;

namespace Zennerix.MissionSystem
{
    public class RemoveCharacterGameItem : CharacterEventEffect
    {
        public GameItem cur;
        public bool removeAll;
        public bool removeVisible;
        public bool putOnGround;

        public override string getEventMessage(CharacterEntity character)
        {
            string itemName = cur.GetName();
            if (removeAll)
                return Framework.I18nMgr.GetFormartText("为角色移除全部的{0}", "为角色移除全部的{0}", itemName);
            else
                return Framework.I18nMgr.GetFormartText("为角色移除{0}", "为角色移除{0}", itemName);
        }

        public override void Invoke(CharacterEntity character)
        {
            if (removeVisible)
            {
                // Null bag entries are skipped; when no visible item matches, or the bag is null,
                // null is passed on to RemoveBagItem.
                var visible = character.BagItem?.Find(i => i?.template == cur && i.Visable);
                character.RemoveBagItem(visible, putOnGround);
            }
            else
                character.RemoveBagItem(cur, removeAll, putOnGround);
        }
    }
}
