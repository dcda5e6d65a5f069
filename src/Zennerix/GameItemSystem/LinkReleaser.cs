/*
 * Runs a two-target item tool. While releasing, Update checks the hovered map object against the
 * effect's first condition and layer until a source is chosen, and against the second pair after
 * that. A target that passes is highlighted and can be clicked. The first click stores
 * FromSelection and the second stores ToSelection and calls Release. Until then a line arcs from
 * the source to the hovered target or, failing that, to the ground point under the pointer.
 * Release spawns visuals at both ends, runs the effect entries and consumes the item if the effect
 * says so. It then rearms with another item of the same template or stops the tool. Map selection
 * is turned off while the tool runs and turned back on one frame after it stops.
 */
using System.Collections.Generic;
using FrameworkNs;
using FrameworkNs.PoolNs;
using FrameworkNs.UINs;
using ProjectSchoolNs;
using ProjectSchoolNs.BuildNs;
using ProjectSchoolNs.GameItemNs;
using ProjectSchoolNs.UINs;
using ProjectSchoolNs.WorldNs;
using Sirenix.OdinInspector;
using Sirenix.Serialization;
using UnityEngine;
using UnityEngine.UI;

namespace Zennerix.GameItemSystem
{
    public class LinkReleaser: BaseBuilder, IBuilderPlaceObject
    {
        LinkSelectEffect currentEffect;
        GameItemInstance currentItem;
        public GameObject iconGO;
        public override GlobalToolsModule.BuilderType type => GlobalToolsModule.BuilderType.LinkRelaser;
        /// <summary>
        /// Set each frame from targetLayer1 or targetLayer2, depending on whether a source is
        /// already chosen.
        /// </summary>
        public MapLayer targetLayer;
        public void SetEffect(LinkSelectEffect affect,GameItemInstance item)
        {
            currentItem = item;
            currentEffect = affect;
            UI_Main.Instance.itemUseState.SetData(item);
        }

        /// <summary>
        /// Clears both selections and hides the line, so every start begins at the source step, and
        /// turns off normal map selection.
        /// </summary>
        protected override void StartBuildInternal()
        {
            iconGO.SetActive(true);
            UI_Main.Instance.UseUI.SetForwardDirectionAndEnabled();
            releasing = true;
            Singleton<UIManager>.Instance.RegisterPriorityReason("AOE",20);
            Module<MapModule>.Instance.MapSelecterSubModule.CanSelect = false;
            FromSelection = null;
            ToSelection = null;
            line.gameObject.SetActive(false);
        }

        public bool releasing;

        private float DownTime;
        
        private void Update()
        {
            if (releasing)
            {
                I_Selecteable current = Module<MapModule>.Instance.MapSelecterSubModule.overtarget;
                // Defaults to failing, so nothing is highlighted while no object is hovered.
                var condition = (false,"");
                if (current != null)
                {
                    if (FromSelection == null)
                    {
                        condition = currentEffect.condition1.Condition.CheckCondition(current);
                        targetLayer = currentEffect.targetLayer1;
                    }
                    else
                    {
                        condition = currentEffect.condition2.Condition.CheckCondition(current);
                        targetLayer = currentEffect.targetLayer2;
                    }
                }
                
                bool selected = false;
                // The layers are bit masks, and the hovered object's type must share at least one
                // bit with the current layer.
                if (current!=null&&((targetLayer) & current.SelectedType) > 0)
                {
                    I_FollowableTarget tempt = current as I_FollowableTarget;
                    if (tempt != null)
                    {
                        if (condition.Item1)
                        {
                            // The chosen source can't also be picked as the destination.
                            if (!(FromSelection != null && object.ReferenceEquals(tempt,FromSelection)))
                            {
                                currentSelection = tempt;
                                iconGO.gameObject.SetActive(true);
                                iconGO.transform.position = currentSelection.GetPosition() + iconOffset;
                                selected = true;
                            }
                        }
                    }
                }

                if (!selected)
                {
                    currentSelection = null;
                    iconGO.gameObject.SetActive(false);
                }

                // A click counts only off the UI and with a valid highlighted target;
                // StartPlaceObject then decides whether it sets the source or the destination.
                if (UiStatic.IsOnUI==false&&currentSelection!=null&& Module<InputModule>.Instance.LeftButtonDown)
                {
                    StartPlaceObject();
                }

                // A right click released within 0.2 s of unscaled time drops both selections and
                // stops the tool, while a longer hold changes nothing.
                if (Module<InputModule>.Instance.RightButtonDown)
                {
                    DownTime = 0f;
                }
                else if (Module<InputModule>.Instance.RightButtonPress)
                {
                    DownTime += Time.unscaledDeltaTime;
                }
                else if (Module<InputModule>.Instance.RightButtonUp&&(DownTime<0.2f))
                {
                    FromSelection = null;
                    ToSelection = null;
                    line.gameObject.SetActive(false);
                    StopBuild();
                }


                // Hidden every frame and shown again only while a source exists, so the line
                // vanishes as soon as the selections are cleared.
                line.gameObject.SetActive(false);
                if (FromSelection != null)
                {
                    points.Clear();
                    Vector3 start = FromSelection.GetPosition();
                    Vector3 end = pos;
                    if (currentSelection != null)
                    {
                        end = currentSelection.GetPosition();

                    }

                    float dis = Vector3.Distance(start, end);
                    // Samples one point per whole unit of distance and then adds the end point.
                    // For a distance of 3.5 the fractions are 0, 0.286, 0.571 and 0.857, which
                    // with the end gives five points; a distance of 0 yields only the end point.
                    for (int i = 0; i < dis; i++)
                    {
                        float precent =i /dis;
                        if (float.IsInfinity(precent))
                        {
                            precent = 0;
                        }
                        Vector3 pos = Vector3.Lerp(start, end,precent);
                        // The lift at each point is the curve value at that fraction, capped at
                        // maxHeight.
                        pos.y +=Mathf.Min(LinkCurve.Evaluate(precent),maxHeight);
                        points.Add(pos);
                    }

                    points.Add(end);
                    line.gameObject.SetActive(true);
                    line.positionCount = points.Count;
                    line.SetPositions(points.ToArray());
                    Debug.DrawLine(start,end);
                   
                }
            }
          
        }
        /// <summary>
        /// Sampled over the fraction 0 to 1 of the way from the source to the end point.
        /// </summary>
        public AnimationCurve LinkCurve;
        List<Vector3> points = new List<Vector3>();
        private Vector3 pos => WorldSnapPosGround;

        public float maxHeight;


        /// <summary>
        /// Needs both FromSelection and ToSelection set, because the visuals and the effects read
        /// both of them.
        /// </summary>
        public void Release()
        {
            if (currentEffect.FxEffect)
            {
                GameObject fv = Object.Instantiate(currentEffect.FxEffect);
                var temp = FromSelection.GetPosition();
                fv.transform.position = temp;
                fv.transform.localScale =
                    new Vector3(currentEffect.Range, currentEffect.Range, currentEffect.Range);
                
                GameObject fv2 = Object.Instantiate(currentEffect.FxEffect);
                temp = ToSelection.GetPosition();
                fv2.transform.position = temp;
                fv2.transform.localScale =
                    new Vector3(currentEffect.Range, currentEffect.Range, currentEffect.Range);
            }

            // Each entry gets the source, the destination and the item. OnReleaceItem fires once
            // per entry.
            foreach (var e in currentEffect.Effect)
            {
                e.InvokeFromItem(FromSelection,ToSelection,currentItem);
                OnReleaceItem?.Invoke(currentItem);
            }

            if (currentEffect.DestoryItemOnUse)
            {
                currentItem.DestroySelf();
            }

            // Takes the first bag item with the same template Id and rearms with its first
            // LinkSelectEffect; hasFuncation records whether that happened.
            var item = Module<SchoolBagModule>.Instance.SchoolgameItem.Find(i=>
                i.template.Id == currentItem.template.Id);
            bool hasFuncation = false;
            if (item != null)
            {
                foreach (var fun in item.template.FuncationOnPresidentBag)
                {
                    if (fun is LinkSelectEffect t)
                    {
                        this.SetEffect(t, item);
                        hasFuncation = true;
                        break;
                    }
                }
            }

            // The selections are cleared after every release, so a rearmed tool starts again at
            // the source step.
            FromSelection = null;
            ToSelection = null;
            line.gameObject.SetActive(false);
            
            
            if (!hasFuncation)
            {
                FromSelection = null;
                ToSelection = null;
                line.gameObject.SetActive(false);
                StopBuild();
            }
        }

        protected override void StopBuildInternal()
        {
            line.gameObject.SetActive(false);
            IsStartPlaceObject = false;
            
            iconGO.SetActive(false);
            releasing = false;
            UI_Main.Instance.UseUI.SetBackDirectionAndEnabled();
            Singleton<UIManager>.Instance.UnregisterPriorityReason("AOE");
            // Deferred through TimerManager, so map selection and hover stay off for the rest of
            // the current frame.
            Singleton<TimerManager>.Instance.AddNextFrameCall(() =>
            {
                Module<MapModule>.Instance.MapSelecterSubModule.CanSelect = true;
                Module<MapModule>.Instance.MapSelecterSubModule.CanOver = true;
            });
        }

        public System.Action<GameItemInstance> OnReleaceItem;
        public Vector3 iconOffset;
        /// <summary>
        /// Set by the first click and read by Update to switch to the second condition and to draw
        /// the line.
        /// </summary>
        public I_FollowableTarget FromSelection;
        public I_FollowableTarget ToSelection;
        public I_FollowableTarget currentSelection;
        
        public LineRenderer line;

        public bool AllowDrag => false;

        public bool IsStartPlaceObject { get; set; }

        /// <summary>
        /// With no source yet, the highlighted target becomes the source; otherwise it becomes the
        /// destination and the effect fires at once.
        /// </summary>
        public void StartPlaceObject()
        {
            IsStartPlaceObject = true;
            if (FromSelection == null)
            {
                FromSelection = currentSelection;
            }
            else
            {
                ToSelection = currentSelection;
                this.Release();         
            }

           
        }

        public void EndPlaceObject()
        {
            IsStartPlaceObject = false;
          
        }
    }
}
