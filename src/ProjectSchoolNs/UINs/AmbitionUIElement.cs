/*
 * Shows one target major as a tile that can also produce a hover tip. SetTargetMajor fills in the
 * icon, a count with a smaller localized suffix, a difficulty icon and an optional target marker.
 * It also stores the item that the tip methods read later. GetTipsData builds a
 * TargetSchoolMajorTips instance and, when a parent panel is set, turns on the highlight of active
 * student rows aiming at the same major. DestoryTipsData destroys the tip and turns those
 * highlights off again.
 */
using System;
using FrameworkNs;
using ProjectSchoolNs.AssetNs;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using ProjectSchoolNs.MajorNs;
using Zennerix;

namespace ProjectSchoolNs.UINs {
    public class AmbitionUIElement : MonoBehaviour, I_Tipsable {

        [SerializeField] private Image majorIcon;
        [SerializeField] private TMP_Text countTxt;
        [SerializeField] private Image majorLevelIcon;
        [SerializeField] private Button button;
        [SerializeField] private GameObject targetGo;
        /// <summary>
        /// Set by SetTargetMajor; while it is still null, GetTipsData returns null and no tip is
        /// created.
        /// </summary>
        private TargetMajorItem targetMajorItem;

        [NonSerialized]
        public ClassLessonPlanSettingsUIV2 parent;
        public void SetTargetMajor(TargetMajorItem targetMajorItem, int count,bool isTarget = false) {
            this.targetMajorItem = targetMajorItem;

            majorIcon.sprite = targetMajorItem.icon;
            // The suffix is wrapped in a TMP size tag, so for a count of 3 the text shows "3"
            // followed by the localized suffix at size 8.
            countTxt.text = $"{count}<size=8>{Framework.I18nMgr.GetText("UI人", "人")}</size>";

            // The difficulty is used directly as an index into majorLevelIcons, so it must be in
            // that array's range. SetNativeSize then resizes the image to the chosen sprite.
            majorLevelIcon.sprite = Singleton<GameAssetManager>.Instance.SpriteTable.majorLevelIcons[targetMajorItem.difficulty];
            majorLevelIcon.SetNativeSize();

            // The null check lets prefabs without a target marker use this element. SetActive is
            // called only when the state actually changes.
            if (targetGo && targetGo.activeSelf != isTarget) {
                targetGo.SetActive(isTarget);
            }
        }

        public GameObject GetTipsData() {
            if (targetMajorItem == null)
                return null;

            var data = ObjectTable.GetUIDataInstanceComponment<TargetSchoolMajorTips>("", UILayer.MiddleUI);
            data.SetData(null, targetMajorItem);

            // Rows match by reference against the stored item. Inactive rows and students without
            // a target major are skipped.
            if (parent) {
                foreach (StudentStudyStatusUIElement studentStudyStatuesUIElement in parent.studentStudyStatuesUIElements.Elements) {
                    if (studentStudyStatuesUIElement.gameObject.activeInHierarchy) {
                        if (studentStudyStatuesUIElement.Student?.TargetMajor == targetMajorItem) {
                            studentStudyStatuesUIElement.Highlight.gameObject.SetActive(true);
                            var heightLight = studentStudyStatuesUIElement.Highlight;
                            heightLight.HighLight();
                        }
                    }
                }
            }

            return data.gameObject;
        }

        public void DestoryTipsData(GameObject destoryObject) {
            Destroy(destoryObject);

            if (parent) {
                foreach (StudentStudyStatusUIElement studentStudyStatuesUIElement in parent.studentStudyStatuesUIElements.Elements) {
                    if (studentStudyStatuesUIElement.gameObject.activeInHierarchy) {
                        // Only the highlight object is deactivated here. The rows are chosen by
                        // the same rule GetTipsData used, against the item stored at this moment.
                        if (studentStudyStatuesUIElement.Student?.TargetMajor == targetMajorItem) {
                            studentStudyStatuesUIElement.Highlight.gameObject.SetActive(false);
                        }
                    }
                }
            }
        }
    }
}
