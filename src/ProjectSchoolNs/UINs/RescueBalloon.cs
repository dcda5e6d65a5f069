/*
 * A disaster balloon that marks someone needing rescue. It shows a localized tip and a fill bar
 * for progress, and derives its floor and room from its world position. On recycle it returns to
 * DisasterModule's rescue pool.
 */
using Sirenix.OdinInspector;
using UnityEngine;
using UnityEngine.UI;
using ProjectSchoolNs.DisasterNs;
using ProjectSchoolNs.UtilitiesNs;
using ProjectSchoolNs.WorldNs;
using FrameworkNs;

namespace ProjectSchoolNs.UINs
{
    public class RescueBalloon : DisasterBalloonBase
    {
        [SerializeField] Image progressSlider;
        protected override string GetNormalTips()
        {
            return Framework.I18nMgr.GetText("救助");
        }

        protected override void  RefreshPos()
        {
            base.RefreshPos();
            // The integer grid y coordinate is used as the floor number.
            var gridPos = TiledMapTransfrom.WorldPosToGridPosToInt3(pos);
            int floor = gridPos.y;
            Zennerix.Map.Room room = Module<MapModule>.Instance.GetRoom(gridPos);
            RefreshFloorAndRoom(floor, room);
        }

        public void SetProgress(float progress)
        {
            progressSlider.fillAmount = progress;
            // The duration is 0.5 s for each started fifth of progress. For example, 0.5 gives
            // ceil(2.5) = 3, so 1.5 s; 1 gives 2.5 s; 0 gives 0.
            StartEndtweenplayer.duration = Mathf.Ceil(progress / 0.2f) * 0.5f;
        }

        public override void OnTake()
        {
            base.OnTake();
            // Starts from full progress, notifies listeners that a rescue is needed, then shows
            // the balloon and plays its show tween from the start.
            SetProgress(1f);
            Module<DisasterModule>.Instance.onNeedRescue?.Invoke();

            gameObject.SetActive(true);
            TweenUtil.PlayForwardFromStart(showTween);
        }

        public override void OnRecycle()
        {
            base.OnRecycle();
            // Clearing OnClick keeps a pooled balloon from carrying the previous click handler
            // into its next use.
            OnClick = null;
        }

        protected override void Recycle()
        {
            // The null-conditional skips recycling when DisasterModule has no instance.
            Module<DisasterModule>.Instance?.rescueBalloonPool.Recycle(this);
        }
    }
}
