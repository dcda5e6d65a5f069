/*
 * Shows a floating title over a club training court, keeping it at the court's screen position and
 * switching its look as the camera zooms. Nothing happens until SetData binds a court; after that
 * Update moves the title every frame. While enabled it listens for zoom changes, and OnEnable also
 * checks the current zoom because no event reports the zoom already in place. Zoom below
 * expandZoom plays the tween forward to expand, and any other zoom plays it backward to collapse.
 * Both child elements get the same court, and hovering builds a formation tooltip for the court's
 * first team.
 */
using FrameworkNs;
using FrameworkNs.EventNs;
using FrameworkNs.UtilitiesNs;
using Zennerix;
using ProjectSchoolNs.CameraNs;
using ProjectSchoolNs.ClubNs;
using ProjectSchoolNs.EventNs;
using ProjectSchoolNs.UtilitiesNs;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityExtensions.Tween;

namespace ProjectSchoolNs.UINs
{
    public class ClubCourtTitle : MonoBehaviour, IEventListener, I_Tipsable
    {
        public TweenPlayer               tween;
        public ClubFormationUIElement    expandedElement;
        public ClubFormationUIElement    collapsedElement;
        
        /// <summary>
        /// Vertical offset in grid units, added to the furniture position before conversion so the
        /// title sits above the court instead of on it.
        /// </summary>
        public float height = 2f;
        /// <summary>
        /// Zoom threshold. The test is strictly "less than", so with 3 a zoom of 2.5 expands and a
        /// zoom of exactly 3 collapses.
        /// </summary>
        public float expandZoom = 3f;

        IClubTrainCourt court;
        
        private void OnEnable()
        {
            // Unregistered in OnDisable, so a disabled title gets no zoom events and needs the
            // check below to catch up when it is enabled again.
            this.Register<CameraLogicEvent, CameraZoomChangedEA>(CameraLogicEvent.OnCameraZoomChanged, OnCameraZoomChanged);
            
            if (FrameworkNs.Module<CameraModule>.Instance.MainControl.Zoom < expandZoom)
            {
                Expand();
            }
            else
            {
                Collapse();
            }
            
            
        }

        private void OnDisable()
        {
            this.Unregister<CameraLogicEvent, CameraZoomChangedEA>(CameraLogicEvent.OnCameraZoomChanged, OnCameraZoomChanged);
        }

        public void SetData(IClubTrainCourt court)
        {
            this.court = court;
            // Both states are bound up front, so switching between them needs no new data.
            expandedElement.SetData(court);
            collapsedElement.SetData(court);
        }

        private void Update()
        {
            if (court == null)
            {
                return;
            }
            
            // Grid position plus the height offset is converted to a world position and then to a
            // screen position. This runs every frame so the title follows camera pans and zooms.
            transform.position = PixelPerfactHelper.WorldPosToRealScreenPos(WorldNs.TiledMapTransfrom
                .GridPosToworldPos(court.CurrentFurniture.pos + Vector3.up * height));
        }
        
        private void OnCameraZoomChanged(CameraZoomChangedEA args)
        {
            if (args.CurZoom < expandZoom)
            {
                Expand();
            }
            else
            {
                Collapse();
            }
        }
        
        private void Expand()
        {
            // The tween's forward direction is the expanded look. Collapse plays the same tween
            // backward.
            tween.PlayForwardFromStart();
        }
        
        private void Collapse()
        {
            tween.PlayBackwardFromEnd();
        }


        /// <summary>
        /// Passes this court along with its first team, so the tooltip also shows the training
        /// deltas.
        /// </summary>
        GameObject I_Tipsable.GetTipsData()
        {
            var tips  = ObjectTable.GetUIDataInstanceComponment<ClubFormationTips>("");
            tips.SetData(court.Teams[0], court);
            return tips.gameObject;
        }
    }
}
