/*
 * Runs a drag-to-paint item tool: once SetEffect has supplied a BrushEffect and its item and
 * StartBuild has been called, Update moves a range-scaled icon to the snapped ground point under
 * the pointer every frame. A left press sets isMouseDown and a left release clears it. While the
 * button is held and the pointer is off the UI, each move of the grid position farther than the
 * effect's snap distance fires Release. Release spawns the effect visual, runs the effect entries
 * and may consume the item. It then rearms with another item of the same template or ends the
 * tool, and a short right click also ends it.
 */
using FrameworkNs;
using FrameworkNs.PoolNs;
using FrameworkNs.UINs;
using FrameworkNs.UtilitiesNs;
using ProjectSchoolNs;
using ProjectSchoolNs.BuildNs;
using ProjectSchoolNs.GameItemNs;
using ProjectSchoolNs.OrganizationalNs;
using ProjectSchoolNs.UINs;
using ProjectSchoolNs.WorldNs;
using Sirenix.OdinInspector;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace Zennerix.GameItemSystem
{
    public class BrushReleaser: BaseBuilder, IBuilderPlaceObject
    {
        /// <summary>
        /// Set by StartBuildInternal and cleared by StopBuildInternal; Update does nothing at all
        /// while it is false.
        /// </summary>
        public bool isDrawing;

        public BrushEffect currentaffect;

        public GameItemInstance item;

        /// <summary>
        /// Snapped ground point under the pointer, read each frame to place the icon and at each
        /// release as the effect centre.
        /// </summary>
        private Vector3 pos => WorldSnapPosGround;

        public GameObject iconGO;
        public override GlobalToolsModule.BuilderType type => GlobalToolsModule.BuilderType.BrushRelaser;

        /// <summary>
        /// Must run before StartBuild, because StartBuildInternal scales the icon from
        /// currentaffect.Range; Release also calls it to move on to the next bag item of the same
        /// template.
        /// </summary>
        public void SetEffect(BrushEffect brushEffect,GameItemInstance item)
        {
            this.item = item;
            this.currentaffect = brushEffect;
            
            UI_Main.Instance.itemUseState.SetData(item);
        }

        protected override void StartBuildInternal()
        {
            isDrawing =true;
            iconGO.SetActive(true);
            UI_Main.Instance.UseUI.SetForwardDirectionAndEnabled();
            // Uniform scale taken from the effect range, e.g. Range 3 gives (3,3,3), the same
            // scale Release gives each spawned visual.
            iconGO.transform.localScale = new Vector3(currentaffect.Range,currentaffect.Range,currentaffect.Range);
            Singleton<UIManager>.Instance.RegisterPriorityReason("Brush",20);
        }

        private void Update()
        {
            if (isDrawing)
            {
                Vector3 pos = this.pos;
                Vector3 gridPos = TiledMapTransfrom.WorldPosToGridPos(pos);
                iconGO.transform.position = pos;
                if (Module<InputModule>.Instance.LeftButtonDown)
                {
                    StartPlaceObject();
                }
                if (Module<InputModule>.Instance.LeftButtonUp)
                {
                    EndPlaceObject();
                }

                // The distance is measured in grid coordinates from the last release, so with snap
                // 1 a drag from grid (3,0,3) to (3,0,4.5) covers 1.5 and fires one release. A
                // press at the spot of the previous release fires nothing until the pointer moves
                // past the snap distance.
                if (isMouseDown && !InputModule.IsOnUI && Vector3.Distance(lastPosition, gridPos) > currentaffect.snap)
                {
                    Release();
                    lastPosition = gridPos;
                }

                // A right press released within 0.2 s of unscaled time ends the tool, so time
                // scaling doesn't change the cut-off, while a longer hold leaves it running.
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

        public void Release()
        {
            // Read once, before anything else happens, so that the same flag decides both the
            // destruction and the hand-over at the end of the method.
            bool destroyOnUse = currentaffect.DestoryItemOnUse;
            if (destroyOnUse)
            {
                item.DestroySelf();
            }

            GameObject fv = Object.Instantiate(currentaffect.FxEffect);
            Vector3 pos = this.pos;
            fv.transform.position = pos;
            fv.transform.localScale =
                new Vector3(currentaffect.Range, currentaffect.Range, currentaffect.Range);
            
            // Each entry gets the snapped world position and the range, and all of them run after
            // the visual has been spawned.
            foreach (var e in currentaffect.Effect)
            {
                e.Invoke(pos,currentaffect.Range);
            }
            
            OnReleaceItem?.Invoke(item);

            // A spent item hands the tool to the next bag item of the same template, else ends it.
            if (destroyOnUse)
            {
                // Takes the first bag item with the same template Id and, inside it, the first bag
                // function that is a BrushEffect. Without either, the tool stops.
                var next = Module<SchoolBagModule>.Instance.SchoolgameItem.Find(i =>
                    i.template.Id == item.template.Id);
                BrushEffect nextEffect = null;
                if (next != null)
                {
                    foreach (var fun in next.template.FuncationOnPresidentBag)
                    {
                        if (fun is BrushEffect b)
                        {
                            nextEffect = b;
                            break;
                        }
                    }
                }

                if (nextEffect != null)
                {
                    SetEffect(nextEffect, next);
                }
                else
                {
                    StopBuild();
                }
            }
        }

        protected override void StopBuildInternal()
        {
            isMouseDown = false;
            iconGO.SetActive(false);
            if(isDrawing)
                isDrawing = false;
            UI_Main.Instance.UseUI.SetBackDirectionAndEnabled();
            Singleton<UIManager>.Instance.UnregisterPriorityReason("Brush");
        }

        public System.Action<GameItemInstance> OnReleaceItem;
        /// <summary>
        /// Grid position of the last release, which Update compares against; it starts at the zero
        /// vector.
        /// </summary>
        private Vector3 lastPosition;
        /// <summary>
        /// Seconds the right button has been held, reset on each right press.
        /// </summary>
        private float DownTime;

        public bool AllowDrag => true;

        /// <summary>
        /// Mirrors the held state of the left button, which StartPlaceObject and EndPlaceObject
        /// toggle.
        /// </summary>
        public bool IsStartPlaceObject => isMouseDown;
        private bool isMouseDown;

        public void StartPlaceObject()
        {
            this.isMouseDown = true;
        }

        public void EndPlaceObject()
        {
            this.isMouseDown = false;
        }
    }
}
