/*
 * Picks characters by job flag and an optional condition, answering per output port.
 * outCharacterGroup gets a list of up to maxCount matches in characterList order, and outCharacter
 * gets the first match. Both return null when CharacterModule is missing. A missing condition lets
 * every job match through.
 */
using System.Collections.Generic;
using System.Linq;
using FrameworkNs;
using Zennerix.CharacterSystem;
using ProjectSchoolNs.CharacterNs;
using UnityEngine;
using XNode;

namespace MathfGraph
{
    //リスト取得
    [Node.NodeWidth(500)]
    class GetCharacterGroupV2 : MissionMathNodeBase
    {
        [SerializeField]
        CharacterJobType job;
        public int maxCount;
        public ConditionSelecter condition;

        public CharacterGroupLink outCharacterGroup;
        public CharacterLink outCharacter;
        protected override object OnGetValue(NodePort port)
        {
            //入力があったら入力優先
            int maxCount = GetInputValue("maxCount", this.maxCount);

            switch (port.fieldName)
            {
                case nameof(outCharacterGroup):
                    {
                        List<CharacterEntity> list = new List<CharacterEntity>();
                        var module = Module<CharacterModule>.Instance;
                        if (module == null)
                            return null;
                        var trarget = module.characterList.Where(c => c.CharacterInfo.Job.JobType.HasFlag(job));
                        foreach (var item in trarget)
                        {
                            // The cap is checked before each add, so with maxCount 3 the fourth
                            // match ends the loop; a maxCount of 0 or less returns an empty list.
                            if (list.Count >= maxCount)
                                return list;
                            var conditiongroup = condition.Condition;
                            //指定なしの場合は無条件で追加
                            if (conditiongroup == null)
                            {
                                list.Add(item);
                                continue;
                            }

                            // Only the hit flag is used; the returned condition details are
                            // discarded.
                            var (hit, cons) = conditiongroup.CheckCondition(item);
                            if (hit)
                            {
                                list.Add(item);
                            }
                        }
                        return list;
                    }
                // Stops at the first character that passes; if none does, control falls through to
                // the final null.
                case nameof(outCharacter):
                    {
                        var module = Module<CharacterModule>.Instance;
                        if (module == null)
                            return null;
                        var trarget = module.characterList.Where(c => c.CharacterInfo.Job.JobType.HasFlag(job));
                        foreach (var item in trarget)
                        {
                            var conditiongroup = condition.Condition;
                            if (conditiongroup == null)
                            {
                                //1つ目がとれたら終了
                                return item;
                            }

                            var (hit, cons) = conditiongroup.CheckCondition(item);

                            if (hit)
                            {
                                return item;
                            }
                        }
                    }
                    break;
            }

            return null;//今回は無し
            
        }
    }
}
