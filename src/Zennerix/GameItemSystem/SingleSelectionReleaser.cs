/*
 * Runs a one-click item tool. SetEffect stores a SingleSelectEffect, its item and its target
 * layer. While releasing, Update highlights the hovered map object when it shares a bit with
 * targetLayer, can be followed and passes the effect's condition. A left click off the UI on a
 * highlighted target calls Release. Release spawns the visual at the snapped ground point under
 * the pointer, runs each effect entry on the selection and consumes the item if the effect says
 * so. It then rearms with another item of the same template or stops the tool. Map selection is
 * turned off while the tool runs and turned back on one frame after it stops.
 */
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
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace Zennerix.GameItemSystem
{
    public class SingleSelectionReleaser: BaseBuilder, IBuilderPlaceObject
    {
        SingleSelectEffect currentEffect;
        GameItemInstance currentItem;
        public GameObject iconGO;
        public override GlobalToolsModule.BuilderType type =>GlobalToolsModule.BuilderType.SingleSelectionRelaser;
        public MapLayer targetLayer;
        public void SetEffect(SingleSelectEffect affect,GameItemInstance item)
        {
            // The layer mask comes from the effect, so rearming with the next item's effect also
            // updates which object types can be picked.
            this.targetLayer = affect.targetLayer;
            currentItem = item;
            currentEffect = affect;
            UI_Main.Instance.itemUseState.SetData(item);
        }

        protected override void StartBuildInternal()
        {
            iconGO.SetActive(true);
            UI_Main.Instance.UseUI.SetForwardDirectionAndEnabled();
            releasing = true;
            Singleton<UIManager>.Instance.RegisterPriorityReason("AOE",20);
            Module<MapModule>.Instance.MapSelecterSubModule.CanSelect = false;
        }

        public bool releasing;

        private float DownTime;
        private void Update()
        {
            if (releasing)
            {
               
                I_Selecteable current = Module<MapModule>.Instance.MapSelecterSubModule.overtarget;
                // Checked every frame, but it only matters once the layer and type tests below
                // pass.
                var condition = currentEffect.condition.Condition.CheckCondition(current);
                
                bool selected = false;
                // The hovered object's type must share at least one bit with the mask and must be
                // followable.
                if (current!=null&&((targetLayer) & current.SelectedType) > 0)
                {
                    I_FollowableTarget tempt = current as I_FollowableTarget;
                    if (tempt != null)
                    {
                        if (condition.Item1)
                        {
                            currentSelection = tempt;
                            iconGO.gameObject.SetActive(true);
                            iconGO.transform.position = currentSelection.GetPosition() + iconOffset;
                            selected = true;
                        }
                    }
                }

                if (!selected)
                {
                    currentSelection = null;
                    iconGO.gameObject.SetActive(false);
                }

                // Fires straight away on the click, with no separate source or destination step.
                if (UiStatic.IsOnUI==false&&currentSelection!=null&& Module<InputModule>.Instance.LeftButtonDown)
                {
                    Release();
                }

                // A right click released within 0.2 s of unscaled time stops the tool, while a
                // longer hold does not.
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
                    StopBuild();
                }
            }
        }

        private Vector3 pos => WorldSnapPosGround;

        public void Release()
        {
            if (currentEffect.FxEffect)
            {
                GameObject fv = Object.Instantiate(currentEffect.FxEffect);
                // The visual goes to the ground point under the pointer, not to the selection's
                // own position.
                Vector3 pos = this.pos;
                fv.transform.position = pos;
                fv.transform.localScale =
                    new Vector3(currentEffect.Range, currentEffect.Range, currentEffect.Range);
            }

            // Each entry gets the current selection and the item. OnReleaceItem fires once per
            // entry.
            foreach (var e in currentEffect.Effect)
            {
                e.InvokeFromItem(currentSelection,currentItem);
                OnReleaceItem?.Invoke(currentItem);
            }

            if (currentEffect.DestoryItemOnUse)
            {
                
                currentItem.DestroySelf();
            }

            // Takes the first bag item with the same template Id and rearms with its first
            // SingleSelectEffect; without one the tool stops.
            var item = Module<SchoolBagModule>.Instance.SchoolgameItem.Find(i=>
                i.template.Id == currentItem.template.Id);
            bool hasFuncation = false;
            if (item != null)
            {
                foreach (var fun in item.template.FuncationOnPresidentBag)
                {
                    if (fun is SingleSelectEffect t)
                    {
                        this.SetEffect(t, item);
                        hasFuncation = true;
                        break;
                    }
                }
            }

            if (!hasFuncation)
            {
                StopBuild();
            }
        }

        protected override void StopBuildInternal()
        {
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
        public I_FollowableTarget currentSelection;
        
        public bool AllowDrag => false;

        public bool IsStartPlaceObject { get; set; }

        /// <summary>
        /// Unlike the Update path, this fires Release without checking that a selection is
        /// highlighted.
        /// </summary>
        public void StartPlaceObject()
        {
            IsStartPlaceObject = true;
            Release();
        }

        public void EndPlaceObject()
        {
            IsStartPlaceObject = false;
          
        }
    }
}
