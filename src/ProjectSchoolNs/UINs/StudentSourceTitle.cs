/*
 * Floating title for an outside student source that shows the site name, recruiting progress and
 * state, and scales with the camera zoom. Zoom events are subscribed in AfterChangeData and
 * unsubscribed in BeforeChangeData, so each data swap moves the listener. RefreshUI sets the name
 * and initial values, Update re-reads progress and state every frame, and UpdateTitle, when
 * called, eases the title toward a zoom-dependent height above the source and converts that point
 * to screen space. Both buttons force-select the source on the map.
 */
using FrameworkNs;
using ProjectSchoolNs.CameraNs;
using ProjectSchoolNs.WorldNs;
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace ProjectSchoolNs.UINs
{
    public class StudentSourceTitle : DataUIBase<OutsideStudentSource>, FrameworkNs.EventNs.IEventListener
    {
        [SerializeField]
        TMP_Text nameText;
        [SerializeField]
        TMP_Text nameTextSmall;
        [SerializeField]
        TMP_Text StateTextSmall;
        [SerializeField]
        TMP_Text StateText;
        [SerializeField]
        Image progressfill;
        [SerializeField]
        Image progressfillSlider;

        /// <summary>
        /// Scale per zoom level, indexed by the zoom value; it needs an entry for every zoom the
        /// camera can report.
        /// </summary>
        public List<float> SizeByZoon;
        /// <summary>
        /// Target height above the source per zoom level, indexed 0 to 5; for example zoom 3
        /// targets a height of 3.
        /// </summary>
        public float[] HeightByZoom = new float[6] { 1.4f, 1.4f, 2f, 3f, 4f , 5f};

        /// <summary>
        /// Smoothed height, moved toward the target in UpdateTitle.
        /// </summary>
        public float currentHeight;
        public int CollapseZoon;

        public Button Btn;
        public Button Btn2;
        public GameObject Progress;

        /// <summary>
        /// Text colours for the recruiting and not-recruiting states.
        /// </summary>
        public Color IsActive;
        public Color IsNotActive;

        private void Awake()
        {
            Btn.onClick.AddListener(SelectTarget);
            Btn2.onClick.AddListener(SelectTarget);
        }

        /// <summary>
        /// Does nothing without data.
        /// </summary>
        private void SelectTarget()
        {
            if (GenericData != null)
            {
                MapModule.Instance.MapSelecterSubModule.ForceSelect(GenericData);
            }
        }

        /// <summary>
        /// Unity's bool test returns early for null or destroyed data; the title mirrors the
        /// source's active state and applies the current zoom scale at once, because the zoom event
        /// fires only on change.
        /// </summary>
        protected override void RefreshUI(OutsideStudentSource data)
        {
            if (!data)
                return;

            this.gameObject.SetActive(data.gameObject.activeSelf);

            var zoon = CameraModule.Instance.MainControl.Zoom;
            OnZoonChanged(zoon);

            var inst = data.source;
            nameTextSmall.text = inst.config.siteNameI18n.GetText();
            progressfill.fillAmount = inst.progress;
            progressfillSlider.fillAmount = inst.progress;
            if (inst.isRecruiting)
            {
                StateTextSmall.text = FrameworkNs.Framework.I18nMgr.GetText("正在招生");
                StateText.text = FrameworkNs.Framework.I18nMgr.GetText("正在招生");
                StateTextSmall.color = IsActive;
                StateText.color = IsActive;
            }
            else
            {
                StateTextSmall.text = FrameworkNs.Framework.I18nMgr.GetText("招生未开始");
                StateText.text = FrameworkNs.Framework.I18nMgr.GetText("招生未开始");
                StateTextSmall.color = IsNotActive;
                StateText.color = IsNotActive;
            }
        }

        /// <summary>
        /// Repeats RefreshUI's progress and state logic every frame, so the bars and labels track
        /// the source continuously.
        /// </summary>
        private void Update()
        {
            if (GenericData == null)
                return;

            var inst = GenericData.source;
            progressfill.fillAmount = inst.progress;
            progressfillSlider.fillAmount = inst.progress;
            if (inst.isRecruiting)
            {
                StateTextSmall.text = FrameworkNs.Framework.I18nMgr.GetText("正在招生");
                StateText.text = FrameworkNs.Framework.I18nMgr.GetText("正在招生");
                StateTextSmall.color = IsActive;
                StateText.color = IsActive;
            }
            else
            {
                StateTextSmall.text = FrameworkNs.Framework.I18nMgr.GetText("招生未开始");
                StateText.text = FrameworkNs.Framework.I18nMgr.GetText("招生未开始");
                StateTextSmall.color = IsNotActive;
                StateText.color = IsNotActive;
            }
        }

        public void UpdateTitle()
        {
            // Lerp factor is unscaledDeltaTime × 5; at 60 fps that is about 0.083, closing roughly
            // 8% of the remaining gap per call, and because it uses unscaled time it keeps moving
            // while the time scale is zero.
            currentHeight = Mathf.Lerp(currentHeight, HeightByZoom[CameraModule.Instance.MainControl.Zoom], Time.unscaledDeltaTime * 5);
            // The point is the bounds centre raised along Vector3.up by currentHeight plus the
            // source's titleDeltaHeight, passed through GridPosToworldPos and then
            // WorldPosToRealScreenPos.
            transform.position = Zennerix.PixelPerfactHelper.WorldPosToRealScreenPos(WorldNs.TiledMapTransfrom.GridPosToworldPos(GenericData.Bounds.center + Vector3.up * (currentHeight + GenericData.titleDeltaHeight)));
        }

        /// <summary>
        /// Unregisters before the data changes and AfterChangeData registers again, so swapping
        /// data does not stack zoom listeners.
        /// </summary>
        protected override void BeforeChangeData(OutsideStudentSource oldData)
        {
            base.BeforeChangeData(oldData);
            FrameworkNs.EventNs.EventHelper.Unregister<EventNs.CameraLogicEvent, EventNs.CameraZoomChangedEA>(this, EventNs.CameraLogicEvent.OnCameraZoomChanged, OnCameraZoomChanged);
        }

        protected override void AfterChangeData(OutsideStudentSource newData)
        {
            base.AfterChangeData(newData);
            FrameworkNs.EventNs.EventHelper.Register<EventNs.CameraLogicEvent, EventNs.CameraZoomChangedEA>(this, EventNs.CameraLogicEvent.OnCameraZoomChanged, OnCameraZoomChanged);
        }

        void OnCameraZoomChanged(EventNs.CameraZoomChangedEA args)
        {
            if (GenericData == null)
                return;

            OnZoonChanged(args.CurZoom);
        }

        /// <summary>
        /// Scale is uniform on all axes, taken straight from SizeByZoon for the given zoom.
        /// </summary>
        void OnZoonChanged(int zoon)
        {
            this.transform.localScale = Vector3.one * SizeByZoon[zoon];
        }
    }
}
