/*
 * A mission node that takes listed item types away from one or more input characters and moves
 * them into the school bag. OnAction gathers characters from the TargetCharactrer port, accepting
 * both single characters and lists. It confiscates the first bag item of each listed template from
 * each character and passes all the removed items to the school bag module to store and announce.
 * The set of confiscated templates persists until the node is re-initialised, and it feeds the
 * effect text.
 */
using System;
using System.Collections.Generic;
using ProjectSchoolNs;
using ProjectSchoolNs.GameItemNs;
using UnityEngine;
using Zennerix.CharacterSystem;
using Zennerix.GameItemSystem;
using FrameworkNs.PoolNs;
using Helpers2;
using FrameworkNs;

namespace Zennerix.MissionSystem
{
    public class CheckAndConfiscateNode : MissionActionNode, I_EffectNode
    {
        public GameItem[] gameItemList;
        [Tooltip("支持多个角色输入，会自动收集数量")]
        public bool TargetCharactrer;
        /// <summary>
        /// Distinct templates taken since the last OnInitNode; a template taken from several
        /// characters appears once.
        /// </summary>
        private readonly HashSet<GameItem> confiscated = new HashSet<GameItem>();

        protected override void OnInitNode()
        {
            base.OnInitNode();
            confiscated.Clear();
        }

        protected override void OnAction(string portName, ref NodeStateType state)
        {


            var tmp = new List<CharacterEntity>();
            // Inputs of any other type are ignored.
            foreach (var element in GetPort(nameof(TargetCharactrer)).GetInputValues())
            {
                if (element is CharacterEntity ce)
                {
                    tmp.Add(ce);
                }
                else if (element is List<CharacterEntity> list)
                {
                    tmp.AddRange(list);
                }
            }


            // The pooled list serves both school bag calls inside the scope and is handed back
            // when the scope ends.
            using (CollectionPool.GetCollectionScope<List<GameItemInstance>>(out var confiscatedItems))
            {

                foreach (var character in tmp)
                {

                    //对每个角色检测并没收物品
                    foreach (GameItem gameItem in gameItemList)
                    {
                        // Only the first match per template is taken, so a character holding two
                        // copies loses one per action.
                        var item = character.BagItem.Find(tmp => (gameItem == tmp.template));

                        if (item != null)
                        {
                            character.Confiscate(item);
                            //并将已经没收的物品存储起来
                            confiscatedItems.Add(item);
                            confiscated.Add(gameItem);
                        }
                    }
                }

                //将物品全部添加到书包中
                FrameworkNs.Module<SchoolBagModule>.Instance.AddItem(confiscatedItems);
                FrameworkNs.Module<SchoolBagModule>.Instance.NotifyConfiscateItem(confiscatedItems);
            }
        }

        string I_EffectNode.GetText()
        {
            if (confiscated.Count == 0)
            {
                // Returning null yields no text when nothing was taken.
                return null;
            }
            
            // Item names are joined with the localised separator and placed in the format's single
            // slot.
            return Framework.I18nMgr.GetFormartText("没收了物品", "没收了物品（{0}）",
                string.Join(Framework.I18nMgr.GetText("，"),
                    confiscated.Convert(item => item.GetName())));
        }
    }
}
