/*
 * Shows the details of one save archive and forwards the player's load, overwrite and delete
 * clicks for it. SetArchive must run first: it stores the archive, reads its detail data and map
 * preview, and fills every text and image. The three Click methods then pass that stored archive
 * to whichever callbacks the owner assigned. Awake keeps the preview image's starting texture as
 * the fallback for archives without a map preview.
 */
using System;
using FrameworkNs;
using FrameworkNs.ArchiveNs;
using Zennerix;
using ProjectSchoolNs.AssetNs;
using static ProjectSchoolNs.SchoolNs.SchoolModule;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using Random = System.Random;

namespace ProjectSchoolNs.UINs
{
    public class ArchiveDetailPanel : MonoBehaviour
    {
        private IArchiveInfo archiveInfo;

        [SerializeField] private TextMeshProUGUI displayTitleText;
        [SerializeField] private TextMeshProUGUI schoolNameText;
        [SerializeField] private Image          schoolLevelBG;
        [SerializeField] private Image          schoolLevelIcon;
        [SerializeField] private TextMeshProUGUI gameTimeText;
        [SerializeField] private TextMeshProUGUI presidentNameText;
        [SerializeField] private TextMeshProUGUI playTimeText;
        [SerializeField] private TextMeshProUGUI moneyText;
        [SerializeField] private TextMeshProUGUI schoolMemberCountText;
        [SerializeField] private TextMeshProUGUI gameLoopSpeedText;
        [SerializeField] private TextMeshProUGUI gameDiffText;

        [SerializeField] private RawImage        iconImage;
        [SerializeField] private RawImage        previewImage;
        [SerializeField] private GameObject      lowVersionGo;

        public Action<IArchiveInfo> OnClickLoad;
        public Action<IArchiveInfo> OnClickOverride;
        public Action<IArchiveInfo> OnClickRemove;

        /// <summary>
        /// Fallback preview captured in Awake from the texture the preview image starts with;
        /// restored whenever an archive has no map preview.
        /// </summary>
        public Texture tempTex;
        private void Awake()
        {
            tempTex = previewImage.texture;
        }

        public void SetArchive(IArchiveInfo archiveInfo)
        {
            this.archiveInfo = archiveInfo;
            var archiveDetailArchiveData = archiveInfo.GetInfoData<ArchiveDetailArchiveData>();
            // mapPreview itself is dereferenced below, so only its texture may be null.
            var mapPreview = archiveInfo.GetInfoData<MapSavePreview>();
            //设置地图预览图
            if (mapPreview.Texture2D != null)
            {
                previewImage.texture = mapPreview.Texture2D;
            }
            else
            {
                previewImage.texture = tempTex;
            }
            
            // Play time arrives as ticks. Hours come from TotalHours truncated, so they keep
            // counting past a day, while minutes is the 0-59 component: 26 h 5 min of ticks gives
            // h=26, m=5.
            var timeSpan = new TimeSpan(archiveDetailArchiveData.PlayTimeTicks);

            var h = (int)timeSpan.TotalHours;
            var m = timeSpan.Minutes;

            displayTitleText.text = archiveInfo.FullName;
            schoolNameText.text = archiveDetailArchiveData.SchoolName;
            

            // SchoolLevel indexes the level table directly to pick the icon sprite.
            schoolLevelIcon.sprite = SpriteTable.GetSprite(ResourcesLoader.schoolLoopConfig.lvTable[
                                                                                                   archiveDetailArchiveData
                                                                                                      .SchoolLevel]
                                                                                              .icon);
            schoolLevelBG.color = ColorPlatteUtil.GetSchoolLevelBgColor(archiveDetailArchiveData.SchoolLevel);

            gameTimeText.text = TextTable.FormatGameDateTimeYMD(new Fenbemex.GameDateTime(archiveDetailArchiveData.TimeTicks));
                
            presidentNameText.text = archiveDetailArchiveData.PresidentName;

            gameLoopSpeedText.text = TextTable.GetGameLoopSpeedTextShot(archiveDetailArchiveData.GameStartParameter.gameLoopSpeed);
            gameDiffText.text      = TextTable.GetGameDifficultyText(archiveDetailArchiveData.GameStartParameter.Preset.GameDifficulty);
            playTimeText.text = Framework.I18nMgr.GetFormartText("时长", "{0}小时{1}分钟", h.ToString(), m.ToString());
            // The amount is rounded to a whole number after the currency sign.
            moneyText.text = "￥" + new decimal(archiveDetailArchiveData.SchoolMoney).ToString("0");

            schoolMemberCountText.text = TextTable.NumberOfPeople(archiveDetailArchiveData.SchoolCharacterCount);

            if (lowVersionGo)
            {
                // Shown when the archive was saved with a lower version than the archive manager's
                // current one.
                lowVersionGo.SetActive(archiveInfo.Version < Framework.ArchiveMgr.Version);
            }
        }

        public void ClickLoad()
        {
            OnClickLoad?.Invoke(archiveInfo);
        }

        public void ClickOverride()
        {
            OnClickOverride?.Invoke(archiveInfo);
            // The success tip is shown after the callback returns, whether or not a callback was
            // assigned.
            Singleton<UIManager>.Instance.ShowTips(Framework.I18nMgr.GetText("存档成功", "存档成功"));
        }

        public void ClickRemove()
        {
            OnClickRemove?.Invoke(archiveInfo);
            // The delete tip appears only when a UIModule instance exists.
            if (Module<UIModule>.Instance != null)
            {
                Singleton<UIManager>.Instance.ShowTips(Framework.I18nMgr.GetText("删除存档成功", "删除存档成功"));
            }
        }
    }
}
