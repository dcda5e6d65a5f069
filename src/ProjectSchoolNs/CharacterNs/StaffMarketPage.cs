/*
 * Recruitment page for one staff market. SetData fills a category dropdown (the four teaching
 * categories for a teacher market, otherwise the configured non-teacher staff types) and then
 * rebuilds the certificate dropdown so it lists only the market's certificates matching that
 * choice. certificateCandidates is kept index-aligned with the certificate dropdown's options,
 * which is how the selected option maps back to certificate data. Every frame, Update refreshes
 * the price and the confirm button and keeps the dropdowns' open-list visuals in sync. Confirm
 * charges the price and starts recruiting with the chosen category or staff type and certificate.
 */
using FrameworkNs;
using Zennerix.School.CertificateSystem;
using ProjectSchoolNs.AssetNs;
using ProjectSchoolNs.CertificateNs;
using ProjectSchoolNs.CourseNs;
using ProjectSchoolNs.SchoolNs;
using ProjectSchoolNs.UINs;
using ProjectSchoolNs.UINs.ListViewNs.GridViewNs;
using Sirenix.Serialization;
using System;
using System.Collections.Generic;
using System.Linq;
using FrameworkNs.UtilitiesNs;
using Helpers2;
using Zennerix;
using Zennerix.School;
using Newtonsoft.Json;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using UnityExtensions;
using Extensions = FrameworkNs.Extensions;

namespace ProjectSchoolNs.CharacterNs
{
    public class StaffMarketPage : CommonTabPage
    {
        public Button confirmButton;

        [HideInInspector]
        [Obsolete]
        public TMP_Dropdown levelDropdown;
        public TMP_Dropdown categoryDropdown;
        public TMP_Dropdown certificateDropdown;
        public SchoolCurrencyGroupUI costGroup;
        public GridView gridView;
        public GameObject empty;

        public GameObject lockObject;
        public TextMeshProUGUI lockConditionText;
        
        private StaffMarket market;

        private void Awake()
        {
            if (confirmButton)
            {
                confirmButton.onClick.AddListener(Confirm);
            }

            if (levelDropdown)
            {
                levelDropdown.gameObject.SetActive(false);
            }

            if (certificateDropdown)
            {
                // A small certificate block is placed under the caption image and centred (anchors
                // and pivot at 0.5, zero offset) so the closed dropdown shows the selected
                // certificate; UpdateCertificateDropdown fills it every frame.
                certificateBlock = ObjectTable.GetUIDataInstanceComponment<CertificateUIBlock_small>("",
                    UILayer.MiddleUI, certificateDropdown.captionImage.transform);
                var trans = certificateBlock.rectTransform();
                trans.anchorMin = Vector2.one * 0.5f;
                trans.anchorMax = Vector2.one * 0.5f;
                trans.pivot = Vector2.one * 0.5f;
                trans.anchoredPosition = default;
            }
        }

        private void OnEnable()
        {
            // Shows the lock overlay while the market is not unlocked, and the condition text
            // embeds the name of config.unlockedBy. Both read market, which is only set by
            // SetData.
            if (lockObject)
            {
                lockObject.SetActive(!market.IsUnlocked());
            }
            
            if (lockConditionText)
            {
                lockConditionText.text = "完成 <color=#248C00>" + market.config.unlockedBy.GetName()+ "</color> 的研究后解锁";
            }
        }

        private ScrollRect categoryScroll;
        private ScrollRect certificateScroll;
        private CertificateUIBlock_small certificateBlock;
        /// <summary>
        /// Certificates currently listed in certificateDropdown, at the same indices as its
        /// options.
        /// </summary>
        private readonly List<CertificateData> certificateCandidates = new List<CertificateData>();
        /// <summary>
        /// Filled by GetCertificates with the selected candidate and passed to StartRecruit on
        /// confirm.
        /// </summary>
        private readonly List<CertificateData> certificatesToAdd = new List<CertificateData>();
        public void SetData(StaffMarket market)
        {
            this.market = market;
            if (categoryDropdown)
            {
                if (market.isTeacher)
                {
                    var list = new List<TMP_Dropdown.OptionData>();
                    // Teacher markets list CategoryType values 0 to 3 in order, so
                    // GetSelectedCategory can cast the dropdown index straight back to the
                    // category.
                    for (int i = 0; i < 4; i++)
                    {
                        var categoryType = (CategoryType)i;
                        list.Add(new TMP_Dropdown.OptionData()
                        {
                            text = TextTable.CategoryTypeText(categoryType),
                            image = SpriteTable.GetCatgoryIcon(categoryType, SpriteTable.Size.big)
                        });
                    }
                    
                    categoryDropdown.options = list;
                    categoryDropdown.onValueChanged.AddListener(OnChangeCategory);
                }
                else
                {
                    var list = new List<TMP_Dropdown.OptionData>();
                    // Non-teacher markets list the other-staff definitions in config order;
                    // GetOtherStaffType reads the definition back at the dropdown index.
                    foreach (var definition in FrameworkNs.Module<CharacterModule>.Instance.OtherStaffSubModule.config.otherStaffDefinitions)
                    {
                        list.Add(new TMP_Dropdown.OptionData()
                        {
                            text = definition.GetName(),
                            image = definition.GetIcon(SpriteTable.Size.big)
                        });
                    }
                    
                    categoryDropdown.options = list;
                    categoryDropdown.onValueChanged.AddListener(OnChangeStaffType);
                }
            }

            // Runs the certificate rebuild once for the initial selection; OnChangeCategory
            // ignores its argument.
            OnChangeCategory(categoryDropdown.value);
        }

        private CategoryType GetSelectedCategory()
        {
            return (CategoryType)categoryDropdown.value;
        }

        private OtherStaffTypeDefinition GetOtherStaffType()
        {
            return FrameworkNs.Module<CharacterModule>.Instance.OtherStaffSubModule.config.otherStaffDefinitions.TryGet(categoryDropdown.value);
        }

        private void GetCertificates()
        {
            // The list is cleared first, so with no certificate dropdown or no candidates nothing
            // is passed to recruitment.
            certificatesToAdd.Clear();
            if (certificateDropdown && certificateCandidates.Count > 0 &&
                certificateCandidates.TryGetValue(certificateDropdown.value, out var certificateData))
            {
                certificatesToAdd.Add(certificateData);
                
                if (FrameworkNs.Module<CultivationModule>.Instance.certificateBigTypeDict.TryGetValue(certificateData.type,
                        out var lv2List))
                {
                    var index = lv2List.IndexOf(certificateData);
                    for (int i = 0; i < lv2List.Count; i++)
                    {
                        if (i >= index)
                        {
                            break;
                        } 
                    }
                }
            }
        }

        private void Confirm()
        {
            GetCertificates();
            // The price is deducted as a negated amount tagged RecruitStaff. Affordability is not
            // rechecked here; it relies on Update disabling confirmButton when CanConsume is
            // false.
            FrameworkNs.Module<SchoolModule>.Instance.ModifyCurrency(market.GetPrice().Negative(),
                MoneyUseType.RecruitStaff);
            // Teacher markets pass the chosen category with staff type fixed to security; other
            // markets pass science as the category and the chosen definition's type.
            market.StartRecruit(certificatesToAdd, market.isTeacher? GetSelectedCategory() : CategoryType.science,
                market.isTeacher? OtherStaffType.security : GetOtherStaffType().type);
        }

        private void Update()
        {
            if (market == null)
            {
                return;
            }

            var price = market.GetPrice();
            costGroup.SetData(price);
            confirmButton.interactable = FrameworkNs.Module<SchoolModule>.Instance.CanConsume(price);

            UpdateCategoryDropdown();
            UpdateCertificateDropdown();
        }

        private void UpdateCategoryDropdown()
        {
            if (!categoryDropdown)
            {
                return;
            }

            // TMP_Dropdown adds a list holding a ScrollRect under itself while open, so finding
            // one means the list is showing. The cached reference turns false once Unity destroys
            // the closed list, which triggers a new search.
            if (!categoryScroll)
            {
                categoryScroll = categoryDropdown.GetComponentInChildren<ScrollRect>();
            }
            // OnSelect keeps the dropdown drawn as selected while its list is open; otherwise it
            // is deselected.
            if (categoryScroll)
            {
                categoryDropdown.OnSelect(null);
            }
            else
            {
                categoryDropdown.OnDeselect(null);
            }
        }

        private void UpdateCertificateDropdown()
        {
            if (!certificateDropdown)
            {
                return;
            }

            // The caption block is refreshed every frame with the candidate at the dropdown's
            // current value.
            if (certificateBlock)
            {
                certificateBlock.SetData(certificateCandidates.TryGet(certificateDropdown.value));
            }
            if (!certificateScroll)
            {
                certificateScroll = certificateDropdown.GetComponentInChildren<ScrollRect>();

                // Runs only on the frame the list is first found open: each option toggle gets a
                // certificate block in its first child, matched by index to certificateCandidates.
                if (certificateScroll)
                {
                    GetCertificates();
                    var toggles = certificateScroll.GetComponentsInChildren<Toggle>();
                    // For entries after the first in certificatesToAdd, the matching toggle's
                    // graphic alpha is set to 1 one frame later through a scene-scoped timer; the
                    // cr check skips renderers destroyed by then.
                    for (int i = 1; i < certificatesToAdd.Count; i++)
                    {
                        var index = certificateCandidates.IndexOf(certificatesToAdd[i]);
                        if (index >= 0 && index < toggles.Length)
                        {
                            if (toggles[index].graphic.TryGetComponent<CanvasRenderer>(out var cr))
                            {
                                Singleton<TimerManager>.Instance.AddDelayFrameCall(1, () =>
                                {
                                    if (cr)
                                    {
                                        cr.SetAlpha(1);
                                    }
                                }, TimerScope.SceneTimer);
                            }
                        }
                    }

                    // Expects at least as many toggles as candidates, since toggles[i] is read for
                    // each candidate index.
                    for (int i = 0; i < certificateCandidates.Count; i++)
                    {
                        var trans = toggles[i].transform.GetChild(0);
                        var block = ObjectTable.GetUIDataInstanceComponment<CertificateUIBlock_small>("",
                            UILayer.MiddleUI, trans);
                        var rectTrans = block.rectTransform();
                        rectTrans.anchorMin = Vector2.one * 0.5f;
                        rectTrans.anchorMax = Vector2.one * 0.5f;
                        rectTrans.pivot = Vector2.one * 0.5f;
                        rectTrans.anchoredPosition = default;

                        block.SetData(certificateCandidates[i]);
                    }
                }
            }

            if (certificateScroll)
            {
                certificateDropdown.OnSelect(null);
            }
            else
            {
                certificateDropdown.OnDeselect(null);
            }
        }

        private void OnChangeCategory(int index)
        {
            RefreshCertificateDropdown();
        }

        private void OnChangeStaffType(int index)
        {
            RefreshCertificateDropdown();
        }

        private void RefreshCertificateDropdown()
        {
            // Candidates are cleared even when there is no certificate dropdown, so
            // GetCertificates then finds nothing.
            certificateCandidates.Clear();
            if (!certificateDropdown)
            {
                return;
            }

            // The old selection is remembered by option text, so it can be kept if the same
            // certificate survives the new filter.
            var selectedCertificate = certificateDropdown.options?.TryGet( certificateDropdown.value)?.text;
            int selectedCertificateIndex = -1;
            certificateDropdown.options ??= new List<TMP_Dropdown.OptionData>();
            var optionDatas = certificateDropdown.options;
            optionDatas.Clear();
            foreach (var i in market.config.certificates)
            {
                if (FrameworkNs.Module<CultivationModule>.Instance.certificateDatas.TryGetValue(i, out var certificateData))
                {
                    if (market.isTeacher)
                    {
                        // Certificates whose type does not convert to a category are kept for
                        // every category; only those converting to a different category are
                        // skipped.
                        if (CertificateUtil.TryConvert2CategoryType(certificateData.type, out var type) &&
                            type != GetSelectedCategory())
                        {
                            continue;
                        }
                    }
                    else
                    {
                        // Non-teacher markets keep a certificate only if its teacherAbilityType
                        // contains the selected staff type's abilityType, or the default
                        // StaffAbilityType when no definition is found.
                        if (!certificateData.teacherAbilityType.Contains(GetOtherStaffType()?.abilityType ??
                                                                         default(StaffAbilityType)))
                        {
                            continue;
                        }
                    }
                    
                    var certificateText = certificateData.GetCertificateName();
                    if (certificateText == selectedCertificate)
                    {
                        // Recorded before Add, so it equals the new option's index; the candidate
                        // is added in the same step to keep both lists aligned.
                        selectedCertificateIndex = optionDatas.Count;
                    }
                    optionDatas.Add(new TMP_Dropdown.OptionData()
                    {
                        text = certificateText
                    });
                    certificateCandidates.Add(certificateData);
                }
            }
            certificateDropdown.RefreshShownValue();

            // For example, if the old choice was option 3 and after filtering the same name is
            // option 1, value becomes 1. If the name is gone, the first option is selected.
            if (selectedCertificateIndex >= 0)
            {
                certificateDropdown.value = selectedCertificateIndex;
            }
            else
            {
                certificateDropdown.value = 0;
            }
        }
    }
}
