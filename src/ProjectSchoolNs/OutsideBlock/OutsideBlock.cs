/*
 * A plot on the map beside the school that shows one content at a time and swaps it as days pass.
 * At each day start the block unlocks once the school's SmoothLv reaches unlockLevel and counts
 * NextStepTime down. When the count runs out, it asks the content for a successor through GenNext.
 * SetContent closes the old content's effects, linked mission and display before showing the new
 * one, optionally behind a build stage. Effects are copied per block from the content asset, so
 * their state is not shared between plots. The block also registers with the map collider for
 * hover and selection, and fills OutsideBlockInspector.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using FrameworkNs;
using Helpers2;
using Zennerix;
using Zennerix.Common;
using Zennerix.MissionSystem;
using ProjectSchoolNs.SchoolNs;
using ProjectSchoolNs.WorldNs;
using Sirenix.OdinInspector;
using Sirenix.Serialization;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using ProjectSchoolNs.UINs;
using ProjectSchoolNs.CameraNs;
using FrameworkNs.ConfigNs;
using ProjectSchoolNs.CharacterNs;
using ProjectSchoolNs.InfluenceNs;
using ProjectSchoolNs.OtherForcesNs;
using UnityEngine.Events;
using ProjectSchoolNs.EventCircleNs;
using ProjectSchoolNs.MissionNs;
using CharacterBehaviour;
using ProjectSchoolNs.TimeNs;
using ActorFinder;
using ProjectSchoolNs;
using Color = UnityEngine.Color;
using System.Diagnostics;
using Debug = UnityEngine.Debug;

namespace ProjectSchoolNs.OutsideBlock
{
    // 顶级，影响学校的设施
    public class OutsideBlock : SerializedMonoBehaviour, I_FirstCustomInspectorObject, I_SelectableOctreeAgent
    {
        public I18nText blockName;
        public I18nText blockInfo;

        public BoxCollider boxCollider;

        public GameObject SelectBound;
        public GameObject OverBound;

        public OutsideBlockContent currentContent;
        public float unlockLevel;
        /// <summary>
        /// Days left on the current content; decremented once per unlocked day start and saved as
        /// remaining.
        /// </summary>
        public int NextStepTime;

        public GameObject currentBlock;
        public Transform BlockRoot;

        public OutsideBlockBuildProgress buildProgress;
        /// <summary>
        /// Not serialized, so Awake creates it; it holds this block's own copies of the content's
        /// effects.
        /// </summary>
        [NonSerialized]
        public List<OutAreaEffect> effect;

        public DynamicPorperty porperty;

        /// <summary>
        /// Mission opened for the current content, if any; CloseCurrentContent closes it when the
        /// content is replaced.
        /// </summary>
        private MissionGrph linkMission;

        /// <summary>
        /// building while the build progress runs, keeping once the content is open; the inspector
        /// hides effects and buttons while building.
        /// </summary>
        public BlockState state = BlockState.building;
        public bool isUnlock = false;


        public enum BlockState
        {
            building,
            keeping
        }

        private void Awake()
        {
            porperty = new DynamicPorperty();
            effect = new List<OutAreaEffect>();
        }

        /// <summary>
        /// Hover and selection are offered only on unlocked plots.
        /// </summary>
        public bool canSelect => isUnlock;

        public bool canOver => isUnlock;
        public MapLayer SelectedType => MapLayer.Land;

        public Vector3 Wpos;
        public Vector3 Wsize;

        public Vector3 pos;
        public Vector3 size;

        Action focus;
        void Start()
        {
            // World position of the collider's centre.
            Wpos = boxCollider.transform.localToWorldMatrix.MultiplyPoint(boxCollider.center);
            // Transforms the size as a point and subtracts the block position: for an unrotated,
            // unscaled collider on the block at (10,0,5) with size (4,2,4), this gives (14,2,9)
            // minus (10,0,5) = (4,2,4).
            Wsize = boxCollider.transform.localToWorldMatrix.MultiplyPoint(boxCollider.size) - transform.position;


            pos = WorldNs.TiledMapTransfrom.WorldPosToGridPos(Wpos);
            size = WorldNs.TiledMapTransfrom.WorldPosToGridPos(Wsize);

            // Registered in grid coordinates; OnDestroy removes the entry.
            Module<WorldNs.MapModule>.Instance.MapCollider.AddSimple(this, new Bounds(pos, size));

            SelectBound.gameObject.SetActive(false);
            OverBound.gameObject.SetActive(false);


            // Layer 5 is Unity's built-in UI layer.
            SelectBound.gameObject.layer = 5;
            OverBound.gameObject.layer = 5;
        }

        public void OnDayChanged()
        {
            try
            {


                // While SmoothLv is below unlockLevel the plot stays locked and its countdown does
                // not move; a plot with no content yet gets the empty content for one day, without
                // a build stage.
                if (Module<SchoolModule>.Instance.SmoothLv < this.unlockLevel)
                {
                    if (currentContent == null)
                    {
                        SetContent(Module<MapModule>.Instance.OutSideBlockSubModule.config.emptyContent, 1, false);
                    }
                    isUnlock = false;
                    return;
                }
                else
                {
                    isUnlock = true;
                    BlockRoot.gameObject.SetActive(true);


                    // 如果建筑/设施处于空状态
                    if (currentContent == null)
                    {
                        OutsideBlockContent empty = Module<MapModule>.Instance.OutSideBlockSubModule.config.emptyContent;
                        SetContent(empty, empty.duration, false);
                    }

                    // 配置内容
                    if (NextStepTime <= 0)
                    {
                        // GenNext may return nothing; the content then stays and NextStepTime
                        // drops below zero, so the swap is tried again at the next day start.
                        OutsideBlockContent outsideBlockContent = currentContent.GenNext();
                        if (outsideBlockContent)
                        {
                            // A build stage is shown only when the outgoing content lasted some
                            // days; after a zero-duration content the next one opens at once.
                            if (currentContent.duration > 0)
                            {
                                SetContent(outsideBlockContent, outsideBlockContent.duration, true);
                            }
                            else
                            {
                                SetContent(outsideBlockContent, outsideBlockContent.duration, false);

                            }
                        }
                    }

                    // Runs on the same day start that set a content: with duration 3, that day
                    // leaves 2, the next two leave 1 and 0, and the third day start after it swaps
                    // again, so the content stays three days.
                    NextStepTime--;
                }

            }
            catch (Exception e)
            {
            }
        }

        public void OnUpdate(float dt)
        {
            if (isUnlock == false || currentContent == null)
                return;
            // A zero-duration content is replaced on the next frame with no build stage, and its
            // effects are never ticked.
            if (currentContent.duration == 0)
            {
                OutsideBlockContent variable = currentContent.GenNext();
                if (variable)
                {
                    SetContent(variable, variable.duration, false);
                }
            }
            else
            {
                foreach (var variable in this.effect)
                {
                    variable.OnUpdate(dt);
                }
            }
        }


        public void SetContent(OutsideBlockContent content, int duration, bool needBuild = false)
        {
            CloseCurrentContent();

            currentContent = content;
            // A duration of 0 means the content's own duration is used.
            if (duration == 0)
            {
                this.NextStepTime = content.duration;
            }
            else
            {
                this.NextStepTime = duration;
            }

            // The display is instantiated under BlockRoot with its transform reset, before any
            // build stage or effect runs.
            this.currentBlock = Instantiate(content.display, BlockRoot, false);
            this.currentBlock.transform.ResetTRS();


            if (needBuild)
            {
                // The display stays hidden until the build progress calls OpenContent.
                this.currentBlock.SetActive(false);
                StartBuildStage();
            }
            else
                OpenContent();

            // If this block is selected, clearing and setting the selection again applies it to
            // the new content.
            if (Module<MapModule>.Instance.MapSelecterSubModule.selectTarget == this)
            {
                Module<MapModule>.Instance.MapSelecterSubModule.SetSelectObject(null);
                Module<MapModule>.Instance.MapSelecterSubModule.SetSelectObject(this);
            }
        }

        private void CloseCurrentContent()
        {
            // A block with no content yet, as after Awake, has nothing to close.
            if (currentContent != null)
            {
                if (effect != null)
                {
                    foreach (var variable in effect)
                    {
                        variable.OnClose();
                    }

                    effect.Clear();
                }

                if (linkMission != null)
                {
                    Module<MissionModule>.Instance.CloseMission(linkMission);
                }

                // SetContent and LoadContent both call this before instantiating, so the old
                // display is removed before the new one appears.
                currentBlock.DestroySelf();
            }
        }

        /// <summary>
        /// Restores a saved content with no build stage and no linked mission; effects get OnResume
        /// instead of OnOpen.
        /// </summary>
        public void LoadContent(OutsideBlockContent content, int duration)
        {
            CloseCurrentContent();

            currentContent = content;
            this.NextStepTime = duration;

            this.currentBlock = Instantiate(content.display, BlockRoot, false);
            this.currentBlock.transform.ResetTRS();
            state = BlockState.keeping;
            this.currentBlock.SetActive(true);

            this.buildProgress.gameObject.SetActive(false);

            if (currentContent != null && currentContent.effect != null)
            {
                foreach (OutAreaEffect variable in currentContent.effect)
                {
                    // CreateCopy gives this block its own effect object, so fields such as an
                    // influence entry or a spawned circle are not shared through the asset.
                    OutAreaEffect temp = SerializationUtility.CreateCopy(variable) as OutAreaEffect;
                    if (temp != null)
                    {
                        this.effect.Add(temp);
                        temp.Initialize(this);
                        temp.OnResume();
                    }
                }
            }

        }

        void StartBuildStage()
        {
            state = BlockState.building;
            this.buildProgress.gameObject.SetActive(true);
            // Subscribing before StartBuild means a build that finishes within that call still
            // opens the content.
            this.buildProgress.onBuildFinish += this.OpenContent;

            this.buildProgress.StartBuild();
        }

        void OpenContent()
        {
            state = BlockState.keeping;
            this.currentBlock.SetActive(true);

            this.buildProgress.gameObject.SetActive(false);


            if (currentContent != null && currentContent.effect != null)
            {
                foreach (OutAreaEffect variable in currentContent.effect)
                {
                    // Null entries in the asset's effect array are skipped.
                    if (variable != null)
                    {
                        OutAreaEffect temp = SerializationUtility.CreateCopy(variable) as OutAreaEffect;
                        this.effect.Add(temp);
                        temp.Initialize(this);
                        temp.OnOpen();
                    }
                }
            }

            // An id of 0 means the content has no linked mission.
            if (currentContent.LinkMissionTempleteID != 0)
            {
                // The focus action selects this block and moves the camera to it; the mission
                // receives it as the Focus link, next to the block itself and its translated name.
                focus += () => {
                    Module<WorldNs.MapModule>.Instance.MapSelecterSubModule.SetSelectObject(this);
                    Focus();
                };

                List<MemoryLink> links = new List<MemoryLink>();
                links.Add(new MemoryLink(this, "SecurityProblems"));
                links.Add(new MemoryLink(this.blockName.GetText(), "blockName"));
                links.Add(new MemoryLink(focus,"Focus"));

                linkMission = Module<MissionModule>.Instance.OpenGraphMission(currentContent.LinkMissionTempleteID, links);
            }
        }


        void OnDestroy()
        {
            Module<WorldNs.MapModule>.Instance.MapCollider.RemoveSimple(this);
        }

        public void Select()
        {
            this.SelectBound.gameObject.SetActive(true);
        }

        public void DeSelect()
        {
            this.SelectBound.gameObject.SetActive(false);
        }


        public void OnOverTarget()
        {
            this.OverBound.gameObject.SetActive(true);
        }


        public void OnLeaveOverTarget()
        {
            this.OverBound.gameObject.SetActive(false);
        }

        public void Focus(float speed = 0.1f)
        {
            // Locked plots ignore focus requests.
            if (!isUnlock)
                return;

            Module<CameraModule>.Instance.MainControl.MoveTo(transform.position, true, 0.1f);
        }

        public void DebugMode(bool mode)
        {
        }

        public bool GetDebug()
        {
            return false;
        }

        /// <summary>
        /// Plots cannot be dragged; the drag and debug members do nothing.
        /// </summary>
        public bool CanDrag => false;

        public void BeginDrag(Vector3 screenPos)
        {
        }

        public void Draging(Vector3 screenPos)
        {
        }

        public void EndDrag(Vector3 screenPos)
        {
        }

        public string GetCustomInspectorPath => "OutsideBlockInspector";
        /// <summary>
        /// The panel named by GetCustomInspectorPath is cast to OutsideBlockInspector and filled
        /// from this block.
        /// </summary>
        public void SetPanelData(UIPanelBase panel)
        {
            ((OutsideBlockInspector)panel).SetData(this);
        }
    }
}
