/*
 * Defines several character-behaviour graph nodes. Each one pairs a serialized node class, which
 * holds editor-set settings and ports, with a nested runtime behaviour created in
 * OnCreateBehaviour. The behaviours read and write the character's graph memory by key and act on
 * the CharacterEntity. Most of them pick the next port by setting OutPutNodeName. FollowActorNode
 * keeps running across updates, steering the character onto an actor agent every frame. The others
 * do their work in OnStart, or in Shutdown for HideUmbrella, and end at once.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using ActorFinder;
using FMODUnity;
using FrameworkNs;
using FrameworkNs.UtilitiesNs;
using Zennerix.CharacterSystem;
using Zennerix.GameItemSystem;
using Newtonsoft.Json;
using ProjectSchoolNs;
using ProjectSchoolNs.CharacterNs;
using ProjectSchoolNs.CharacterNs.BehaviourNs;
using ProjectSchoolNs.CourseNs;
using ProjectSchoolNs.ScheduleNs;
using ProjectSchoolNs.TimeNs;
using ProjectSchoolNs.UINs;
using ProjectSchoolNs.WorldNs;
using Zennerix.Map;
using Sirenix.Serialization;
using UnityEngine;
using UnityEngine.Animations.Rigging;
using UnityEngine.AI;
using UnityEngine.UI;
using UnityEngine.Video;
using XNode;
using Random = UnityEngine.Random;
using Zennerix;
using Zennerix.OrganizationSystem;
using Unity.Mathematics;
using UnityEngine.Rendering;
using Sirenix.Utilities;
using UnityEngine.Events;
using UnityEngine.Experimental.Rendering;
using UnityEngine.U2D;

namespace CharacterBehaviour
{
    /// <summary>
    /// Node that makes the character track one agent of the actor held in memory, either snapping
    /// onto it or easing toward it, until the actor or the agent is gone.
    /// </summary>
    [Node.NodeWidth(600)]
    public class FollowActorNode : AbstractCharacterBehaviourNode
    {
        public class FollowActorNodeBehaviour : GenericCharacterBehaviourFlowNodeBehaviour<FollowActorNode>
        {
            float startTime;

            /// <summary>
            /// The actor and agent index are read once from the memory keys "CurrentActor" and
            /// "ID"; the followed agent is actor.agentList[id].
            /// </summary>
            ActorFinder.Actor actor;
            int id;
            /// <summary>
            /// Last animation sampled from followAnimation. It is refreshed only while
            /// followAnimation is valid; otherwise the earlier or default value is played while
            /// moving.
            /// </summary>
            PlayCharacterAnimation animation;

            protected override void OnStart()
            {
                startTime = Module<TimeModule>.Instance.totalTime;
                actor = GetMemoryValue<ActorFinder.Actor>("CurrentActor");
                id = GetMemoryValue<int>("ID");
                // Ends at once when there is nothing to follow: no actor, no live event circle, or
                // an id outside agentList. OnUpdate repeats this check because the circle can be
                // destroyed or the list can change while following.
                if (actor == null
                    || actor.currentEventCircle == null
                    || actor.currentEventCircle.isDestroy
                    || actor.agentList.IsInvalidIndex(id)
                   )
                {
                    End();
                    return;
                }

                // Starts in static-key mode so the character holds a pose until the first update
                // decides how to move.
                CharacterEntity.animationMode = AnimationMode.UseStaticKey;
            }

            protected override void OnUpdate()
            {
                if (actor == null
                    || actor.currentEventCircle == null
                    || actor.currentEventCircle.isDestroy
                    || actor.agentList.IsInvalidIndex(id)
                   )
                {
                    End();
                    return;
                }

                Vector3 start = CharacterEntity.Position;
                Vector3 end = actor.agentList[id].position;
                float dis = Vector3.Distance(start, end);
                // Speed is either the curve evaluated at the current distance or the flat
                // LerpSpeed. For example, a curve giving 20 at distance 5 closes a large gap
                // faster than nearby.
                float speed = Node.useDynamicSpeed ? Node.DynamycSpeedByDistance.Evaluate(dis) : Node.LerpSpeed;
                if (Node.followAnimation.IsValid)
                {
                    // Sampling by speed lets the chosen follow animation vary with how fast the
                    // character moves.
                    animation = Node.followAnimation.Sample(speed);
                }
                // FollowCompletely copies position, yaw and static animation key from the agent
                // every frame and skips the easing below.
                if (Node.FollowCompletely)
                {
                    CharacterEntity.SetPosition(end);
                    CharacterEntity.SetRotation(actor.agentList[id].rotationY);
                    CharacterEntity.animationMode = AnimationMode.UseStaticKey;
                    CharacterEntity.animationStaticKey = actor.agentList[id].animationKey;
                    return;
                }

                Vector3 lerp;
                // Beyond 0.1 units the character walks: it moves at most DeltaTime * speed toward
                // the agent. For example, speed 10 with DeltaTime 0.02 gives a 0.2 step, so a gap
                // of 1.0 becomes 0.8.
                if (dis > 0.1f)
                {
                    lerp = Vector3.MoveTowards(start, end, DeltaTime * speed);
                    // The distance check above keeps end - start nonzero, so LookRotation gets a
                    // usable facing direction to turn toward.
                    CharacterEntity.SetRotation(Mathf.LerpAngle(CharacterEntity.RotationY, Quaternion.LookRotation(end - start, Vector3.up).eulerAngles.y,
                        DeltaTime * Node.LerpRotSpeed));
                    CharacterEntity.animationMode = AnimationMode.AutoUpdate;
                    CharacterEntity.animationID = animation.Animation;
                }
                else
                {
                    CharacterEntity.animationMode = AnimationMode.UseStaticKey;
                    lerp = Vector3.MoveTowards(start, end, DeltaTime * speed);
                    CharacterEntity.SetRotation(Mathf.LerpAngle(CharacterEntity.RotationY, actor.agentList[id].rotationY, DeltaTime * Node.LerpRotSpeed));
                    CharacterEntity.animationStaticKey = actor.agentList[id].animationKey;
                }

                Vector3 offset = Vector3.zero;
                CharacterEntity.SetPosition(lerp + offset);
            }

            protected override void OnEnd()
            {
                // Hands animation back to automatic updates so the character is not left frozen on
                // the last static key after the node finishes.
                CharacterEntity.animationMode = AnimationMode.AutoUpdate;
            }

            protected override void OnPause()
            {
                // While paused the character animates normally; OnResume restores static-key mode,
                // which the next update overrides as needed.
                CharacterEntity.animationMode = AnimationMode.AutoUpdate;
            }

            protected override void OnResume()
            {
                CharacterEntity.animationMode = AnimationMode.UseStaticKey;
            }
        }

        public Empty inNode;

        /// <summary>
        /// When true, DynamycSpeedByDistance maps the current distance to speed; otherwise
        /// LerpSpeed is used.
        /// </summary>
        public bool useDynamicSpeed;
        public AnimationCurve DynamycSpeedByDistance;
        public AnimationByValue followAnimation;
        public float LerpSpeed = 10;
        /// <summary>
        /// Used as the LerpAngle factor DeltaTime * LerpRotSpeed. With 10 and DeltaTime 0.02, each
        /// frame turns a fifth of the remaining angle.
        /// </summary>
        public float LerpRotSpeed = 10;
        public bool FollowCompletely = false;

        protected override ICharacterBehaviorNodeBehaviour OnCreateBehaviour(
            ICharacterBehaviourGraphBehaviour characterBehaviourGraphBehaviour)
        {
            return new FollowActorNodeBehaviour();
        }
    }

    /// <summary>
    /// Node that shows a UI balloon anchored to the current character or to a followable target
    /// from memory, then continues through outNode.
    /// </summary>
    [Node.NodeWidth(300)]
    public class GenBalloon : AbstractCharacterBehaviourNode
    {
        public enum TargetType
        {
            currentCharacter = 0,
            memoryKey = 1,
        }

        public Empty inNode;

        [Node.Output(Node.ShowBackingValue.Never, Node.ConnectionType.Override, Node.TypeConstraint.Strict, false,
            connectionType = Node.ConnectionType.Multiple)]
        public Empty outNode;

        [Node.Output(Node.ShowBackingValue.Never, Node.ConnectionType.Override, Node.TypeConstraint.Strict, false,
            connectionType = Node.ConnectionType.Multiple)]
        public bool isTrigger = false;

        /// <summary>
        /// Chooses the balloon anchor: the character running the graph, or an I_FollowableTarget
        /// read from memory under MemoryKey.
        /// </summary>
        public TargetType targetType = TargetType.currentCharacter;

        public string MemoryKey;

        public bool follow = true;
        [EventRef] public string AudioKey = "";
        public bool UseUnscaleTime;
        public float lifeTime = 3f;

        public string BalloonUIKey = "TalkBalloon_NoImportant";
        public bool isLimit = true;
        public UILayer layer;
        /// <summary>
        /// Each data slot pairs an i18n key with text handed to the lookup. When no input is
        /// connected and the key is empty, the slot's value stays null.
        /// </summary>
        [UniqueId] public string data1I18nKey;
        [I18nText] public string data1 = "";

        [UniqueId] public string data2I18nKey;
        [I18nText] public string data2 = "";

        [UniqueId] public string data3I18nKey;
        [I18nText] public string data3 = "";
        
        [Tooltip("如果不在当前可见楼层, 就不创建")]
        public bool checkFloor = false;
        
        protected override ICharacterBehaviorNodeBehaviour OnCreateBehaviour(
            ICharacterBehaviourGraphBehaviour characterBehaviourGraphBehaviour)
        {
            return new GenBalloonBehaviour();
        }

        public class GenBalloonBehaviour : GenericCharacterBehaviourFlowNodeBehaviour<GenBalloon>
        {
            protected override void OnStart()
            {
                // Exceptions while building the balloon are logged, not rethrown, so End still
                // runs and the graph moves on.
                try
                {
                    CreateBalloon();
                }
                catch (Exception e)
                {
                    Debug.LogException(e);
                }

                End();
            }

            void CreateBalloon()
            {
                // Connected input ports can supply lifeTime and BalloonUIKey; the node fields are
                // passed as the fallback values.
                float time = GetInputValue<float>("lifeTime", Node.lifeTime);
                string Key = GetInputValue<string>("BalloonUIKey", Node.BalloonUIKey);
                // A connected data input wins. Otherwise the text comes from the i18n lookup only
                // when a key is set; if not, the out variable keeps its default of null.
                if (!TryGetInputValue<string>("data1", out var data1))
                {
                    if (!string.IsNullOrEmpty(Node.data1I18nKey))
                        data1 = Framework.I18nMgr.GetText(Node.data1I18nKey, Node.data1);
                }

                if (!TryGetInputValue<string>("data2", out var data2))
                {
                    if (!string.IsNullOrEmpty(Node.data2I18nKey))
                        data2 = Framework.I18nMgr.GetText(Node.data2I18nKey, Node.data2);
                }

                if (!TryGetInputValue<string>("data3", out var data3))
                {
                    if (!string.IsNullOrEmpty(Node.data3I18nKey))
                        data3 = Framework.I18nMgr.GetText(Node.data3I18nKey, Node.data3);
                }

                // Without first-line text no balloon is made; data2 and data3 may be null or
                // empty.
                if (string.IsNullOrEmpty(data1))
                {
                    return;
                }

                // Balloons are created only while this character is visible, even when the anchor
                // is a memory target.
                if (CharacterEntity.IsVisible)
                {
                    switch (Node.targetType)
                    {
                        case TargetType.currentCharacter:
                            Module<UIBalloonSystem>.Instance.CreateUIBalloon(new BalloonParameter(CharacterEntity, Node.follow, time
                                , Key, data1, data2, data3, Node.UseUnscaleTime,Node.layer,null,null,Node.AudioKey,Node.checkFloor));
                            break;
                        case TargetType.memoryKey:
                            Module<UIBalloonSystem>.Instance.CreateUIBalloon(new BalloonParameter(GetMemoryValue<I_FollowableTarget>(Node.MemoryKey), Node.follow, time
                                , Key, data1, data2, data3, Node.UseUnscaleTime,Node.layer,null,null,Node.AudioKey,Node.checkFloor));
                            break;
                    }
                }
            }

            protected override void OnEnd()
            {
                OutPutNodeName = "outNode";
            }
        }
    }

    /// <summary>
    /// Node that chooses behaviour groups for the character, from its base schedule or from one
    /// organization job slot, and adds them to the character.
    /// </summary>
    [Node.NodeWidth(300)]
    public class GetBehaviourFromOrganization : AbstractCharacterBehaviourNode
    {
        public Empty inNode;

        [Node.Output(Node.ShowBackingValue.Never, Node.ConnectionType.Override, Node.TypeConstraint.Strict, false,
            connectionType = Node.ConnectionType.Multiple)]
        public Empty outAfterResume;

        /// <summary>
        /// Selects which job slot is asked for work when useBaseBehaviour is false.
        /// </summary>
        public JobNumber ProfessionType;
        public bool useBaseBehaviour;

        protected override ICharacterBehaviorNodeBehaviour OnCreateBehaviour(
            ICharacterBehaviourGraphBehaviour characterBehaviourGraphBehaviour)
        {
            return new GetBehaviourFromOrganizationBehaviour();
        }

        public class GetBehaviourFromOrganizationBehaviour : GenericCharacterBehaviourFlowNodeBehaviour<GetBehaviourFromOrganization>
        {
            /// <summary>
            /// Static scratch list shared by every instance of this behaviour. It is cleared at the
            /// start of each AddBehaviour, so its contents are only meaningful within one call.
            /// </summary>
            private static List<(CharacterBehaviourGroupV2, float)> addBehaviours = new List<(CharacterBehaviourGroupV2, float)>();
            /// <summary>
            /// Memory links handed to every added group under "organization" and "facility". Both
            /// are reset to null each call and filled only when an organization supplies work.
            /// </summary>
            MemoryLink[] memoryLinks = new MemoryLink[] { new MemoryLink(null, "organization"), new MemoryLink(null, "facility") };

            protected override void OnStart()
            {
                try
                {
                    AddBehaviour();
                }
                catch (Exception e)
                {
                    Debug.LogException(e);
                }

                End();
            }

            void AddBehaviour()
            {
                addBehaviours.Clear();
                for (int i = 0; i < memoryLinks.Length; i++)
                {
                    memoryLinks[i].memory = null;
                }

                // Base-schedule path: collects the groups of the current schedule block for the
                // current day time, with both memory links left null.
                if (Node.useBaseBehaviour)
                {
                    if (CharacterEntity.CharacterInfo.baseProperty != null)
                    {
                        CharacterEntity.Job.BaseSchedule.GetCurrentBlock(addBehaviours, Module<TimeModule>.Instance.DayTime);
                    }
                }
                else
                {
                    JobSlot slot = null;
                    // Dorm reads SubOrganization. Any JobNumber not listed leaves slot null, so
                    // nothing is added.
                    switch (Node.ProfessionType)
                    {
                        case JobNumber.Main:
                            slot = CharacterEntity.CharacterInfo.Job.MainOrganization;
                            break;
                        case JobNumber.Club:
                            slot = CharacterEntity.CharacterInfo.Job.ClubOrganization;
                            break;
                        case JobNumber.Dorm:
                            slot = CharacterEntity.CharacterInfo.Job.SubOrganization;
                            break;
                    }

                    if (slot != null)
                    {
                        var behaviours = slot.Organization.OnCharacterIdleFindJob(CharacterEntity, slot);
                        if (behaviours != null && behaviours.Count > 0)
                        {
                            // Sorting by Item2 in descending order puts the highest-weighted
                            // candidate first, and only that one is added. For example, weights
                            // 0.2, 0.9 and 0.5 pick the 0.9 group.
                            behaviours.Sort((a, b) =>
                            {
                                return b.Item2.CompareTo(a.Item2);
                            });
                            addBehaviours.Add(behaviours[0]);
                            memoryLinks[0].memory = slot.Organization;
                            memoryLinks[1].memory = slot.Organization.MapFacility;
                        }
                    }
                    
                    // On this path addBehaviours is filled only inside the slot != null branch, so
                    // slot is non-null whenever this loop body runs.
                    foreach (var behaviour in addBehaviours)
                    {
                        // Each group is added with -1f and its candidate weight; when an instance
                        // comes back, the organization is also written into that group's memory.
                        var ins = CharacterEntity.AddBehaviourGroup(behaviour.Item1, memoryLinks, -1f, behaviour.Item2);
                        if (ins != null)
                        {
                            ins.Memory.SetPorperty("organization jobslot", slot.Organization);
                        }
                    }

                    // Returns so the base-schedule loop below does not add the organization groups
                    // a second time.
                    return;
                }

                foreach (var behaviour in addBehaviours)
                {
                    CharacterEntity.AddBehaviourGroup(behaviour.Item1, memoryLinks, -1f, behaviour.Item2);
                }
            }

            protected override void OnEnd()
            {
                OutPutNodeName = "outAfterResume";
            }
        }
    }

    /// <summary>
    /// Node that finds the least occupied interactive slot of a chosen type on a furniture from
    /// memory, stores it, and branches on whether one was found.
    /// </summary>
    [Node.NodeWidth(300)]
    public class GetInteractiveSlot : AbstractCharacterBehaviourNode
    {
        private class GetInteractiveSlotBehaviour : GenericCharacterBehaviourFlowNodeBehaviour<GetInteractiveSlot>
        {
            protected override void OnStart()
            {
                FurnitureInstance ins = GetMemoryValue<FurnitureInstance>(Node.furnitureKey);
                if (ins != null)
                {
                    // Slots are ordered by current occupant count, then the first of the wanted
                    // type is taken, so the least crowded matching slot wins. OrderBy is stable,
                    // so ties keep list order; a null slot list yields null.
                    var slot = ins.interactiveSlot?.OrderBy(i => i.CurrentCharacter.Count)
                                                  .FirstOrDefault(i => i.Type == Node.slotType);
                    // When no slot matches, slot is null and this check fails, so control falls
                    // through to outNotFind.
                    if (slot) 
                    {
                        SetMemoryValue(Node.saveSlotKey, slot);
                        OutPutNodeName = "outIsFind";
                        End();
                        return;
                    }
                }

                OutPutNodeName = "outNotFind";
                End();
            }
        }

        public Empty inNode;

        [Node.Output(Node.ShowBackingValue.Never, Node.ConnectionType.Override, Node.TypeConstraint.Strict, false,
            connectionType = Node.ConnectionType.Multiple)]
        public Empty outIsFind;

        [Node.Output(Node.ShowBackingValue.Never, Node.ConnectionType.Override, Node.TypeConstraint.Strict, false,
            connectionType = Node.ConnectionType.Multiple)]
        public Empty outNotFind;

        /// <summary>
        /// furnitureKey is the memory key the furniture is read from; saveSlotKey is where the
        /// found slot is written.
        /// </summary>
        public string furnitureKey = "furniture";
        public string saveSlotKey = "slot";
        public InteractiveSlotSelector slotType;

        protected override ICharacterBehaviorNodeBehaviour OnCreateBehaviour(
            ICharacterBehaviourGraphBehaviour characterBehaviourGraphBehaviour)
        {
            return new GetInteractiveSlotBehaviour();
        }
    }

    /// <summary>
    /// Node that applies one teaching step to the lesson in memory and branches on whether the
    /// lesson has ended.
    /// </summary>
    [Node.NodeWidth(300)]
    public class GiveClassNode : AbstractCharacterBehaviourNode
    {
        public class GiveClassNodeBehaviour : GenericCharacterBehaviourFlowNodeBehaviour<GiveClassNode>
        {
            /// <summary>
            /// Reset on each start and read in OnEnd to choose between outOnEndCoures and
            /// outOnEndWord.
            /// </summary>
            bool isEndCourse;

            protected override void OnStart()
            {
                isEndCourse = false;

                // With no CurrentLesson in memory the node ends with isEndCourse false, so it
                // leaves through outOnEndWord.
                if (!TryGetMemoryValue("CurrentLesson", out Lesson lesson))
                {
                    End();
                    return;
                }

                // Knowledge is given before isEnd is checked, so the step that ends the lesson
                // skips the teacher effects below.
                lesson.GiveKnowledge();
                if (lesson.isEnd)
                {
                    isEndCourse = true;
                }
                else
                {
                    // Only a Teacher job carries lesson effects; each effect is applied once to
                    // every student of the current class.
                    if (CharacterEntity.Job is Teacher teacher)
                    {
                        foreach (var item in teacher.giveLessonEffects)
                        {
                            foreach (var student in lesson.CurClass.GetAllStudents())
                            {
                                item.OnGiveLesson(student);
                            }
                        }
                    }
                }
                
                End();
                // Runs after End. When the character has the tag with this fixed id, every student
                // with a discipline property gets it set to 1; students without one are skipped.
                if (CharacterEntity.CharacterInfo.Tags.ContainsKey(5280393580692550731L))
                {
                    var students = lesson.CurClass.GetAllStudents();
                    foreach (var student in students)
                    {
                        if (student.TryGetCharacterCustomProperty<DisciplineProperty>(CharacterCustomPropertyType.DisciplineProperty, out var property))
                        {
                            property.SetValue(1f);
                        }
                    }   
                }
            }

            protected override void OnEnd()
            {
                OutPutNodeName = isEndCourse ? "outOnEndCoures" : "outOnEndWord";
            }
        }

        public Empty inNode;

        [Node.Output(Node.ShowBackingValue.Never, Node.ConnectionType.Override, Node.TypeConstraint.Strict, false, connectionType = Node.ConnectionType.Multiple)]
        public Empty outOnEndWord;

        [Node.Output(Node.ShowBackingValue.Never, Node.ConnectionType.Override, Node.TypeConstraint.Strict, false, connectionType = Node.ConnectionType.Multiple)]
        public Empty outOnEndCoures;



        protected override ICharacterBehaviorNodeBehaviour OnCreateBehaviour(ICharacterBehaviourGraphBehaviour characterBehaviourGraphBehaviour)
        {
            return new GiveClassNodeBehaviour();
        }
    }

    /// <summary>
    /// Node that passes straight through to outNode. Its item hiding happens when the setup
    /// behaviour shuts down, not when the node runs.
    /// </summary>
    public class HideUmbrella : AbstractCharacterBehaviourNode
    {
        public Empty inNode;
        [Node.Output(Node.ShowBackingValue.Never, Node.ConnectionType.Override, Node.TypeConstraint.Strict, false, connectionType = Node.ConnectionType.Multiple)]
        public Empty outNode;

        public bool debugPause = false;

        public string DebugData;

        class HideUmbrellaBehaviour : GenericCharacterBehaviourFlowNodeBehaviour<HideUmbrella>, ICharacterBehaviorSetupFlowNodeBehaviour
        {
            /// <summary>
            /// Returns a fixed state label whatever the node is doing.
            /// </summary>
            protected override string OnGetState()
            {
                return "正在调试";
            }

            /// <summary>
            /// Hides each bag item whose template type has the 32 flag bit set. A missing graph,
            /// character or bag ends the pass early, and null items are skipped.
            /// </summary>
            private void TryHideUmbrella()
            {
                if (CharacterBehaviourGraphBehaviour == null) return;
                if (CharacterBehaviourGraphBehaviour.CharacterEntity == null) return;
                CharacterEntity character = CharacterBehaviourGraphBehaviour.CharacterEntity;
                if (character.BagItem == null) return;
                
                foreach (GameItemInstance item in character.BagItem)
                {
                    if (item == null) continue;
                    if (((int)item.template.type & 32) > 0)
                    {
                        item.Visable = false;
                    }
                }
            }

            protected override void OnStart()
            {
                // Ends immediately; the node does no work while the flow passes through it.
                End();
            }

            protected override void OnEnd()
            {
                OutPutNodeName = "outNode";
            }

            void ICharacterBehaviorSetupFlowNodeBehaviour.Setup()
            {

            }

            /// <summary>
            /// Shutdown runs the hiding pass, so items are hidden when this setup behaviour is torn
            /// down rather than when the node starts.
            /// </summary>
            void ICharacterBehaviorSetupFlowNodeBehaviour.Shutdown()
            {
                TryHideUmbrella();
            }
        }

        protected override ICharacterBehaviorNodeBehaviour OnCreateBehaviour(ICharacterBehaviourGraphBehaviour characterBehaviourGraphBehaviour)
        {
            return new HideUmbrellaBehaviour();
        }
    }
}
