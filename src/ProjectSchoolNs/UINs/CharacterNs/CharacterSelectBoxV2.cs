/*
 * Selection box over a CharacterTableBox that groups entries by ClassifyType through a serialized
 * grouper and reloads from a caller-supplied pool function on every refresh. Init adds the teacher
 * certificate filter style whenever a teacher style is requested. SetData stores the pool, the
 * classification and optional certificate ids, pushes them to the table box and refreshes. An
 * optional recruit button raises OnClickRecruit.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Zennerix.CharacterSystem;
using Zennerix.CommonUI;
using ProjectSchoolNs;
using ProjectSchoolNs.UINs.SelectBoxNs;
using ProjectSchoolNs.UINs.TableBoxNs;
using UnityEngine;
using UnityEngine.UI;

namespace ProjectSchoolNs.UINs.CharacterNs
{
    /// <summary>
    ///   显示全部角色选择
    /// </summary>
    public class CharacterSelectBoxV2 : SelectBox<CharacterEntity, CharacterTableBox, CharacterListViewCellProxy>
    {
        [SerializeField] private Button recruitBtn;
        [SerializeField] private ClassifyTypeGrouper classifyTypeGrouper = new ClassifyTypeGrouper();
        [SerializeField] private string elementAliasEntities = "characterSelectListElement{0}";

        private Func<IReadOnlyList<CharacterEntity>> getCharacterPool;
        /// <summary>
        /// 指定证书的选择栏
        /// </summary>
        private long[] certificates;

        public event Action OnClickRecruit;

        public long[] Certificates => certificates;

        /// <summary>
        /// The setter also forwards the value to the table box, which uses it as the alias prefix
        /// for card and group cells.
        /// </summary>
        public string ElementAliasEntities
        {
            get => elementAliasEntities;
            set
            {
                elementAliasEntities = value;
                tableBox.ElementAliasEntities = value;
            }
        }

        public bool ShowRecruitBtn
        {
            get => recruitBtn && recruitBtn.gameObject.activeSelf;
            set
            {
                if (!recruitBtn) return;
                recruitBtn.gameObject.SetActive(value);
            }
        }

        protected override void Awake()
        {
            base.Awake();
            if (recruitBtn)
            {
                recruitBtn.onClick.AddListener(ClickRecruit);
            }
        }

        private void ClickRecruit()
        {
            OnClickRecruit?.Invoke();
        }

        public override void Init(IReadOnlyList<string> styleNames)
        {
            if (styleNames == null)
            {
                // A null list falls back to the portrait filter alone, while an empty list passes
                // through unchanged.
                styleNames = new string[] { "CharacterFilter_Portrait" };
            }
            else if (styleNames.Count > 0)
            {
                // teacher 和 temp_teacher 都包含在内
                bool isTeacherModify = styleNames.Any((f) => f.Contains("eacher"));
                // 出现老师，则添加证书
                if (isTeacherModify &&
                    !styleNames.Contains("CharacterFilter_TeacherCertificate"))
                {
                    // A new list is built instead of changing the caller's read-only list, and the
                    // Contains check prevents duplicates; for example, {"X_Teacher"} becomes
                    // {"X_Teacher", "CharacterFilter_TeacherCertificate"}.
                    styleNames = new List<string>(styleNames)
                    {
                        "CharacterFilter_TeacherCertificate"
                    };
                }
            }

            base.Init(styleNames);
        }
        

        protected override void OnInitTableBox()
        {
            base.OnInitTableBox();
            // The serialized grouper replaces the table box's default grouper, so ClassifyType
            // values set in SetData apply on the next UpdateData.
            tableBox.ViewDataGrouper = classifyTypeGrouper;
            tableBox.UseIdleAliasEntities = true;
        }

        public void SetData(Func<IReadOnlyList<CharacterEntity>> getCharacterPool, ClassifyType classifyType)
        {
            SetData(getCharacterPool, classifyType, null);
        }

        public void SetData(Func<IReadOnlyList<CharacterEntity>> getCharacterPool, ClassifyType classifyType, long[] certificates)
        {
            this.getCharacterPool = getCharacterPool;
            this.certificates = certificates;

            classifyTypeGrouper.ClassifyType = classifyType;

            tableBox.SetCertificates(certificates);

            RefreshBox();
        }

        public override void RefreshBox()
        {
            // Selection is cleared before the reload, because old indices may point at different
            // characters afterwards. SetData must have stored getCharacterPool first, or invoking
            // it throws.
            tableBox.ListView.CancelAllSelectIndex();
            tableBox.UpdateData(getCharacterPool());
        }
    }
}
