/*
 * Picks one character and stores it in memory. The character is either a specific one looked up by
 * GUID, or a random one from the all, student or teacher list that passes the configured condition
 * check, optionally excluding the acting character. outFind is taken when the candidate list has
 * items, otherwise outNotFind. Exceptions are logged, and one thrown before isFind is set counts
 * as not found.
 */
using Zennerix.CharacterSystem;
using ProjectSchoolNs.CharacterNs;
using ProjectSchoolNs.CharacterNs.BehaviourNs;
using System.Collections.Generic;
using UnityEngine;
using CydaLin;

namespace CharacterBehaviour
{
    [XNode.Node.NodeWidth(300)]
    public class FindCharacter : AbstractCharacterBehaviourNode
    {
        public Empty inNode;
        [XNode.Node.Output(connectionType = XNode.Node.ConnectionType.Override)] public Empty outFind;
        [XNode.Node.Output(connectionType = XNode.Node.ConnectionType.Override)] public Empty outNotFind;

        /// <summary>
        /// When true, range, conditionKey and CanFindSelf are ignored, and only the GUID lookup
        /// fills the candidate list.
        /// </summary>
        public bool FindSpecificCharacter;
        [SpecifiedCharacterSelecter]
        public string SpecificCharacterGUID;
        /// <summary>
        /// Chooses which module list supplies candidates: all uses characterList, sturent uses the
        /// student submodule's list, and teacher uses the teacher submodule's list.
        /// </summary>
        public enum Range
        {
            all,
            sturent,
            teacher
        }
        public string conditionKey;
        public Range range;
        public bool CanFindSelf;
        public string saveMemoryKey;

        protected override ICharacterBehaviorNodeBehaviour OnCreateBehaviour(ICharacterBehaviourGraphBehaviour characterBehaviourGraphBehaviour)
        {
            return new FindCharacterBehaviour();
        }

        public class FindCharacterBehaviour : GenericCharacterBehaviourFlowNodeBehaviour<FindCharacter>
        {
            /// <summary>
            /// Reset in OnStart and read in OnEnd to choose the port.
            /// </summary>
            bool isFind = false;

            protected override string OnGetState()
            {
                return "正在寻找目标";
            }

            protected override void OnStart()
            {
                isFind = false;
                try
                {
                    using (var list = FrameworkNs.PoolNs.CollectionPool.GetCollectionScope<List<CharacterEntity>>())
                    {
                        if (Node.FindSpecificCharacter)
                        {
                            list.Collection.Add(FrameworkNs.Module<CharacterModule>.Instance.SpecifiedCharacterSubModule.GetCharacterEntity(Node.SpecificCharacterGUID));
                        }
                        else
                        {
                            // Stays null only if range holds a value outside the three cases, and
                            // then no candidate is added.
                            List<CharacterEntity> cahreactersList = null;

                            switch (Node.range)
                            {
                                case FindCharacter.Range.all:
                                    {
                                        cahreactersList = FrameworkNs.Module<CharacterModule>.Instance.characterList;
                                        break;
                                    }
                                case FindCharacter.Range.sturent:
                                    {
                                        cahreactersList = FrameworkNs.Module<CharacterModule>.Instance.StudentSubModule.studentList;
                                        break;
                                    }
                                case FindCharacter.Range.teacher:
                                    {
                                        cahreactersList = FrameworkNs.Module<CharacterModule>.Instance.TeacherSubModule.teacherList;
                                        break;
                                    }
                            }

                            if (cahreactersList != null)
                            {
                                foreach (var item in cahreactersList)
                                {
                                    // The condition is checked for each character in the chosen
                                    // list, before the self test.
                                    if (Zennerix.ResourcesLoader.conditionConfig.Check(Node.conditionKey, item))
                                    {
                                        // With CanFindSelf false, the acting character is left out
                                        // even when it passes the condition.
                                        if (Node.CanFindSelf || item != this.CharacterEntity)
                                        {
                                            list.Collection.Add(item);
                                        }
                                    }
                                }
                            }
                        }

                        if (list.HasItem)
                        {
                            isFind = true;
                            // One candidate is chosen at random; with 4 candidates, the index
                            // comes from GetRandomRange(0, 4).
                            var ch = list.Collection[CydaLin.Kit.GetRandomRange(0, list.Collection.Count)];
                            // Written only on success; otherwise the key keeps whatever value it
                            // had.
                            SetMemoryValue(Node.saveMemoryKey, ch);
                        }
                    }
                }
                catch (System.Exception e)
                {
                    // An exception from SetMemoryValue comes after isFind was set, so that case
                    // still leaves through outFind.
                    Debug.LogException(e);
                }

                this.End();
            }

            protected override void OnEnd()
            {
                OutPutNodeName = this.isFind ? nameof(outFind) : nameof(outNotFind);
            }
        }
    }
}
