/*
 * Shows a character's discipline in a slider, a percentage label, an icon, a tooltip and trend
 * arrows, but only for students and staff. A data change moves the satisfaction-change
 * subscription from the old character to the new one, and each such event re-runs RefreshUI.
 * RefreshUI caches the character's entity, and both it and the Update poll hand off to
 * RefreshDiscipline. RefreshDiscipline reads the discipline property from that cached entity.
 */
using ProjectSchoolNs.CharacterNs;

using TMPro;
using ProjectSchoolNs.UINs;
using ProjectSchoolNs;
using ProjectSchoolNs.AssetNs;
using UnityEngine;
using UnityEngine.UI;

using UnityExtensions.Tween;
using FrameworkNs;
using Zennerix.CharacterSystem;

public class StudentdisciplineWidget : DataUIBase<Character>
{
    public SampleSlider DisciplineSlider;
    public TextMeshProUGUI SliderValue;
    public Image DisciplineIcon;
    public TipsBlock DisciplineTips;
    public TweenPlayer tween;
    public GameObject setUp; //上升倾向
    public GameObject setDown; //下降倾向

    /// <summary>
    /// Set by RefreshUI and read by every RefreshDiscipline call; while it is null, refreshing does
    /// nothing.
    /// </summary>
    private CharacterEntity curCharacterEntity;

    /// <summary>
    /// The handler is removed before it is added, so setting the same character again never
    /// subscribes RefreshUI twice. Characters with other jobs are never subscribed.
    /// </summary>
    protected override void AfterChangeData(Character newData)
    {
        base.AfterChangeData(newData);
        if (newData?.Job is Student or Staff)//学生或职员
        {
            newData.OnSatisfactionChanged -= RefreshUI;
            newData.OnSatisfactionChanged += RefreshUI;
        }
    }

    protected override void BeforeChangeData(Character oldData)
    {
        base.BeforeChangeData(oldData);
        // Detaching the old character keeps its later events from refreshing this widget after it
        // shows someone else. Removing a handler that was never added, as for non-student
        // characters, has no effect on a C# event.
        if (oldData != null)
        {
            oldData.OnSatisfactionChanged -= RefreshUI;
        }
    }

    protected override void RefreshUI(Character data)
    {
        if (data == null)
        {
            return;
        }
        if (data?.Job is Student or Staff)//学生或职员
        {
            gameObject.SetActive(true);
        }
        else
        {
            // Returning here leaves the cached entity untouched. Update does not run on an
            // inactive GameObject, so polling stops as well.
            gameObject.SetActive(false);
            return;
        }

        // Caching the entity lets the Update poll skip the lookup by id.
        curCharacterEntity = Module<CharacterModule>.Instance.GetCharacterEntity(data.Id);

        RefreshDiscipline();
    }

    void Update()
    {
        try
        {
            // Polls every fifth frame, for example on frames 5, 10 and 15. Any exception is logged
            // instead of leaving Update, and polling resumes on the next qualifying frame.
            if (Time.frameCount % 5 == 0)
            {
                RefreshDiscipline();
            }
        }
        catch (System.Exception e)
        {
            Debug.LogException(e);
        }
    }

    private void RefreshDiscipline()
    {
        // Unity's overloaded bool check is false once the component is destroyed, so an event that
        // arrives late does not touch destroyed UI fields.
        if (!this)
        {
            return;
        }

        if (curCharacterEntity == null)
        {
            return;
        }

        DisciplineProperty discipline = curCharacterEntity.GetCharacterCustomProperty<DisciplineProperty>(
            CharacterCustomPropertyType.DisciplineProperty, true);

        if (discipline == null)
        {
            return;
        }

        DisciplineSlider.value = discipline.Value;
        // Multiplying by 100 and taking the ceiling turns 0.423 into 42.3, then 43, shown as
        // "43%". Any value above zero therefore shows at least 1%.
        SliderValue.text = Mathf.CeilToInt(discipline.Value * 100.0f).ToString("0") + "%";

        // Each stage sets its own fill color, tooltip, icon sprite and tween state. Only VeryBad
        // starts the tween forward. The other four stages disable it and reset normalizedTime to
        // 0, so the animation goes back to its first frame. The Good stage builds its tooltip
        // label from the "学生纪律" key, while the other stages use "纪律".
        switch (discipline.DisciplineStage)
        {
            case DisciplineStageEnum.VeryBad:
                DisciplineSlider.fillColor = ColorPlatteUtil.GlobalTable.KeyColorImage_bad;
                DisciplineTips.OverrideTipsData = Framework.I18nMgr.GetText("纪律", "纪律：") + " <color=#CD1616>" +
                                                  Framework.I18nMgr.GetText("懒散", "懒散") +
                                                  "</color>\n" +
                                                  Framework.I18nMgr.GetText("纪律描述", "当上级管理者的管理状态异常时，纪律会变差。");
                DisciplineIcon.sprite = SpriteTable.GetSprite("I_icon_Discipline_04");
                tween.SetForwardDirectionAndEnabled();
                break;
            case DisciplineStageEnum.Bad:
                DisciplineSlider.fillColor = ColorPlatteUtil.GlobalTable.KeyColorImage_notgood;
                DisciplineTips.OverrideTipsData = Framework.I18nMgr.GetText("纪律", "纪律：") + " <color=#A8661C>" +
                                                  Framework.I18nMgr.GetText("松懈", "松懈") +
                                                  "</color>\n" +
                                                  Framework.I18nMgr.GetText("纪律描述", "当上级管理者的管理状态异常时，纪律会变差。");
                DisciplineIcon.sprite = SpriteTable.GetSprite("I_icon_Discipline_03");
                tween.enabled = false;
                tween.normalizedTime = 0;
                break;
            case DisciplineStageEnum.Normal:
                DisciplineSlider.fillColor = ColorPlatteUtil.GlobalTable.KeyColorImage_normal;
                DisciplineTips.OverrideTipsData = Framework.I18nMgr.GetText("纪律", "纪律：") + " <color=#462E02>" +
                                                  Framework.I18nMgr.GetText("一般", "一般") +
                                                  "</color>\n" +
                                                  Framework.I18nMgr.GetText("纪律描述", "当上级管理者的管理状态异常时，纪律会变差。");
                DisciplineIcon.sprite = SpriteTable.GetSprite("I_icon_Discipline_02");
                tween.enabled = false;
                tween.normalizedTime = 0;
                break;
            case DisciplineStageEnum.Good:
                DisciplineSlider.fillColor = ColorPlatteUtil.GlobalTable.KeyColorImage_good;
                DisciplineTips.OverrideTipsData = Framework.I18nMgr.GetText("学生纪律", "学生纪律：") + " <color=#248C00>" +
                                                  Framework.I18nMgr.GetText("良好", "良好") +
                                                  "</color>\n" +
                                                  Framework.I18nMgr.GetText("纪律描述", "当上级管理者的管理状态异常时，纪律会变差。");
                DisciplineIcon.sprite = SpriteTable.GetSprite("I_icon_Discipline_01");
                tween.enabled = false;
                tween.normalizedTime = 0;
                break;
            case DisciplineStageEnum.VeryGood:
                DisciplineSlider.fillColor = ColorPlatteUtil.GlobalTable.KeyColorImage_awesome;
                DisciplineTips.OverrideTipsData = Framework.I18nMgr.GetText("纪律", "纪律：") + " <color=#148278>" +
                                                  Framework.I18nMgr.GetText("安分", "安分") +
                                                  "</color>\n" +
                                                  Framework.I18nMgr.GetText("纪律描述", "当上级管理者的管理状态异常时，纪律会变差。");
                DisciplineIcon.sprite = SpriteTable.GetSprite("I_icon_Discipline_00");
                tween.enabled = false;
                tween.normalizedTime = 0;
                break;
        }

        // Both arrows stay hidden when the value sits at 0 or 1, or when valueUp is 0. A valueUp
        // of 1 shows the up arrow, and any other nonzero valueUp shows the down arrow.
        if (discipline.Value == 0 || discipline.Value == 1 || discipline.valueUp == 0)
        {
            setUp.SetActive(false);
            setDown.SetActive(false);
        }
        else if (discipline.valueUp == 1)
        {
            setUp.SetActive(true);
            setDown.SetActive(false);
        }
        else
        {
            setUp.SetActive(false);
            setDown.SetActive(true);
        }
    }
}
