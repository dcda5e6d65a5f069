/*
 * Grid cell for one furniture item or one furniture group in the build UI. AfterChangeData
 * registers the red-point keys for the assigned data. RefreshUI draws the icon, the source mark,
 * and the necessary and recommended marks from predicates set by the owner, and CheckInteractable
 * enforces the per-furniture build limit. Furniture and job change events only set a dirty flag,
 * which Update consumes on the next frame. Hovering clears red points, and the static Highlight
 * overloads find cells through the alias registered in TryGetAlias.
 */
using FrameworkNs;
using Zennerix;
using ProjectSchoolNs.OrganizationalNs;
using ProjectSchoolNs.RedPointNs;
using ProjectSchoolNs.SchoolNs;
using ProjectSchoolNs.UtilitiesNs;
using ProjectSchoolNs.WorldNs;
using Sirenix.OdinInspector;
using System;
using System.Collections.Generic;
using System.Linq;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using UnityExtensions;
using Tween = UnityExtensions.Tween;

namespace ProjectSchoolNs.UINs
{
    public class FurnitureUIWidget : DataUIWidgetBase<FurnitureUIAgent>
    {
        [SerializeField]
        private Image icon;
        [SerializeField]
        private Button button;
        [SerializeField]
        private GameObject necessaryMark;
        [SerializeField]
        private GameObject recommendedMark;
        [SerializeField]
        private Tween.TweenPlayer hightLightTween;
        [SerializeField]
        private GameObject counterGroup;
        [SerializeField]
        private TextMeshProUGUI counterText;
        [SerializeField]
        private RedPointDisplay buildModeRedPoint;
        [SerializeField]
        private GameObject outdoorIcon;

        /// <summary>
        /// Update redraws the whole cell only while this is set and returns a facility; otherwise
        /// only the build counter is rechecked.
        /// </summary>
        public Func<MapFacility> GetOwnerFacility;
        /// <summary>
        /// The recommended mark needs both predicates and appears only for furniture that is not
        /// necessary.
        /// </summary>
        public Func<Furniture, bool> NecessaryCheck;
        public Func<Furniture, bool> RecommendedCheck;

        /// <summary>
        /// 来源图标
        /// </summary>
        public Image sourcesMark;

        private void Awake()
        {
            if (button)
            {
                button.onClick.AddListener(SelectCell);
            }
        }
        protected override void OnEnable()
        {
            base.OnEnable();
            // The events only mark the flag, so several changes arriving before the next Update
            // cause a single refresh.
            Module<MapModule>.Instance.MapFurnitureSubModule.OnFurnitureChanged += dirtyFlag.SetDirtyAction;
            Module<OrganizationModule>.Instance.OnJobChanged += dirtyFlag.SetDirtyAction;
        }
        protected override void OnDisable()
        {
            Module<MapModule>.Instance.MapFurnitureSubModule.OnFurnitureChanged -= dirtyFlag.SetDirtyAction;
            Module<OrganizationModule>.Instance.OnJobChanged -= dirtyFlag.SetDirtyAction;
            base.OnDisable();
        }
        private void Update()
        {
            if (dirtyFlag.IsDirty)
            {
                dirtyFlag.Wash();
                if (GetOwnerFacility != null && GetOwnerFacility() != null)
                { RefreshUI(); }
                CheckInteractable();
            }
        }

        /// <summary>
        /// Shared by the event handlers and Update: handlers mark it and Update washes it before
        /// redrawing.
        /// </summary>
        private readonly DirtyFlag dirtyFlag = new DirtyFlag();

        #region 数据适配
        protected override void AfterChangeData(FurnitureUIAgent newData)
        {
            base.AfterChangeData(newData);
            if (newData == null) { return; }
            // Hides a highlight left over from the data this reused cell showed before.
            hightLightTween.gameObject.SetActive(false);
            // Keys added inside this scope are registered as one group. A group adds a key for
            // each member whose template is found; a single furniture adds its own key plus one
            // key per organization template listed for it in SpecialFurnitureDict.
            using (var scope = RedPointDisplay.RefreshGroup())
            {
                if (newData.isFurnitureGroup)
                {
                    for (int i = 0; i < newData.furnitureBox.Ids.Count; i++)
                    {
                        long id = newData.furnitureBox.Ids[i];
                        if (Module<MapModule>.Instance.MapFurnitureSubModule.TryGetFurnitureTemplate(id, out var f))
                        {
                            scope.Add("Build.Furniture.{0}.{1}", f.uIPanelType, f.Id);
                        }
                    }
                }
                else
                {
                    scope.Add("Build.Furniture.{0}.{1}", newData.furniture.uIPanelType, newData.furniture.Id);
                    if (Module<MapModule>.Instance.MapFurnitureSubModule.SpecialFurnitureDict.TryGetValue(newData.furniture.Id, out var orgs))
                    {
                        foreach (long tid in orgs)
                        {
                            scope.Add("BuildS.{0}.Furniture.especial.{1}", tid, newData.furniture.Id);
                        }
                        // The build-mode red point is only named for furniture found in
                        // SpecialFurnitureDict.
                        buildModeRedPoint.FullName = string.Format("BuildMode.Furniture.{0}", newData.furniture.Id);
                    }
                }
            }
        }
        #endregion
        /// <summary>
        /// 清除红点
        /// </summary>
        public override void OnPointerEnter(PointerEventData eventData)
        {
            base.OnPointerEnter(eventData);
            // Nothing is cleared when the data has no single furniture.
            if (GenericData.furniture == null)
            { return; }
            RedPointHelper.ClearAllRedPoint(Singleton<RedPointManager>.Instance, "Build.Furniture.{0}.{1}", GenericData.furniture.uIPanelType, GenericData.furniture.Id);
            if (Module<MapModule>.Instance.MapFurnitureSubModule.SpecialFurnitureDict.TryGetValue(GenericData.furniture.Id, out var orgs))
            {
                foreach (long tid in orgs)
                {
                    RedPointHelper.ClearAllRedPoint(Singleton<RedPointManager>.Instance, "BuildS.{0}.Furniture.especial.{1}", tid, GenericData.furniture.Id);
                }
            }
        }

        #region 可交互性
        /// <summary>
        /// Aliases embed the id. The static Highlight(long) looks up only the single-furniture
        /// alias, so group cells are never reached by it.
        /// </summary>
        protected override bool TryGetAlias(FurnitureUIAgent data, out string alias, out GameObject go)
        {
            if (data == null)
            {
                return base.TryGetAlias(data, out alias, out go);
            }
            if (data.isFurnitureGroup)
            {
                alias = $"家具组建造按钮{data.furnitureBox.Id}";
                go = gameObject;
                return true;
            }
            else
            {
                alias = $"家具建造按钮{data.furniture.Id}";
                go = gameObject;
                return true;
            }
        }
        protected override void RefreshUI(FurnitureUIAgent data)
        {
            if (data == null)
            {
                return;
            }
            // Reset to clickable first; CheckInteractable may then disable it for single
            // furniture, while group cells stay clickable.
            button.interactable = true;
            icon.sprite = data.GetIcon();
            var source = data.GetSources();
            if (source != null)
            {
                sourcesMark.sprite = source.GetIcon;
                sourcesMark.gameObject.SetActive(true);
            }
            else
            {
                sourcesMark.gameObject.SetActive(false);
            }
            if (data.isFurnitureGroup)
            {
                necessaryMark.SetActive(false);
                recommendedMark.SetActive(false);
                counterGroup.SetActive(false);
            }
            else
            {
                necessaryMark.SetActive(NecessaryCheck != null && NecessaryCheck(data.furniture));
                if (RecommendedCheck != null && NecessaryCheck != null)
                {
                    recommendedMark.SetActive(!NecessaryCheck(data.furniture) && RecommendedCheck(data.furniture));
                }
                else
                {
                    recommendedMark.SetActive(false);
                }
                CheckInteractable();
                outdoorIcon.SetActive(data.furniture.IsExteriorType());
            }
        }
        private void CheckInteractable()
        {
            var f = GenericData?.furniture;
            if (f == null)
            {
                counterGroup.SetActive(false);
                return;
            }
            // A limit of zero or less means unlimited: the counter is hidden and the button's
            // state is left unchanged.
            int maxNum = f.maxBuildCount;
            if (maxNum <= 0)
            {
                counterGroup.SetActive(false);
                return;
            }
            counterGroup.SetActive(true);

            int count = Module<MapModule>.Instance.MapFurnitureSubModule.GetCount(f);

            // For example, with count 3 and limit 3 the button is disabled and shows "3/3" in the
            // bad colour, while 2 of 3 stays clickable in the good colour.
            bool interactable = count < maxNum;

            button.interactable = interactable;
            counterText.text = $"{count}/{maxNum}";
            counterText.color = interactable ? ColorPlatteUtil.GlobalTable.KeyColor_good : ColorPlatteUtil.GlobalTable.KeyColor_bad;
        }
        #endregion
        #region Tips
        protected override bool Tipsable => true;
        /// <summary>
        /// Groups get a plain text tip with their name, and single furniture gets a detail tips
        /// instance filled with that furniture.
        /// </summary>
        protected override GameObject GetTipsData()
        {
            GameObject obj = null;
            if (GenericData.isFurnitureGroup)
            {
                obj = TipsUtility.GetTextTips(GenericData.GetName);
            }
            else
            {
                obj = ObjectTable.GetUIDataInstance("FurnitureDetialTips", UILayer.MiddleUI);
                obj.GetComponent<FurnitureDetialTips>().SetData(GenericData.furniture);
            }
            return obj;
        }
        #endregion
        #region 跳转
        public void Highlight()
        {
            // Selecting the button moves EventSystem focus to this cell before the highlight tween
            // replays from its start.
            EventSystem.current.SetSelectedGameObject(button.gameObject);
            TweenUtil.PlayForwardFromStart(hightLightTween);
        }
        public static void Highlight(long id)
        {
            // Only the first entity registered under the alias is highlighted.
            var entities = SceneObjectLibrary.GetAliasEntities($"家具建造按钮{id}");
            if (entities?.Count > 0 && entities.First().TryGetComponent<FurnitureUIWidget>(out var widget))
            {
                widget.Highlight();
            }
        }
        public static void Highlight(IEnumerable<long> ids)
        {
            if (ids == null)
            {
                return;
            }
            foreach (long id in ids)
            {
                Highlight(id);
            }
        }
        public static void Highlight(Func<Furniture, bool> match)
        {
            // Scans every unlocked furniture and highlights each match; match must not be null.
            foreach (Furniture f in Module<SchoolModule>.Instance.GetUnlockFurnitures())
            {
                if (match(f))
                {
                    Highlight(f.Id);
                }
            }
        }
        #endregion
    }
}
