/*
 * Drives one slot in the student recruitment list. RefreshUI fills the slot from a
 * RecruitableUIInfo: profile, tags, club tag blocks, entry fee and price. An empty slot hides its
 * content. RecruitCharacter checks the admission condition, charges the price through the school
 * module and then hands the candidate to the student recruit submodule. OnClickDelete removes the
 * candidate. TryGetAlias and TryGetRedPoint give each non-empty slot a fixed alias and a red-point
 * node keyed by character id. OnSetData redraws the portrait when a pending request for that
 * character completes.
 */
using FrameworkNs;
using Zennerix;
using ProjectSchoolNs;
using ProjectSchoolNs.AssetNs;
using ProjectSchoolNs.CharacterNs;
using ProjectSchoolNs.ClubNs;
using ProjectSchoolNs.SchoolNs;
using ProjectSchoolNs.UINs;
using TMPro;
using UnityEngine;

/// <summary>
/// 学生卡片
/// </summary>
public class StudentRecruitCard : RecruitCard
{
    [SerializeField]
    private CharacterIconAndProfileWidget characterIconAndProfile;

    [SerializeField]
    private CharacterTagWidget characterTagWidget;

    /// <summary>
    /// 入校资金
    /// </summary>
    [SerializeField]
    private TextMeshProUGUI entryFee;

    [SerializeField]
    private GameObject contentGo;

    /// <summary>
    /// Set by RefreshUI for a filled slot and cleared for an empty one.
    /// </summary>
    Student student;

    [SerializeField]
    private SchoolCurrencyGroupUI priceGroup;

    /// <summary>
    /// Empty or missing data makes deleting a no-op.
    /// </summary>
    protected override void OnClickDelete()
    {
        if (GenericData == null || GenericData.IsEmpty)
        {
            return;
        }

        Module<CharacterModule>.Instance.StudentRecruitSubModule.RemoveStudent(GenericData.RecruitableCharacter);
    }

    /// <summary>
    /// Gives up quietly if any link in the data chain is null or the job is not a Student.
    /// </summary>
    protected override void RecruitCharacter()
    {
        //招募扣费
        if (GenericData?.RecruitableCharacter?.Character?.Job is not Student)
            return;


        //判断是否满足入学条件
        var condition = GenericData.RecruitableCharacter.Character.condition;
        // A null condition counts as no requirement. A failed check shows a tip and neither
        // charges nor recruits.
        if (condition != null && !condition.Check())
        {
            Singleton<UIManager>.Instance.ShowTips(Framework.I18nMgr.GetText("未满足该学生的录取条件"));
            return;
        }

        //候选人扣费
        Module<SchoolModule>.Instance.ModifyCurrency(GenericData.RecruitableCharacter.price.Negative(), MoneyUseType.other);

        Module<CharacterModule>.Instance.StudentRecruitSubModule.RecruitStudent(GenericData.RecruitableCharacter);
    }

    protected override bool TryGetAlias(RecruitableUIInfo data, out string alias, out GameObject go)
    {
        alias = default;
        go = default;
        // Null data falls back to the base behavior. Any other data, even an empty slot, gets the
        // fixed alias and this card's object.
        if (data == null) return base.TryGetAlias(data, out alias, out go);
        alias = "StudentRecruitCard";
        go = gameObject;
        return true;
    }

    protected override bool TryGetRedPoint(RecruitableUIInfo data, out string nodeFullName)
    {
        nodeFullName = default;
        if (data == null || data.IsEmpty)
            return base.TryGetRedPoint(data, out nodeFullName);
        // One red-point node per candidate; for example, character Id 42 gives
        // "RecruitPanel.NewStudentPanel.42".
        nodeFullName = $"RecruitPanel.NewStudentPanel.{data.RecruitableCharacter.Character.Id}";
        return true;
    }

    protected override void RefreshUI(RecruitableUIInfo data)
    {
        // Base refresh runs first. Null data then stops here and leaves the content as it was.
        base.RefreshUI(data);
        if (data == null)
            return;
        if (data.IsEmpty)
        {
            student = null;
            contentGo.SetActive(false);
            return;
        }

        contentGo.SetActive(true);
        characterIconAndProfile.SetData(data.RecruitableCharacter.Character);
        characterTagWidget.SetData(data.RecruitableCharacter.Character);

        bool isAnyClubTag = false;
        // Creates one ClubTagBlock under the tag root for each club. The tag widget is switched on
        // if any block's SetData returns true, but it is never switched off here.
        foreach (var club in Module<ClubModule>.Instance.ClubDict.Values)
        {
            var tagBlock = ObjectTable.GetUIDataInstanceComponment<ClubTagBlock>("", UILayer.MiddleUI, characterTagWidget.TagRoot);
            isAnyClubTag |= tagBlock.SetData(data.RecruitableCharacter.Character, club.ClubConfig);
        }

        if (isAnyClubTag)
        {
            characterTagWidget.gameObject.SetActive(true);
        }

        // A direct cast, so a filled slot is expected to hold a student candidate.
        student = (Student)data.RecruitableCharacter.Character.Job;
        // Entry fee is shown as a gain with a leading "+", while the price group gets the negated
        // price as a cost.
        entryFee.text = "+" + Module<SchoolModule>.Instance.GetEntryFee(student).ToString();
        priceGroup.SetData(-data.RecruitableCharacter.price);

    }

    protected override void OnSetData(RecruitableUIInfo data)
    {
        base.OnSetData(data);
        // 如果有请求字典, 则等请求完成之后刷新图标
        if (data == null)
            return;
        // Acts only when the platform user submodule holds a pending request for this character.
        // Its completion then redraws the portrait.
        if (Module<CharacterModule>.Instance.platformUserSubmodule.requestDict is { } requestDict && requestDict.TryGetValue(data.RecruitableCharacter.Character, out var request))
        {
            request.completed += _ =>
            {
                // Unity's bool check skips destroyed widgets. The GenericData comparison drops the
                // callback if the card was reused for another candidate before the request
                // finished.
                if (characterIconAndProfile)
                {
                    if (GenericData != data)
                        return;
                    characterIconAndProfile.SetData(data.RecruitableCharacter.Character);
                }
            };
        }
    }
}
