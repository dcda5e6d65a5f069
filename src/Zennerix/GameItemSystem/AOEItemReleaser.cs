/*
 * Lets the player aim and fire an area-of-effect item. SetEffect picks the effect and item, and
 * starting the builder shows an indicator sized to the effect range that follows the snapped
 * ground position each frame. A left click off the UI calls Release, which spawns the effect
 * visuals, runs every effect entry at that point and may destroy the used item. It then looks in
 * the school bag for another item with the same template to keep aiming, and stops the builder
 * otherwise. Stopping hides the indicator and gives back UI priority and map selection.
 */
using System;
using FrameworkNs;
using ProjectSchoolNs;
using ProjectSchoolNs.BuildNs;
using ProjectSchoolNs.UINs;
using ProjectSchoolNs.WorldNs;
using UnityEngine;

namespace Zennerix.GameItemSystem
{
    public class AOEItemReleaser : BaseBuilder, IBuilderPlaceObject
    {
        /// <summary>
        /// Set by SetEffect, which must be called before the builder starts because
        /// StartBuildInternal reads its Range.
        /// </summary>
        private AOEEffect currentEffect;


        private GameItemInstance currentItem;

        public GameObject iconGO;

        public bool releasing;

        /// <summary>
        /// Raised once per entry in the effect's Effect list on each release, not once per release.
        /// </summary>
        public Action<GameItemInstance> OnReleaceItem;

        public void SetEffect(AOEEffect affect, GameItemInstance item)
        {
            currentItem = item;
            currentEffect = affect;
            UI_Main.Instance.itemUseState.SetData(item);
        }


        public override GlobalToolsModule.BuilderType type =>
            GlobalToolsModule.BuilderType.AOERelaser;

        private Vector3 pos => WorldSnapPosGround;

        protected override void StartBuildInternal()
        {
            iconGO.SetActive(true);

            UI_Main.Instance.UseUI.SetForwardDirectionAndEnabled();
            releasing = true;
            // Uniform scale equal to Range, e.g. Range 3 gives (3, 3, 3), so the indicator matches
            // the range passed to the effects.
            iconGO.transform.localScale = new Vector3(currentEffect.Range, currentEffect.Range, currentEffect.Range);
            UIManager.Instance.RegisterPriorityReason("AOE", 20f);
            // Map hover and selection stay off while aiming, so clicks go to the release instead.
            MapModule.Instance.MapSelecterSubModule.CanSelect = false;
            MapModule.Instance.MapSelecterSubModule.CanOver = false;
        }

        private void Update()
        {
            if (!releasing)
                return;

            iconGO.transform.position = pos;
            if (!UiStatic.IsOnUI && InputModule.Instance.LeftButtonDown)
            {
                Release();
            }

            // A right click shorter than 0.2 s of unscaled time cancels aiming; holding the button
            // longer leaves it running.
            if (InputModule.Instance.RightButtonDown)
            {
                DownTime = 0f;
            }
            else if (InputModule.Instance.RightButtonPress)
            {
                DownTime += Time.unscaledDeltaTime;
            }
            else if (InputModule.Instance.RightButtonUp && DownTime < 0.2f)
            {
                StopBuild();
                return;
            }
        }

        /// <summary>
        /// Seconds the right button has been held, reset on each new press.
        /// </summary>
        private float DownTime;

        public void Release()
        {
            if (currentEffect.FxEffect)
            {
                var go = UnityEngine.Object.Instantiate(currentEffect.FxEffect);
                Vector3 p = pos;
                go.transform.position = p;
                go.transform.localScale =
                    new Vector3(currentEffect.Range, currentEffect.Range, currentEffect.Range);
            }

            foreach (var item in currentEffect.Effect)
            {
                item.InvokeFromItem(pos, currentEffect.Range, currentItem);
                OnReleaceItem?.Invoke(currentItem);
            }

            if (currentEffect.DestoryItemOnUse)
            {
                currentItem.DestroySelf();
            }

            // Aiming continues with a bag item of the same template that carries an AOEEffect; the
            // first AOEEffect in its list is used.
            var findNew = Module<SchoolBagModule>.Instance.SchoolgameItem.Find(tmp =>
                tmp.template.Id == currentItem.template.Id);

            bool findAOE = false;
            if (findNew != null)
            {
                foreach (var item in findNew.template.FuncationOnPresidentBag)
                {
                    if (item is AOEEffect aoe)
                    {
                        SetEffect(aoe, findNew);
                        findAOE = true;
                        break;
                    }
                }
            }

            if (!findAOE)
            {
                StopBuild();
            }
        }

        protected override void StopBuildInternal()
        {
            iconGO.SetActive(false);
            releasing = false;
            IsStartPlaceObject = false;
            UI_Main.Instance.UseUI.SetBackDirectionAndEnabled();
            UIManager.Instance.UnregisterPriorityReason("AOE");
            // Deferred one frame, so selection stays off for input still handled in the current
            // frame.
            TimerManager.Instance.AddNextFrameCall(() =>
            {
                MapModule.Instance.MapSelecterSubModule.CanSelect = true;
                MapModule.Instance.MapSelecterSubModule.CanOver = true;
            }, TimerScope.Proper);
        }
        

        #region IPlace Object

        public bool AllowDrag => false;
        public bool IsStartPlaceObject { get; set; }

        public void StartPlaceObject()
        {
            IsStartPlaceObject = true;
            Release();
        }

        public void EndPlaceObject()
        {
            IsStartPlaceObject = false;
        }

        #endregion
    }
}
