/*
 * A screen-space slot that follows one formation position in the world and lets the player assign
 * a club member to it by drag and drop. ClubStrategyPointInfo holds the position's data and its
 * current member. The widget draws that data in RefreshUI and changes it through
 * SetNewCharacterEntity when a character is dropped, dragged out or removed with a right click.
 * While any element is dragged, every slot previews what the dragged member would score there,
 * read from the shared ClubCharacterCard.currentDragging that CreateDragUI sets. Camera zoom
 * changes rescale the slot and open or close its detail card.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using FrameworkNs;
using FrameworkNs.EventNs;
using FrameworkNs.UtilitiesNs;
using Zennerix;
using Zennerix.CharacterSystem;
using Zennerix.CommonUI;
using ProjectSchoolNs;
using ProjectSchoolNs.AssetNs;
using ProjectSchoolNs.CameraNs;
using ProjectSchoolNs.CharacterNs;
using ProjectSchoolNs.ClubNs;
using ProjectSchoolNs.EventNs;
using ProjectSchoolNs.UtilitiesNs;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace ProjectSchoolNs.UINs.ClubNs
{
    public class ClubStrategyPointWidget : DataUIBase<ClubStrategyPointInfo>, ICommonUIElementSlot,
        IPointerClickHandler, I_Tipsable, IEventListener, IDragableUI, IPutableComponent
    {
        [SerializeField]
        private TMP_Text nameTxt;
        [SerializeField]
        private Image positionTypeImg;
        [SerializeField]
        private GameObject emptyGo, contentGo;
        [SerializeField]
        private Image iconImg;
        [SerializeField]
        private GameObject gradeGo;
        [SerializeField]
        private Image gradeImg;
        [SerializeField]
        private GameObject welcomBound;
        [SerializeField]
        private TMP_Text newPowerText;
        [SerializeField]
        private TMP_Text deltaPowerText;
        [SerializeField]
        private GameObject peilianMark;
        /// <summary>
        /// Indexed directly by the camera's zoom level, so it needs one entry for every zoom level
        /// the camera can reach.
        /// </summary>
        [SerializeField]
        private float[] scaleByZoom;
        /// <summary>
        /// Zoom levels below this value show the detail card for an occupied slot; this value and
        /// above hide it.
        /// </summary>
        [SerializeField]
        private int DetialZoom;
        [SerializeField]
        private ClubCharacterCard detialCard;
        [SerializeField]
        private UnityExtensions.Tween.TweenPlayer detialCardTween;

        [SerializeField]
        private GameObject valueCompare;
        [SerializeField]
        private TMP_Text valueCompareText;
        [SerializeField]
        private GameObject valueCompareArrow_Up;
        [SerializeField]
        private GameObject valueCompareArrow_mid;
        [SerializeField]
        private GameObject valueCompareArrow_Down;
        [SerializeField]
        private Color up, mid, down;
        [SerializeField]
        private GameObject replaceMark;


        /// <summary>
        /// These subscriptions are paired with the removals in OnDisable, so a disabled widget
        /// stops reacting to drags and zoom.
        /// </summary>
        protected override void OnEnable()
        {
            SingletonMonoBehaviour<CommonUIDragHander>.Instance.onBeginDragElement +=
                OnOtherElementBeginDrag;
            SingletonMonoBehaviour<CommonUIDragHander>.Instance.onEndDragElement +=
                OnOtherElementEndDrag;
            welcomBound.gameObject.SetActive(false);
            #region EventListener
            EventHelper.Register<CameraLogicEvent, CameraZoomChangedEA>(
                this, CameraLogicEvent.OnCameraZoomChanged, OnCameraZoomChanged);
            #endregion
        }

        protected override void OnDisable()
        {
            // During shutdown the drag handler may already be destroyed; in that case nothing
            // below runs.
            if (!SingletonMonoBehaviour<CommonUIDragHander>.Instance)
            {
                return;
            }

            SingletonMonoBehaviour<CommonUIDragHander>.Instance.onBeginDragElement -=
                OnOtherElementBeginDrag;
            SingletonMonoBehaviour<CommonUIDragHander>.Instance.onEndDragElement -=
                OnOtherElementEndDrag;
            #region EventListener
            EventHelper.Unregister<CameraLogicEvent, CameraZoomChangedEA>(
                this, CameraLogicEvent.OnCameraZoomChanged, OnCameraZoomChanged);
            #endregion
        }

        #region EventMethod

        private void OnCameraZoomChanged(CameraZoomChangedEA args)
        {
            // Zoom events can arrive before any data is bound, and RefreshDetialState reads
            // GenericData.Member.
            if (GenericData == null)
            {
                return;
            }

            RefreshDetialState();
        }

        private void RefreshDetialState()
        {
            // The cast assumes the current camera control is a PixelCameraController.
            var cameraController = (PixelCameraController)Module<CameraModule>.Instance.CurrentControl;

            transform.localScale = Vector3.one * scaleByZoom[cameraController.Zoom];

            // Example: with DetialZoom 2, zoom 1 plays the tween forward to show the card and zoom
            // 2 plays it back; an empty slot always plays it back.
            if (cameraController.Zoom < DetialZoom && GenericData.Member != null)
            {
                detialCardTween.SetForwardDirectionAndEnabled();
            }
            else
            {
                detialCardTween.SetBackDirectionAndEnabled();
            }
        }

        #endregion

        private void OnOtherElementBeginDrag(Component ParentPanel,
            IReadOnlyList<IPutableComponent> element)
        {
            // Every slot lights its highlight on any drag start; the score preview below runs only
            // while a club member is being dragged.
            welcomBound.SetActive(true);
            peilianMark.SetActive(false);
            if (ClubCharacterCard.currentDragging != null)
            {
                var oldScore = ClubCharacterCard.currentDragging.scoreFloat;
                // Predicts the dragged member's score in this position's job; oldScore is its
                // current score, so the bracketed delta shows the gain or loss from moving it
                // here.
                var value = ClubCharacterCard.currentDragging.CalculateAbilityScoreOnJobV3(
                    GenericData.Position.jobIndex, ClubCharacterCard.currentDragging.ability.power);
                newPowerText.text = value.ToString("0.#");
                if (peilianMark)
                {
                    peilianMark.SetActive(GenericData.IsPeilian);
                }

                deltaPowerText.text = "(" + TextUtil.AddOrMinus(value - oldScore, "0.#") + ")";
                valueCompareArrow_Up.SetActive(false);
                valueCompareArrow_mid.SetActive(false);
                valueCompareArrow_Down.SetActive(false);
                replaceMark.SetActive(false);
                if (valueCompare)
                {
                    valueCompare.gameObject.SetActive(true);
                    // The prediction is compared with the occupant's score, or with 0 for an empty
                    // slot. Example: a prediction of 7.5 against an occupant at 8 shows -0.5 with
                    // the down arrow and colour.
                    float memberScore = 0;
                    if (GenericData.Member != null)
                    {
                        memberScore = GenericData.Member.scoreFloat;
                        replaceMark.gameObject.SetActive(true);
                    }

                    valueCompareText.text = (value - memberScore).ToString("0.#");

                    if (value - memberScore > 0)
                    {
                        valueCompareArrow_Up.SetActive(true);
                        valueCompareText.color = up;
                    }
                    else if (value - memberScore == 0)
                    {
                        valueCompareArrow_mid.SetActive(true);
                        valueCompareText.color = mid;
                    }
                    else
                    {
                        valueCompareArrow_Down.SetActive(true);
                        valueCompareText.color = down;
                    }
                }
            }
        }

        private void OnOtherElementEndDrag(Component ParentPanel,
            IReadOnlyList<IPutableComponent> element)
        {
            // Ends the preview on every slot; the arrows and power texts are reset at the next
            // drag start, not here.
            welcomBound.gameObject.SetActive(false);
            if (valueCompare)
            {
                valueCompare.gameObject.SetActive(false);
                replaceMark.gameObject.SetActive(false);
            }
        }

        protected override void RefreshUI(ClubStrategyPointInfo data)
        {
            if (data == null)
            {
                return;
            }

            // Slots with IsPeilian set show a fixed localized label instead of the job name, and
            // their type image is tinted dark grey below.
            nameTxt.text = data.IsPeilian
                ? Framework.I18nMgr.GetText("陪练")
                : data.JobDefinition.nameI18n.GetText();

            if (gradeGo != null)
            {
                gradeGo.SetActive(true);
                if (data.Member != null)
                {
                    if (gradeImg)
                    {
                        gradeImg.sprite = data.Member.Student.GetJobIcon(SpriteTable.Size.small);
                    }
                }
                else
                {
                    gradeGo.SetActive(false);
                }
            }

            positionTypeImg.color = data.JobDefinition.color;
            if (data.IsPeilian)
            {
                positionTypeImg.color = new Color(0.3f, 0.3f, 0.3f);
            }

            if (data.Member == null)
            {
                emptyGo.SetActive(true);
                contentGo.SetActive(false);
            }
            else
            {
                emptyGo.SetActive(false);
                contentGo.SetActive(true);
                iconImg.sprite = data.Member.Student.CharacterEntity.CharacterInfo.Icon;
            }

            // The detail card receives the slot info as well as the character. When the slot
            // becomes empty it stays bound to the last occupant, and the tween refresh below hides
            // it.
            if (detialCard != null && data.Member != null)
            {
                detialCard.info = GenericData;
                detialCard.SetData(data.Member.Student.CharacterEntity);
            }

            RefreshDetialState();
        }

        private void Update()
        {
            if (GenericData == null)
            {
                return;
            }

            // Re-projected every frame so the slot tracks its world point 1.2 units above it while
            // the camera moves.
            transform.position =
                PixelPerfactHelper.WorldPosToRealScreenPos(GenericData.Point + new Vector3(0f, 1.2f, 0f));
        }

        #region EventMethod

        void IPointerClickHandler.OnPointerClick(PointerEventData eventData)
        {
            // Only the right button clears the slot; other buttons do nothing here.
            if (eventData.button != PointerEventData.InputButton.Right)
            {
                return;
            }
            // Clearing raises OnSetNewStudent with the old student and null; the tips refresh
            // keeps an open tooltip in step with the now-empty slot.
            GenericData.SetNewCharacterEntity(null);
            RefreshUI();
            Singleton<UIManager>.Instance.RequestRefreshTips();
        }

        #endregion

        #region ICommonUIElementSlot

        bool ICommonUIElementSlot.ShowBroadcastWhenCanNotPut => true;

        (bool, string) ICommonUIElementSlot.GetPutable(IReadOnlyList<IPutableComponent> contents)
        {
            // Only the first content is checked, and any CharacterEntity passes; a character whose
            // job is not a student is accepted here but ignored by PutData.
            if (CollectionUtility.IsNullOrEmpty(contents))
            {
                return (false, null);
            }
            if (contents[0].GetDataObject() is not CharacterEntity character)
            {
                return (false, null);
            }
            return (true, null);
        }
        void ICommonUIElementSlot.PutData(IPutableComponent contents)
        {
            if (contents.GetDataObject() is not CharacterEntity character ||
                character.Job is not Student student)
            {
                return;
            }

            // If the dropped student already holds another slot, that slot receives this slot's
            // occupant, so the two swap. Example: with A on slot 1 and B on slot 2, dropping A on
            // slot 2 leaves B on slot 1 and A on slot 2; if slot 2 was empty, slot 1 is emptied.
            foreach (var point in ClubFormationPlaner.temppoints)
            {
                if (point.GenericData.Member != null)
                {
                    if (point.GenericData.Member.Student == student && point != this)
                    {
                        if (GenericData.Member != null)
                        {
                            point.GenericData.SetNewCharacterEntity(GenericData.Member.Student);
                        }
                        else
                        {
                            point.GenericData.SetNewCharacterEntity(null);
                        }

                        point.RefreshUI();
                    }
                }
            }

            // Set after the loop so that the swap above read the occupant this slot had before the
            // drop.
            GenericData.SetNewCharacterEntity(student);
            RefreshUI();
        }
        #endregion

        #region IDragableUI

        /// <summary>
        /// Only occupied slots can be dragged; CreateDragUI repeats the same check.
        /// </summary>
        bool IDragableUI.CanDrag => GenericData?.Member?.Student != null;

        [SuppressMessage("ReSharper", "LocalVariableHidesMember")]
        IDragableUI IDragableUI.CreateDragUI()
        {
            var member = GenericData?.Member;
            if (member is not { Student: not null })
            {
                return null;
            }

            var dragRoot = ObjectTable.GetUIDataInstance("CommonDragRoot", UILayer.MiddleUI);
            var CharacterCard_Working =
                ObjectTable.GetUIDataInstanceComponment<CharacterCardV2>("CharacterCardSmall", UILayer.MiddleUI);

            CharacterCard_Working.transform.SetParent(dragRoot.transform, false);
            // Publishing the dragged member lets every slot's drag preview and tooltip read it.
            ClubCharacterCard.currentDragging = GenericData?.Member;
            var member1 = member;
            if (member1 != null)
            {
                // Cleared when the drag card is destroyed, but only if no newer drag has replaced
                // it in the meantime.
                CharacterCard_Working.AddComponent<MonoProxy>().OnObjectDestroy += () =>
                {
                    if (ClubCharacterCard.currentDragging == member1)
                    {
                        ClubCharacterCard.currentDragging = null;
                    }
                };
            }

            CharacterCard_Working.SetData(GenericData.Member.Student.CharacterEntity);
            CharacterCard_Working.AliasEntities = "";
            // The drag card must not block raycasts, or the slot under the pointer could not
            // receive the drop.
            CharacterCard_Working.AddComponent<CanvasGroup>().blocksRaycasts = false;
            return CharacterCard_Working;
        }

        #endregion

        #region ITips

        GameObject I_Tipsable.GetTipsData()
        {
            if (GenericData == null)
            {
                return null;
            }

            // An empty slot under a drag shows training tips for the dragged member; the plain
            // position tips appear only when the slot is empty and nothing is dragged.
            var member = GenericData.Member ?? ClubCharacterCard.currentDragging;
            if (member == null)
            {
                var go = ObjectTable.GetUIDataInstanceComponment<ClubPositionTips>("",
                    UILayer.MiddleUI);
                go.SetData(GenericData.ClubWidget.ClubConfig, GenericData.JobDefinition);

                return go.gameObject;
            }
            else
            {
                var go = ObjectTable.GetUIDataInstanceComponment<ClubStrategyTrainingTips>("",
                    UILayer.MiddleUI);
                go.SetData(GenericData.ClubWidget,
                    GenericData.JobDefinition, member, GenericData.Team.court);

                return go.gameObject;
            }
        }

        /// <summary>
        /// The drag source hands out the slot info, not a character entity.
        /// </summary>
        object IPutableComponent.GetDataObject() => GenericData;
        GameObject IPutableComponent.GetUIPanel() => gameObject;

        #endregion

    }

    public class ClubStrategyPointInfo
    {
        /// <summary>
        /// Invoked by SetNewCharacterEntity with this info, the previous student and the new one;
        /// either student may be null.
        /// </summary>
        public Action<ClubStrategyPointInfo, Student, Student> OnSetNewStudent;

        public int StrategyPositionIndex;
        public MemberJobDefinition JobDefinition;
        public StrategyPosition Position;
        public Vector3 Point;
        public ClubWidget ClubWidget;
        public ClubTeam Team;
        public bool IsPeilian;

        public ClubMember Member;

        public void SetNewCharacterEntity(Student student)
        {
            // A null student empties the slot; otherwise the member comes from the student's
            // clubMember, so a student without one also leaves Member null.
            var old = Member?.Student;
            Member = student?.clubMember;
            OnSetNewStudent?.Invoke(this, old, student);
        }
    }
}
