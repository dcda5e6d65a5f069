/*
 * Gives a character a game item as a mission effect, optionally reusing one already in the bag,
 * then ties it into the character's behaviours. Invoke finds or adds an instance, can attach it as
 * a temporary item to the current behaviour, and can start the template's self-use behaviour group
 * with the item passed in memory under "CurrentGameItem". It then raises the item module's
 * add-to-character event for the template.
 */
using System.Collections.Generic;
using FrameworkNs.PoolNs;
using Zennerix.CharacterSystem;
using Zennerix.GameItemSystem;
using ProjectSchoolNs;
using ProjectSchoolNs.CharacterNs;
using ProjectSchoolNs.GameItemNs;
using UnityEngine;
using XNode;
using FrameworkNs;

namespace Zennerix.MissionSystem
{
    public class AddCharacterGameItem : CharacterEventEffect
    {
        public GameItem cur;
        public bool visible;
        public CharacterBonePart part;
        public bool unique;
        public bool AddToFirstBehaviour;
        public bool useSelfBehaviour;
        public int holdStyleID = -1;

        public override string getEventMessage(CharacterEntity character)
        {
            return Framework.I18nMgr.GetFormartText("为角色添加{0}", "为角色添加{0}", cur.name);
        }

        public override void Invoke(CharacterEntity character)
        {
            GameItemInstance ins=null;
            // With unique set, the first bag item whose template is cur is reused and nothing new
            // is added; a new one is added only when none matches.
            if (unique)
            {
                foreach (var i in character.BagItem)
                {
                    if (i.template==cur)
                    {
                        ins = i;
                        break;
                    }
                }

                if (ins==null)
                {
                    ins = character.AddBagItem(cur, visible, part, holdStyleID);
                }
            }
            else
            {
                ins = character.AddBagItem(cur, visible, part, holdStyleID);
            }

            if (ins != null)
            {
                if (AddToFirstBehaviour&&character.currentBehaviour!=null)
                {
                    character.currentBehaviour.AddTempItem(ins);
                }

                // A selfUseBehaviour of 0 means no behaviour group is started.
                if (useSelfBehaviour && ins.template.selfUseBehaviour != 0)
                {
                    // The memory list comes from a pool and is handed back when this scope ends.
                    using (CollectionPool.GetCollectionScope<List<CharacterBehaviour.MemoryLink>>(out var memory))
                    {
                        memory.Add(new CharacterBehaviour.MemoryLink(ins, "CurrentGameItem"));
                        character.AddBehaviourGroupById(ins.template.selfUseBehaviour,memory);
                    }
                }
            }

            // The event fires even when no instance was obtained, and it receives the template,
            // not the instance.
            FrameworkNs.Module<GameItemModule>.Instance.onAddItemToCharacter?.Invoke(cur, character);
        }
    }
}
