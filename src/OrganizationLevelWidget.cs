/*
 * Builds the tooltip panel for an organization: its star level, progress toward the next level,
 * current and next-level efficiency reward, and a breakdown of where its score comes from.
 * BeforeChangeData and AfterChangeData move the RefreshUI subscription to the score and star-rank
 * events of whichever organization is bound, so the panel redraws when either changes. RefreshUI
 * creates its three element containers on first use and clears old rows. It then switches between
 * the max-level and not-max-level views and fills the reward and score rows before drawing the
 * progress bar and next-level reward.
 */
using System.Collections.Generic;
using System.Linq;
using FrameworkNs;
using FrameworkNs.PoolNs;
using FrameworkNs.UINs;
using FrameworkNs.UtilitiesNs;
using Helpers2;
using Zennerix.CharacterSystem;
using static Zennerix.ObjectTable;
using Zennerix.OrganizationSystem;
using ProjectSchoolNs;
using ProjectSchoolNs.AssetNs;
using ProjectSchoolNs.CharacterNs;
using ProjectSchoolNs.UINs;
using UnityEngine;
using UnityEngine.UI;
using ProjectSchoolNs.OrganizationalNs;
using ProjectSchoolNs.WorldNs;
using ProjectSchoolNs.WorldNs.FacilityNs;
using TMPro;
using UnityEngine.Serialization;

/// <summary>
/// currentLevelRewardRoot and scoreRoot are tested before use, so leaving either unassigned just
/// drops that section; root, notMaxLevel, maxLevel and nextLevelRewardRoot are used directly in
/// RefreshUI and must be assigned.
/// </summary>
public class OrganizationLevelWidget : DataUIBase<Organization>
{
    [SerializeField]
    private RectTransform root;
    [SerializeField]
    private TextMeshProUGUI levelText;
    [SerializeField]
    private GameObject notMaxLevel;
    [SerializeField]
    private GameObject maxLevel;
    [SerializeField]
    private RectTransform nextLevelRewardRoot;
    [SerializeField]
    private TextMeshProUGUI rewardNameText;
    [SerializeField]
    private TextMeshProUGUI currentRewardCountText;
    [SerializeField]
    private TextMeshProUGUI nextRewardCountText;
    [SerializeField]
    private RectTransform currentLevelRewardRoot;
    [SerializeField]
    private RectTransform scoreRoot;

    /// <summary>
    /// Created in the first RefreshUI; the two tip-cell containers stay null while their root is
    /// unassigned, which RefreshCurrentLevelReward and RefreshScore test for.
    /// </summary>
    private SimpleElementContainer<OrganizationLevelBar> organizationLevelBars;
    private SimpleElementContainer<ValueElementCell_Tips> currentLevelRewards;
    private SimpleElementContainer<ValueElementCell_Tips> scores;

    /// <summary>
    /// Unhooks the outgoing organization so it no longer redraws this panel; a null old value means
    /// nothing was bound yet.
    /// </summary>
    protected override void BeforeChangeData(Organization oldData)
    {
        base.BeforeChangeData(oldData);
        if (oldData == null)
        {
            return;
        }
        oldData.OnScoreChanged -= RefreshUI;
        oldData.OnStarRankChanged -= RefreshUI;
    }

    /// <summary>
    /// Mirrors BeforeChangeData, which removes these same two handlers when the data changes again.
    /// </summary>
    protected override void AfterChangeData(Organization newData)
    {
        base.AfterChangeData(newData);
        if (newData == null)
        {
            return;
        }
        newData.OnScoreChanged += RefreshUI;
        newData.OnStarRankChanged += RefreshUI;
    }

    protected override void RefreshUI(Organization org)
    {
        if (org == null)
        {
            return;
        }

        // Unity's destroyed-object check: the event handlers can still fire after this component
        // is destroyed, and touching its fields then would throw.
        if (!this)
        {
            return;
        }

        if (levelText)
        {
            levelText.text = Framework.I18nMgr.GetFormartText("x级", "{0}级", org.StarRank.ToString());
        }

        // The bar container is always built, the tip-cell containers only when their root exists;
        // HideAll clears last refresh's rows before they are refilled.
        organizationLevelBars ??= new SimpleElementContainer<OrganizationLevelBar>(OnCreateOrganizationLevelBar);
        if (currentLevelRewardRoot)
        {
            currentLevelRewards ??= new SimpleElementContainer<ValueElementCell_Tips>(OnCreateCurrentLevelReward);
            currentLevelRewards.HideAll();
        }

        if (scoreRoot)
        {
            scores ??= new SimpleElementContainer<ValueElementCell_Tips>(OnCreateScore);
            scores.HideAll();
        }

        // The using declaration disposes the scope at the end of the method on every path,
        // including the max-level return.
        using var bars = organizationLevelBars.InitVisibleElementByScope();
        // Max level means StarRank has reached the number of level entries; a null levels array
        // counts as 0 entries. Example: 5 levels with StarRank 5 gives true, StarRank 4 gives
        // false.
        var isMaxLevel = org.StarRank >= (org.levels?.Length ?? 0);
        notMaxLevel.SetActive(!isMaxLevel);
        root.gameObject.SetActive(!isMaxLevel);
        nextLevelRewardRoot.gameObject.SetActive(!isMaxLevel);
        maxLevel.SetActive(isMaxLevel);

        // These run before the max-level return, so reward and score rows appear at every level;
        // only the bar and next-level reward are skipped.
        RefreshCurrentLevelReward(org);
        RefreshScore();
        if (isMaxLevel)
        {
            return;
        }
        
        {
            var maxLevelPoint = org.NextLevelRequirement.LevelPoints; //该等级最大升级点

            // A requirement of 0 or less draws no bar at all, which also keeps the division below
            // from dividing by zero.
            if (maxLevelPoint > 0)
            {
                var bar = bars.TakeOne(true);
                bar.transform.SetParent(root);
                var actualPoint = org.organizationPorperty.LevelPoints;
                bar.slider.value = actualPoint / maxLevelPoint;
                // A fill of 1 or more means the requirement is met and selects the confirm mark
                // and tween; otherwise the close mark is shown and the tween is put back to its
                // start.
                if (bar.slider.value >= 1)
                {
                    bar.slider.fillColor = ColorPlatteUtil.GlobalTable.KeyColorImage_awesome;
                    bar.Mark.sprite = SpriteTable.GetSprite("confirm_middle");
                    bar.Mark.SetNativeSize();
                    bar.Mark.color = ColorPlatteUtil.GlobalTable.KeyColorImage_good;
                    bar.MarkTween.SetForwardDirectionAndEnabled();
                }
                else
                {
                    bar.slider.fillColor = ColorPlatteUtil.GlobalTable.KeyColorImage_normal;
                    bar.Mark.sprite = SpriteTable.GetSprite("close_middle");
                    bar.Mark.SetNativeSize();
                    bar.Mark.color = ColorPlatteUtil.GlobalTable.KeyColorImage_bad;
                    bar.MarkTween.normalizedTime = 0;
                }

                bar.slider.gameObject.SetActive(true);
                bar.text.text = $"{@actualPoint}/{@maxLevelPoint}";
                bar.icon.sprite = SpriteTable.GetOrganizationPorpertyTypeIcon(OrganizationPorpertyType.LevelPoints升级点);
                bar.SetData(org, OrganizationPorpertyType.LevelPoints升级点);
            }
        }
        // Reached only below max level; at max level nextLevelRewardRoot was already hidden above.
        RefreshNextLevelReward(org);
    }

    /// <summary>
    /// Fills the score list with one row per source: brightness and beauty conditions if the
    /// facility has them, each leader job slot, facility size, then each furniture type worth level
    /// points.
    /// </summary>
    private void RefreshScore()
    {
        if (scores == null)
        {
            return;
        }
        // Opened before the null checks, so it is also disposed on those early returns.
        using var scoreScope = scores.InitVisibleElementByScope();

        if (GenericData == null || GenericData.MapFacility == null)
        {
            return;
        }
        // FirstT takes the first operating condition of that type; a facility without one gets no
        // brightness row.
        if (CollectionUtility.FirstT<BrightnessNeeded>(GenericData.MapFacility.OperatingConditionsInstance) is { } brightnessNeeded)
        {
            var (total, maxLevel, color) = brightnessNeeded.GetScore();
            var cell = scoreScope.TakeOne(true);
            cell.SetData(Framework.I18nMgr.GetText("光照评分"), scoreText: $"+{total}/{maxLevel}", color: color);
        }

        // The text shows the raw total, while the colour comes from the level pair through
        // GetScoreLevelColor.
        if (CollectionUtility.FirstT<BeautifulNeeded>(GenericData.MapFacility.OperatingConditionsInstance) is { } beautifulNeeded)
        {
            var (total, maxTotal, level, maxLevel) = beautifulNeeded.GetScore();
            var cell = scoreScope.TakeOne(true);
            var color = GetScoreLevelColor(level, maxLevel);
            cell.SetData(Framework.I18nMgr.GetText("环境评分"), scoreText: $"+{total}/{maxTotal}", color: color);
        }

        using var _ = CollectionPool.GetCollectionScope<List<JobSlot>>(out var collection);
        GenericData.GetLeaderJobSlots(collection);
        foreach (var jobSlot in collection)
        {
            // Each member adds ScoreProvided unless their WorkStress marks them as crashed;
            // members without WorkStress count as working. Empty seats also keep the score below
            // the maximum. Example: ScoreProvided 2, Capacity 3, two members with one crashed
            // gives +2/6 in the bad colour.
            var maxScore = jobSlot.ScoreProvided * jobSlot.Capacity;
            int score = 0;
            var characterNpcs = jobSlot.GetMembers();
            for (int i = 0; i < characterNpcs.Count; i++)
            {
                var workStress = characterNpcs[i].GetCharacterCustomProperty<WorkStress>(CharacterCustomPropertyType.WorkStress, true);
                if (workStress == null || !workStress.isCrashes)
                {
                    score += jobSlot.ScoreProvided;
                }
            }

            var cell = scoreScope.TakeOne(true);
            var color = score == maxScore ? ColorPlatteUtil.GlobalTable.KeyColor_good : ColorPlatteUtil.GlobalTable.KeyColor_bad;
            cell.SetData(Framework.I18nMgr.GetText("岗位：") + jobSlot.GetJobSlotName(), scoreText: $"+{score}/{maxScore}", color: color);
        }
        
        // The size row is all or nothing: 5 points when the room's occupied count is at least the
        // facility's MinOccupy, otherwise 0. Example: MinOccupy 6 with 5 occupied gives +0/5.
        var facilityArea = GenericData.MapFacility.Room.Occupy.Count;
        var specification = GenericData.MapFacility.Facility.MinOccupy;
        int space = 5;
        {
            var score = 0;
            if (facilityArea >= specification)
            {
                score = space;
            }
            var cell = scoreScope.TakeOne(true);
            var color = score == space ? ColorPlatteUtil.GlobalTable.KeyColor_good : ColorPlatteUtil.GlobalTable.KeyColor_bad;
            
            cell.SetData(
                Framework.I18nMgr.GetText("设施尺寸评分"),
                scoreText: $"+{score}/{space}", color: color);
        }
        
        // shenqi counts instances per furniture type, so duplicates collapse into one row.
        using (var shenqi = CollectionPool.GetCollectionScope<Dictionary<Furniture, int>>())
        {
            foreach (var typeScoreEntry in GenericData.MapFacility.Room.FurnitureInstances)
            {
                shenqi.Collection.TryGetValue(typeScoreEntry.furniture, out int count);
                count += 1;
                shenqi.Collection[typeScoreEntry.furniture] = count;
            }

            if (shenqi.HasItem)
            {
                // Rows are ordered by total contribution, points times count, highest first;
                // zero-point types are skipped only after sorting. Example: a 3-point item placed
                // twice (6) comes before a 5-point item once, shown as +6(x2) then +5.
                foreach (var (furniture, count) in shenqi.Collection.OrderByDescending(t => t.Key.organizationProperty.LevelPoints * t.Value))
                {
                    if (furniture.organizationProperty.LevelPoints == 0)
                    {
                        continue;
                    }
                    var cell = scoreScope.TakeOne(true);
                    var levelPoints = furniture.organizationProperty.LevelPoints * count;
                    var color = ColorPlatteUtil.GlobalTable.KeyColor_good;
                    cell.SetData(furniture.GetFurnitureName(), scoreText: $"+{levelPoints}{(count > 1 ? $"(x{count})" : "")}", color: color);
                }
            }
        }
    }

    /// <summary>
    /// Maps a score level against its maximum to the bad, notgood or good colour. Above 3 levels
    /// only 0 is bad and only reaching the maximum is good. For 1 to 3 levels the table below
    /// applies, and a maxLevel of 0 or less falls to default and is good. Example: level 2 of 3 is
    /// notgood, 3 of 3 is good.
    /// </summary>
    public static Color GetScoreLevelColor(int scoreLevel, int maxLevel)
    {
        if (maxLevel > 3)
        {
            if (scoreLevel==0)
            {
                return ColorPlatteUtil.GlobalTable.KeyColor_bad;
            }

            if(scoreLevel >= maxLevel)
            {
                return ColorPlatteUtil.GlobalTable.KeyColor_good;
            }
            return ColorPlatteUtil.GlobalTable.KeyColor_notgood;
        }
        
        switch (maxLevel)
        {
            case 1:
                return scoreLevel == 0 ? ColorPlatteUtil.GlobalTable.KeyColor_bad : ColorPlatteUtil.GlobalTable.KeyColor_good;
            case 2:
                return scoreLevel switch
                {
                    0 => ColorPlatteUtil.GlobalTable.KeyColor_bad,
                    1 => ColorPlatteUtil.GlobalTable.KeyColor_notgood,
                    _ => ColorPlatteUtil.GlobalTable.KeyColor_good
                };
            case 3:
                return scoreLevel switch
                {
                    0 => ColorPlatteUtil.GlobalTable.KeyColor_bad,
                    1 => ColorPlatteUtil.GlobalTable.KeyColor_notgood,
                    2 => ColorPlatteUtil.GlobalTable.KeyColor_notgood,
                    _ => ColorPlatteUtil.GlobalTable.KeyColor_good
                };
            default:
                return ColorPlatteUtil.GlobalTable.KeyColor_good;
        }
    }

    /// <summary>
    /// Adds one row with the current efficiency when it is above 0; the label prefers the
    /// organization's custom text and falls back to the localized default key.
    /// </summary>
    private void RefreshCurrentLevelReward(Organization org)
    {
        if (currentLevelRewardRoot && currentLevelRewards != null)
        {
            using var scope = currentLevelRewards.InitVisibleElementByScope();

            var point = org.efficiency;
            if (point > 0)
            {
                var cell = scope.TakeOne(true);
                var customI18n = org.CustomEfficiencyI18nText.GetText();
                var i18n = string.IsNullOrEmpty(customI18n)
                    ? Framework.I18nMgr.GetText(nameof(KeyNameValue.key设施当前效率), "设施当前效率")
                    : customI18n;

                cell.SetData($"{i18n}",
                    scoreText: $"{point.PercentNoSignInt()}%", 
                    color: ColorPlatteUtil.GlobalTable.KeyColor_notgood);
            }
        }
    }

    /// <summary>
    /// Shows current efficiencyBuff beside the next level's, using the same label rule as
    /// RefreshCurrentLevelReward; an efficiency of 0 or less hides the section that RefreshUI has
    /// just shown.
    /// </summary>
    private void RefreshNextLevelReward(Organization org)
    {
        if (!nextLevelRewardRoot)
        {
            return;
        }
        if (org.efficiency > 0)
        {
            nextLevelRewardRoot.gameObject.SetActive(true);
            var customI18n = org.CustomEfficiencyI18nText.GetText();
            var i18n = string.IsNullOrEmpty(customI18n)
                ? Framework.I18nMgr.GetText(nameof(KeyNameValue.key设施当前效率), "设施当前效率")
                : customI18n;
            rewardNameText.text = $"{i18n}";
            currentRewardCountText.text = $"{org.efficiencyBuff.PercentNoSignInt()}%";
            nextRewardCountText.text = $"{org.nextLevel.efficiencyBuff.PercentNoSignInt()}%";
        }
        else
        {
            nextLevelRewardRoot.gameObject.SetActive(false);
            return;
        }
    }

    /// <summary>
    /// The two tip-cell factories take the same arguments apart from the parent root.
    /// </summary>
    private ValueElementCell_Tips OnCreateCurrentLevelReward()
    {
        return GetUIDataInstanceComponment<ValueElementCell_Tips>("", UILayer.MiddleUI, currentLevelRewardRoot);
    }

    private ValueElementCell_Tips OnCreateScore()
    {
        return GetUIDataInstanceComponment<ValueElementCell_Tips>("", UILayer.MiddleUI, scoreRoot);
    }

    /// <summary>
    /// The bar component is found among the new instance's children and is later reparented to root
    /// by RefreshUI.
    /// </summary>
    private OrganizationLevelBar OnCreateOrganizationLevelBar()
    {
        return GetUIDataInstance("OrganizationLevelBar", UILayer.MiddleUI, transform)
            .GetComponentInChildren<OrganizationLevelBar>();
    }
}
