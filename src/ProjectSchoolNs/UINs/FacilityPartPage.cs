/*
 * Lists organization build entries that the player can place, and starts placing one when its cell
 * is clicked. CollectDatas takes either the player's saved blueprints or the unlocked organization
 * templates, filters them by type, sorts them by priority and feeds them to the grid. It keeps the
 * sorted result in sortList so that ShowElement can turn an id into a grid index. Build checks for
 * a required building, for management capacity and, on the blueprint path, for money, then hands
 * the entry to the organization mover or the organization builder. The page rebuilds its list when
 * facilities change, when organizations unlock, or when a build it started ends, and it drops all
 * three subscriptions on disable.
 */
using FrameworkNs;
using FrameworkNs.UtilitiesNs;
using Zennerix.OrganizationSystem;
using ProjectSchoolNs.OrganizationalNs;
using ProjectSchoolNs.SchoolNs;
using ProjectSchoolNs.UINs.ListViewNs.GridViewNs;
using ProjectSchoolNs.UtilitiesNs;
using ProjectSchoolNs.WorldNs;
using Sirenix.OdinInspector;
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UIElements;
using UnityExtensions;
using Tween = UnityExtensions.Tween;

namespace ProjectSchoolNs.UINs
{
    public class FacilityPartPage : BuildDataPartPage<OrganizationBuilder.OrganzationBuildConfig>, IUITreeElement
    {
        [SerializeField]
        private FacilityUIWidget facilityUIWidgetPrefab;
        [SerializeField]
        private Tween.TweenPlayer displayTween;
        /// <summary>
        /// Selects the data source in CollectDatas: saved blueprints when true, unlocked
        /// organization templates otherwise.
        /// </summary>
        [SerializeField]
        private bool isBlueprint;
        [SerializeField]
        private GameObject emptyGO;


        /// <summary>
        /// Type filter used by CollectDatas. It is ignored when IsAllType is set, and the 其他 type
        /// also admits 校长室PresidentsOffice entries.
        /// </summary>
        [NonSerialized]
        public OrganizationType OrganizationType;
        [NonSerialized]
        public bool IsAllType;
        /// <summary>
        /// Raised only when no placeable parent organization is found, and it still fires when the
        /// DisableManageScoreLock override later lets the build go ahead.
        /// </summary>
        [NonSerialized]
        public Action OnErrorTips;
        protected override void OnInitGridView(ListViewNs.GridViewNs.GridView gridView)
        {
            base.OnInitGridView(gridView);
            // Every cell is created from this prefab, which is why ShowElement can later fetch
            // cells as FacilityUIWidget.
            gridView.SetCellComponentPrefab(facilityUIWidgetPrefab);
        }
        private void OnEnable()
        {
            Module<MapModule>.Instance.FacilitySubModule.OnFacilityChanged += RefreshDatas;
            Module<OrganizationModule>.Instance.OnOrganizationUnlock += RefreshDatas;
            // The events only report later changes, so the list is filled once here to be current
            // as soon as the page is shown.
            RefreshDatas();
        }
        private void OnDisable()
        {
            Module<MapModule>.Instance.FacilitySubModule.OnFacilityChanged -= RefreshDatas;
            Module<OrganizationModule>.Instance.OnOrganizationUnlock -= RefreshDatas;
            // Build adds this subscription, so it is removed here as well to stop a hidden page
            // from refreshing when a build finishes.
            GlobalToolsModule.organizationBuilder.OnEndModify -= RefreshDatas;
        }

        /// <summary>
        /// Holds the last collected entries in display order; ShowElement relies on its indices
        /// matching the grid's.
        /// </summary>
        private readonly List<OrganizationBuilder.OrganzationBuildConfig> sortList = new List<OrganizationBuilder.OrganzationBuildConfig>();
        #region 建造执行
        protected override void OnCellClicked(OrganizationBuilder.OrganzationBuildConfig data)
        {
            Build(data);
        }
        protected void Build(OrganizationBuilder.OrganzationBuildConfig data)
        {
            // A facility that lacks its required building is blocked, with a tip naming that
            // building's style.
            if (data.templeteFacility.lackNecessaryBuilding)
            {
                Singleton<UIManager>.Instance.ShowTips(FrameworkNs.Framework.I18nMgr.GetFormartText("key设施缺乏必要建筑", "需要先建造{0}", data.templeteFacility.requiredBuilding.style.GetStyleName()));
                return;
            }
            bool able = true;
            // The organization found here becomes the builder's ParentOrganization further down.
            if (!FrameworkNs.Module<OrganizationModule>.Instance.TryGetCanPlacedOrganization(data.templeteOrganization, out var organization))
            {
                OnErrorTips?.Invoke();
                Singleton<UIManager>.Instance.ShowTips(FrameworkNs.Framework.I18nMgr.GetFormartText("key设施缺乏管理容量", "校长室无管理容量，无法建造{0}", data.templeteFacility.GetFacilityName()));
                able = false;
            }
            // When the global variable DisableManageScoreLock is true, the build proceeds despite
            // missing capacity, although the tip has already been shown.
            if (Module<GlobalVariableModule>.Instance.SVC.GetValue("DisableManageScoreLock", false))
            {
                able = true;
            }

            if (!able)
            {
                return;
            }

            // A blueprint set on the entry (blueprint mode) wins; otherwise facilities marked
            // buildFromTemplete fall back to their Templete blueprint.
            FacilityBlueprint bp = data.blueprint;
            if (bp == null && data.templeteFacility.buildFromTemplete)
            {
                bp = data.templeteFacility.Templete;
            }

            if (bp)//蓝图
            {
                // Money is only checked on the blueprint path; the plain builder path goes ahead
                // without this check.
                if (FrameworkNs.Module<SchoolModule>.Instance.money < FrameworkNs.Module<MapModule>.Instance.FacilitySubModule.GetBlueprintPrice(bp))
                {
                    Singleton<UIManager>.Instance.ShowTips(FrameworkNs.Framework.I18nMgr.GetText("key没有足够的钱创建设施", "没有足够的钱创建设施"));
                    return;
                }
                GlobalToolsModule.organizationMover.CreateFromTemplate(bp);
            }
            else
            {
                GlobalToolsModule.organizationBuilder.StartBuild(AreaBuilder.ModifiMode.Add, data);
            }
            GlobalToolsModule.organizationBuilder.ParentOrganization = organization;
            // Removing the handler before adding it keeps repeated builds from stacking duplicate
            // RefreshDatas handlers.
            GlobalToolsModule.organizationBuilder.OnEndModify -= RefreshDatas;
            GlobalToolsModule.organizationBuilder.OnEndModify += RefreshDatas;
            RefreshDatas();
        }
        #endregion

        #region 筛选
        /// <summary>
        /// Entries with no facility or an empty name never match; otherwise the match is a
        /// case-insensitive substring test, so "lab" matches "Chemistry Lab".
        /// </summary>
        protected override bool IsMatchSearch(OrganizationBuilder.OrganzationBuildConfig data, string searchString)
        {
            if (data.templeteFacility == null)
            {
                return false;
            }
            string display = data.templeteFacility.GetFacilityName();
            if (string.IsNullOrEmpty(display))
            {
                return false;
            }
            if (!display.Contains(searchString, StringComparison.OrdinalIgnoreCase))
            {
                return false;
            }
            return true;
        }
        #endregion

        #region valid
        protected override void CollectDatas()
        {
            sortList.Clear();
            if (isBlueprint)//蓝图模式
            {
                foreach (var item in FrameworkNs.Module<MapModule>.Instance.FacilitySubModule.PlayerBlueprintDict.Values)
                {
                    // Templates that are not Organization instances or that are marked obsolete
                    // are skipped in both modes.
                    if (Module<OrganizationModule>.Instance.GetOrganizationTemplete(item.typeOrgID) is ProjectSchoolNs.OrganizationalNs.Organization orgTmp && !orgTmp.isObsolete)
                    {
                        if (IsAllType || orgTmp.type == OrganizationType || (OrganizationType == OrganizationType.其他 && orgTmp.type == OrganizationType.校长室PresidentsOffice))
                        {
                            var tmp = CreateConfig(orgTmp);
                            // Attaching the blueprint makes Build take the blueprint path for this
                            // entry.
                            tmp.blueprint = item;
                            sortList.Add(tmp);
                        }
                    }
                }
            }
            else
            {
                foreach (long item2 in FrameworkNs.Module<OrganizationModule>.Instance.UnlockOrganizationIds)
                {
                    if (Module<OrganizationModule>.Instance.GetOrganizationTemplete(item2) is ProjectSchoolNs.OrganizationalNs.Organization orgTmp && !orgTmp.isObsolete)
                    {
                        if (IsAllType || orgTmp.type == OrganizationType || (OrganizationType == OrganizationType.其他 && orgTmp.type == OrganizationType.校长室PresidentsOffice))
                        {
                            var tmp = CreateConfig(orgTmp);
                            sortList.Add(tmp);
                        }
                    }
                }
            }
            // Sorts by priority, highest first, and entries without a template count as 0, so
            // priorities 5, 0 and 3 end up ordered 5, 3, 0. List.Sort is not stable, so entries
            // with equal priority may swap places.
            sortList.Sort((a, b) =>
            {
                int a1 = 0, b1 = 0;
                if (a.templeteOrganization != null)
                {
                    a1 = a.templeteOrganization.priority;
                }
                if (b.templeteOrganization != null)
                {
                    b1 = b.templeteOrganization.priority;
                }
                return b1.CompareTo(a1);
            });

            for (int i = 0; i < sortList.Count; i++)
            {
                AddData(sortList[i]);
            }
            // The empty-state object shows only when no entry passed the filters.
            if (emptyGO)
            {
                emptyGO.SetActive(sortList.Count == 0);
            }
        }
        /// <summary>
        /// Prefers an existing organization of the same template that has no MapFacility and uses
        /// it as both the template and the current organization. Without one, the template itself
        /// is used and curOrganization stays unset.
        /// </summary>
        public static OrganizationBuilder.OrganzationBuildConfig CreateConfig(ProjectSchoolNs.OrganizationalNs.Organization organization)
        {
            OrganizationBuilder.OrganzationBuildConfig tmp = new OrganizationBuilder.OrganzationBuildConfig();

            bool cured = false;
            if (Module<OrganizationModule>.Instance.TryGetOrgainzations(organization.TemplateId, out var containers))
            {
                foreach (OrganizationBase item in containers)
                {
                    if (item is ProjectSchoolNs.OrganizationalNs.Organization member && member.MapFacility == null)
                    {
                        tmp.templeteFacility = member.BuildFacility.facility;
                        tmp.templeteOrganization = member;
                        tmp.curOrganization = member;
                        cured = true;
                        break;
                    }
                }
            }
            if (cured == false)
            {
                tmp.templeteOrganization = organization;
                tmp.templeteFacility = organization.BuildFacility.facility;
            }
            return tmp;
        }
        #endregion
        #region 视觉效果
        protected override void OnOpen()
        {
            base.OnOpen();
            // Rewinding to 0 makes the display tween replay from the start every time the page
            // opens.
            displayTween.normalizedTime = 0;
            displayTween.SetForwardDirectionAndEnabled();
        }
        #endregion

        #region 跳转
        /// <summary>
        /// path must parse as a long id, and other strings are ignored. The id may match either an
        /// organization id or a facility id. The grid scrolls to the first matching entry and
        /// highlights its cell.
        /// </summary>
        public void ShowElement(string path)
        {
            if (!long.TryParse(path, out long id))
            {
                return;
            }
            int index = sortList.FindIndex(tmp => (tmp.templeteOrganization && tmp.templeteOrganization.Id == id) || (tmp.templeteFacility && tmp.templeteFacility.Id == id));
            if (index < 0)
            {
                return;
            }
            GridView.ScrollTo(index, 0f, EasingCore.Ease.Linear);
            if (!sortList.TryGetValue(index, out var target))
            {
                return;
            }
            // If the grid has no FacilityUIWidget cell for the entry, it scrolls but nothing is
            // highlighted.
            if (!GridView.TryGetListViewCell<FacilityUIWidget>(target, out var widget))
            {
                return;
            }
            widget.Highlight();
        }

        /// <summary>
        /// 跳转面板并打开对应的建造页
        /// </summary>
        public void TriggerBuild(ProjectSchoolNs.OrganizationalNs.Organization templete)
        {
            if (templete == null)
            {
                return;
            }
            // Build receives a fresh config from CreateConfig, not the list entry, so a blueprint
            // is only used through the buildFromTemplete fallback.
            ShowElement(templete.Id.ToString());
            OrganizationBuilder.OrganzationBuildConfig data = CreateConfig(templete);
            Build(data);
        }
        #endregion
    }
}
