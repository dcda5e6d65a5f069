/*
 * CharacterTableBox shows characters in a vertical list and sets alias names on card and group
 * cells after each content update. It builds small drag copies of cards and shows or hides a
 * certificate column and the certificate-matching comparer widgets according to the stored
 * certificate ids. It also keeps a staff ability type and requirement for the staff ability filter
 * interface and refreshes the filter when they change. ClassifyTypeGrouper splits characters into
 * named groups through CharacterFinder, DefaultCharacterEntityDataGrouper is the fallback grouper,
 * and Template fills a ViewDataList with three numbered groups through a refresh scope.
 */
using System;
using System.Collections.Generic;
using FrameworkNs;
using Zennerix;
using Zennerix.CharacterSystem;
using Zennerix.CommonUI;
using Zennerix.OrganizationSystem;
using Zennerix.School.CertificateSystem;
using ProjectSchoolNs.AssetNs;
using ProjectSchoolNs.CharacterNs;
using ProjectSchoolNs.CertificateNs;
using ProjectSchoolNs.UINs.ListViewNs;
using ProjectSchoolNs.UINs.ListViewNs.VerticalViewNs;
using ProjectSchoolNs.UINs.TableBoxNs;
using UnityEngine;

namespace ProjectSchoolNs.UINs.CharacterNs
{
    /// <summary>
    /// 角色格子界面
    /// </summary>
    public class
        CharacterTableBox : TableBox<CharacterEntity, CharacterEntityGroupContext, CharacterVerticalListView,
            ICharacterEntityDataGrouper>, IStaffAbilityFilterManager
    {
        [SerializeField] private RectTransform certificateRoot;
        [SerializeField] private SimplePropertyBlock abilityBlock;
        [SerializeField] private GameObject requirementGO;

        private long[] certificates;

        /// <summary>
        ///   cardView 实体 Alias Prefix
        /// </summary>
        public string ElementAliasEntities
        {
            get;
            set;
        }

        public bool UseIdleAliasEntities
        {
            get;
            set;
        }

        public long[] Certificates => certificates;

        private const string idleAliasEntities = "idleCharacter";

        /// <summary>
        /// After the base style setup, the hidden state is applied again when no certificates are
        /// stored; showing happens only through SetCertificates.
        /// </summary>
        protected override void OnSetStyle()
        {
            base.OnSetStyle();
            if (certificates == null || certificates.Length == 0)
            {
                HideCertificateColumn();
            }
        }

        public override void Init(IReadOnlyList<string> styleNames)
        {
            base.Init(styleNames);
            // Each call adds one more subscription to the list view's after-update event.
            listView.ListViewContext.OnAfterUpdateContent += AfterUpdateContent;
        }

        /// <summary>
        /// For example, with prefix "list", a card alias becomes "list{0}" and a group alias
        /// becomes "list_Group"; staff cards also receive the current certificate ids.
        /// </summary>
        private void AfterUpdateContent(IListViewCell cell)
        {
            if (cell is CharacterCardProxy cardProxy)
            {
                if (cardProxy.Target is StaffCard staffCard)
                {
                    staffCard.SetCertificates(certificates);
                }

                cardProxy.Target.AliasEntities = ElementAliasEntities + "{0}";
                // A character whose job has no main job slot also has the owner cell's GameObject
                // registered under idleCharacter, but only while UseIdleAliasEntities is on.
                if (UseIdleAliasEntities && cardProxy.Target.curCharacter != null &&
                    cardProxy.Target.curCharacter.Job.MainJobSlot == null)
                {
                    SceneObjectLibrary.AddAliasEntities(idleAliasEntities, cardProxy.Owner.gameObject);
                }
            }
            else if (cell is CharacterCardGroupProxy groupProxy)
            {
                groupProxy.Target.AliasEntities = ElementAliasEntities + "_Group";
            }
        }

        protected override GameObject GetDragElementRoot()
        {
            return ObjectTable.GetUIDataInstance("CharacterCardSmallDragRoot", UILayer.MiddleUI, null);
        }

        /// <summary>
        /// A group produces one small card per member in Datas and a single entry produces one
        /// card; every card goes into putableComponents for the caller.
        /// </summary>
        protected override void CreateDragElement(IViewData<CharacterEntity> data,
            List<IPutableComponent> putableComponents)
        {
            if (data.IsGroup)
            {
                foreach (var character in data.Datas)
                {
                    var card =
                        ObjectTable.GetUIDataInstanceComponment<CharacterCardV2>("CharacterCardSmall",
                            UILayer.MiddleUI, null);
                    card.SetData(character);
                    putableComponents.Add(card);
                }
            }
            else
            {
                var card =
                    ObjectTable.GetUIDataInstanceComponment<CharacterCardV2>("CharacterCardSmall", UILayer.MiddleUI,
                        null);
                card.SetData(data.Data);
                putableComponents.Add(card);
            }
        }

        protected override ICharacterEntityDataGrouper GetDefaultViewDataGrouper()
        {
            return new DefaultCharacterEntityDataGrouper();
        }

        /// <summary>
        /// Null or empty hides the column and anything else shows it, so a single id gives a column
        /// with at most one certificate block.
        /// </summary>
        public void SetCertificates(long[] certificates)
        {
            this.certificates = certificates;

            if (certificates == null || certificates.Length == 0)
            {
                HideCertificateColumn();
            }
            else
            {
                ShowCertificateColumn();
            }
        }

        public void ShowCertificateColumn()
        {
            if (certificateRoot)
            {
                // Blocks from an earlier id list are destroyed first so repeated calls do not
                // stack them; the true argument includes inactive children.
                foreach (var item in certificateRoot.GetComponentsInChildren<TechnologyCertificateBlock>(true))
                {
                    item.gameObject.DestroySelf();
                }

                certificateRoot.gameObject.SetActive(true);
                foreach (var certificatedUID in certificates)
                {
                    // Ids without certificate data in the cultivation module get no block.
                    if (Module<CultivationModule>.Instance.TryGetCertificateData(certificatedUID, out CertificateData data))
                    {
                        ObjectTable.GetUIDataInstanceComponment<TechnologyCertificateBlock>(
                                "TechnologyCertificateBlock2_Tiny", UILayer.MiddleUI, certificateRoot)
                            .SetData(data);
                    }
                }

                if (requirementGO)
                {
                    requirementGO.SetActive(true);
                }
            }

            // This runs outside the certificateRoot check, so the certificate comparer widgets are
            // shown even when no root is assigned; HideCertificateColumn does the same for hiding.
            foreach (var cw in tableBoxStyle.ContentWidgets)
            {
                if (cw is IDataComparerTBSCW getDataComparer &&
                    getDataComparer.DataComparer is CharacterCompare_MeetCertificate)
                {
                    getDataComparer.SetVisible(true);
                }
            }
        }

        public void HideCertificateColumn()
        {
            if (certificateRoot)
            {
                certificateRoot.gameObject.SetActive(false);
            }

            for (int i = 0; i < tableBoxStyle.ContentWidgets.Count; i++)
            {
                if (tableBoxStyle.ContentWidgets[i] is IDataComparerTBSCW getDataComparer &&
                    getDataComparer.DataComparer is CharacterCompare_MeetCertificate)
                {
                    getDataComparer.SetVisible(false);
                }
            }
        }


        #region IStaffAbilityFilterManager

        /// <summary>
        /// The explicit implementations keep filter and onFilterRegistered reachable only through
        /// the interface.
        /// </summary>
        StaffAbilityFilter IStaffAbilityFilterManager.filter { get; set; }
        Action<StaffAbilityFilter> IStaffAbilityFilterManager.onFilterRegistered { get; set; }

        public float abilityRequirement { get; set; }

        /// <summary>
        /// When no type is stored, this returns false and abilityType holds the enum's default
        /// value.
        /// </summary>
        public bool TryGetAbilityType(out StaffAbilityType abilityType)
        {
            abilityType = staffAbilityType.GetValueOrDefault();
            return staffAbilityType != null;
        }

        private StaffAbilityType? staffAbilityType;

        public void SetAbilityType(StaffAbilityType? abilityType, float requirement)
        {
            staffAbilityType = abilityType;
            abilityRequirement = requirement;
            // Setting a type, or clearing it with null, refreshes the filter at once with the new
            // requirement.
            this.RefreshFilter();
        }

        #endregion

        /// <summary>
        /// The ability block is shown only when the slot needs ability, and then it is filled with
        /// the slot's type and minimum and the requirement marker is turned on; nothing changes
        /// without an assigned abilityBlock.
        /// </summary>
        public void SetJobSlot(JobSlot jobSlot)
        {
            if (abilityBlock)
            {
                abilityBlock.gameObject.SetActive(jobSlot.needAbility);
                if (jobSlot.needAbility)
                {
                    abilityBlock.SetStaffAbility(jobSlot.abilityType,  jobSlot.minAbility);
                    requirementGO.SetActive(true);
                }
            }
        }
    }

    public class CharacterVerticalListView : VerticalView<IViewData<CharacterEntity>,
        ListViewCell<IViewData<CharacterEntity>>>
    {
    }


    /// <summary>
    /// Per-group state; the groupers fill Name, Icon and CharacterEntities right after adding each
    /// group to a scope.
    /// </summary>
    public class CharacterEntityGroupContext : IViewDataGroupContext
    {
        public GroupDisplayMode DisplayMode { get; set; }

        public bool IsOpen { get; set; }

        public string Name;
        public Sprite Icon;
        public List<CharacterEntity> CharacterEntities;
    }

    class Template
    {
        ViewDataList<CharacterEntity, CharacterEntityGroupContext> characterEntitys =
            new ViewDataList<CharacterEntity, CharacterEntityGroupContext>();

        private CharacterListViewCellProxy characterListViewCell;

        private CharacterVerticalListView characterVerticalListView;

        void Refresh()
        {
            characterVerticalListView.SetCellComponentPrefab(characterListViewCell);

            // For i = 1, 2 and 3, a context keyed by the number is taken and the grid list for
            // that number is added as a group; the result of ApplyChanged is then passed to the
            // list view.
            using (var scope = characterEntitys.NewRefreshScope(characterVerticalListView))
            {
                for (int i = 1; i <= 3; i++)
                {
                    var context = characterEntitys.TakeViewDataGroupContext(i.ToString());
                    var characterEntities = Module<CharacterModule>.Instance.StudentSubModule.GetGridList(i);
                    scope.AddGroup(characterEntities, context);
                    context.Name = i.ToString();
                    context.CharacterEntities = characterEntities;
                    context.Icon = SpriteTable.GetStudentGradeSprite(i);
                }

                characterVerticalListView.UpdateContents(scope.ApplyChanged());
            }
        }
    }

    [Serializable]
    public class ClassifyTypeGrouper : ICharacterEntityDataGrouper
    {
        public ClassifyType ClassifyType;

        public ClassifyTypeGrouper()
        {
        }

        public ClassifyTypeGrouper(ClassifyType classifyType)
        {
            this.ClassifyType = classifyType;
        }

        /// <summary>
        /// Each group from ClassifyCharacter takes a context by its group name, is added to the
        /// scope with the given comparer, and then gets its icon, name and member list. The scope
        /// is returned without being applied, so the caller applies it.
        /// </summary>
        public ViewDataList<CharacterEntity, CharacterEntityGroupContext>.RefreshScope GroupData(
            IReadOnlyList<CharacterEntity> datas,
            ViewDataList<CharacterEntity, CharacterEntityGroupContext> viewDataList, IListView listView,
            IComparer<CharacterEntity> comparer)
        {
            var scope = viewDataList.NewRefreshScope(listView);
            var groups = CharacterFinder.ClassifyCharacter(datas, ClassifyType);
            foreach (var character in groups)
            {
                var context = viewDataList.TakeViewDataGroupContext(character.GroupName);
                // 如果是师生界面,所有分组都显示非折叠状态
                if (ClassifyType == ClassifyType.CharacterList)
                {
                    context.DisplayMode = GroupDisplayMode.DataVisible;
                    context.IsOpen = true;
                }

                scope.AddGroup(character, context, comparer);
                context.Icon = character.Icon;
                context.Name = character.GroupName;
                context.CharacterEntities = character;
            }

            return scope;
        }
    }

    public class DefaultCharacterEntityDataGrouper : DefaultViewDataGrouper<CharacterEntity,
        CharacterEntityGroupContext>, ICharacterEntityDataGrouper
    {
    }
}
