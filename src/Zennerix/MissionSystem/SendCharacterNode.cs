/*
 * Mission action that lets the player send one character to fill a named actor of the mission's
 * event circle, then reports their arrival. OnAction registers the node in the mission property
 * store under key, looks up the actor by actorName, limits it to 0–1 agents and subscribes to its
 * add and leave events. The inspector slot from GetInspector calls DoSendCharacter when the player
 * picks someone. When the actor gains a character, OnCharacterJoin removes the slot. Once the
 * recruit behaviour ends with the wait behaviour current, OnArrive fires at the next behaviour
 * start. The chosen character is the node's output value.
 */
using System;
using System.Collections.Generic;
using EventCircle;
using MathfGraph;
using ProjectSchoolNs;
using ProjectSchoolNs.CharacterNs;
using ProjectSchoolNs.Core.CharacterSystem;
using ProjectSchoolNs.UINs;
using ProjectSchoolNs.UINs.CharacterNs;
using ProjectSchoolNs.WorldNs;
using FrameworkNs;
using Zennerix.CharacterSystem;
using XNode;

namespace Zennerix.MissionSystem
{
    [XNode.Node.NodeWidth(500)]
    public class SendCharacterNode : MissionActionNode, I_CustomInspectorProvider
    {
        [UnityEngine.SerializeField, UnityEngine.Tooltip("没有实际作用, 但是要避免重名")]
        private string key;

        [UnityEngine.SerializeField]
        private SuitableGroupType groupType = SuitableGroupType.AllStaff;

        [UnityEngine.SerializeField]
        private string actorName;

        [Sirenix.OdinInspector.GUIColor(1, 0, 0, 1)]
        [UIPrefabAsset(typeof(UI_CharacterSlot_Single))]
        [UnityEngine.SerializeField]
        private string slotAsset;
        
        public MissionActionLink OnArrive;
        public CharacterLink outCharacter;

        private CharacterEntity character;

        private bool triggered;
        
        private EventCircleInstanceV2 ec;
        private ActorFinder.Actor actor;
        private UI_CharacterSlot_Single slotUI;

        protected override void OnAction(string portName, ref NodeStateType state)
        {
            if (string.IsNullOrEmpty(key))
            {
                // An empty key falls back to the current frame count as text, e.g. "1532".
                key = $"{UnityEngine.Time.frameCount}";
            }

            CurrentMission.porperty.SetPorperty(key, this);
            ec = EventCircleInstanceV2.GetEventCircleFromMission(graph as MissionGrph);
            ec.ActorsDic.TryGetValue(actorName, out actor);
            actor.canNotFind = false;
            // Sets the actor's count range to 0..1 before rebuilding its agent list.
            actor.minMaxCount = new UnityEngine.Vector2Int(0, 1);
            actor.GenAgentList();

            // OnCharacterJoin removes itself on its first call and OnCharacterLeave adds it back,
            // so the node handles one join at a time.
            actor.OnActorAdd += OnCharacterJoin;
            actor.OnActorLeave += OnCharacterLeave;
            
            
            // When the event place's position counts as secure on the map field, the actor's
            // search range widens to 1000 on each axis.
            if (ec.place != null && Module<MapModule>.Instance.mapFieldModule.IsSecure(ec.place.bounds.position))
            {
                actor.FindRange = new UnityEngine.Vector3(1000,1000,1000);
            }
        }


        /// <summary>
        /// Clears the stored character only if it is the one leaving, then re-subscribes
        /// OnCharacterJoin so a replacement can be picked up.
        /// </summary>
        private void OnCharacterLeave(ActorFinder.Actor arg1, CharacterEntity character)
        {
            if (this.character == character)
            {
                this.character = null;
            }

            actor.OnActorAdd += OnCharacterJoin;
        }

        UnityEngine.GameObject I_CustomInspectorProvider.GetInspector()
        {
            // No slot is shown before OnAction has found the actor, or while the stored character
            // is still one of the actor's agents; a stored character no longer in the agent list
            // is dropped and a fresh slot is built.
            if (actor == null)
            {
                return null;
            }
            if (character != null)
            {
                // character还派给别的任务了, 不派自己
                if (actor.agentCharacterList.ContainsKey(character))
                {
                    return null;
                }
                else
                {
                    character = null;
                }
            }
            
            // Falls back to the UI_CharacterSlot_Single prefab name when slotAsset is empty.
            var targetAsset = string.IsNullOrEmpty(slotAsset) ? nameof(UI_CharacterSlot_Single) : slotAsset;

            slotUI = ObjectTable.GetUIDataInstanceComponment<UI_CharacterSlot_Single>(targetAsset, UILayer.MiddleUI);
            slotUI.OfferCondition = default;
            // The candidate pool is rebuilt from groupType each time the slot asks for it.
            slotUI.OnGetCharacterPool = () => CharacterFinder.GetSuitableGroup(groupType);
            slotUI.OverrideTitle = Framework.I18nMgr.GetText(actor.actornNameI18n, actor.actornName);
            slotUI.CharacterName.text = Framework.I18nMgr.GetText("未指派");
            slotUI.OverrideSelectBoxTitle = Framework.I18nMgr.GetText("指派");
            slotUI.suitableGroupType = groupType;
            slotUI.OnSelectBoxAfterUpdateContent = OnSetData;
            slotUI.OnAfterCreateSelectBox = OnAfterCreateCharacterSelectBox;
            
            slotUI.SetData(null, DoSendCharacter);
            return slotUI.gameObject;
        }

        public void DoSendCharacter(CharacterEntity character)
        {
            // A pick is ignored while the actor already holds a character, keeping the actor to
            // one; the confirmation box appears only when TryAddActor succeeds.
            if (actor.characterCount > 0)
            {
                return;
            }

            if (actor.TryAddActor(character))
            {
                CommonMessageBox.NewSoftMessageBoxV2(character.Name, Framework.I18nMgr.GetText("我这就去！"), character.CharacterInfo.Icon, null, null);
            }
        }

        private void OnCharacterJoin(ActorFinder.Actor actor, CharacterEntity character)
        {
            actor.OnActorAdd -= OnCharacterJoin;

            if (slotUI)
            {
                Helpers.DestroySelf(slotUI.gameObject);
                slotUI = null;
            }
            
            // Only a character whose current behaviour graph is the actor's recruit behaviour is
            // stored; a null behaviour also fails this test, and the slot has already been removed
            // either way.
            if (character.currentBehaviour?.Graph.Id != actor.recruitBehaviourId)
            {
                return;
            }

            this.character = character;
            // When the recruit behaviour ends, the actor is updated. Only if the character then
            // runs the wait behaviour does triggered get set and the next behaviour start fire
            // OnArrive, so this happens at most once per node instance.
            this.character.currentBehaviour.OnBehaviourFinish += () =>
            {
                if (triggered)
                {
                    return;
                }
                try
                {
                    // Exceptions from actor.Update are logged, not rethrown, so the arrival check
                    // below still runs.
                    actor.Update();
                }
                catch(Exception e)
                {
                    UnityEngine.Debug.LogException(e);
                }

                if (character.currentBehaviour?.Graph.Id != actor.waiteBehaviourId)
                {
                    return;
                }
                
                triggered = true;

                if (this.character == null)
                {
                    return;
                }

                if (this.character.currentBehaviour == null)
                {
                    return;
                }
                
                this.character.currentBehaviour.OnBehaviourStart += () => 
                {
                    try
                    {
                        TryActionConnectNode("OnArrive");
                    }
                    catch(Exception e)
                    {
                        UnityEngine.Debug.LogException(e);
                    }
                }; 
                
                if (ec)
                {
                    // If the character carries the tag with this id and its effects include a
                    // TangSengEffect, students among the event circle's agents get that effect's
                    // buff and satisfaction modifier when the character's current behaviour
                    // finishes.
                    if (character.CharacterInfo.Tags.TryGetValue(5308442495825476714L, out var tag))
                    {
                        foreach (var ef in tag.Effects)
                        {
                            if (ef is TangSengEffect tangseng)
                            {
                                // Students are gathered at this moment, so students who become
                                // agents later are not included.
                                var students = new List<CharacterEntity>();
                                foreach (var av in ec.Actors)
                                {
                                    foreach (var ch in av.agentCharacterList.Keys)
                                    {
                                        if (ch?.Job is Student)
                                        {
                                            students.Add(ch);
                                        }
                                    }
                                }
                                character.currentBehaviour.OnBehaviourFinish += () => 
                                {
                                    foreach (var ch in students)
                                    {
                                        ch.AddBuff(tangseng.buff.buffID, -1f, true);
                                        ch.AddSatisfactionMdify(tangseng.modifier);
                                    }
                                }; 
                            }
                        }
                    }
                }
            };
        }

        private void OnAfterCreateCharacterSelectBox(CharacterSelectBoxV2 selectBox)
        {
            for (var i = 0; i < selectBox.TableBox.TableBoxStyles.Count; i++)
            {
                
                // Points each EventCharacterGroupFilter style at this node's event circle before
                // the box refreshes.
                if (selectBox.TableBox.TableBoxStyles[i] is EventCharacterGroupFilter filter) filter.SetTarget(ec);
            }
            selectBox.RefreshBox();
        }

        private void OnSetData(CharacterListViewCellProxy arg1, CharacterEntity arg2)
        {
            // Distance cards also receive the event circle; other card types are left as set.
            if (arg1.CharacterCard is CharacterDistanceCard card)
            {
                card.SetData(arg2, ec);
            }
        }

        protected override object OnGetValue(NodePort port)
        {
            // Every output port returns the stored character, which is null until a recruited
            // character joins and again after it leaves.
            return character;
        }
    }
}
