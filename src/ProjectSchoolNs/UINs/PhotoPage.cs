/*
 * Shows one graduation photo with a localized title and capture info, putting the album's empty
 * texture in place until the photo texture arrives.
 */
using FrameworkNs;
using ProjectSchoolNs.AlbumNs;
using ProjectSchoolNs.SchoolNs;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace ProjectSchoolNs.UINs
{
    public class PhotoPage : CommonTabPage
    {
        public TextMeshProUGUI title;
        public TextMeshProUGUI info;
        public RawImage textureShower;

        public void SetData(Photo photo)
        {
            title.text = Framework.I18nMgr.GetFormartText("毕业照标题", "{0}第{1}届 毕业留影", Module<SchoolModule>.Instance.SchoolName, photo.Term);
            // The season text comes from the month of the photo's time.
            info.text = Framework.I18nMgr.GetFormartText("photoInfo", "第{0}年{1} 第{2}日 \n 摄于 {3} {4}", photo.Time.Year, TextTable.GetSeasonText(photo.Time.Month), photo.Time.Day, Module<GameModeModule>.Instance.MapConfig.NameI18n.GetText(), Module<SchoolModule>.Instance.SchoolName);
            // The empty texture covers the wait, since ReqPhoto delivers the texture through its
            // callback.
            textureShower.texture = Module<AlbumModule>.Instance.EmptyTexture;
            photo.ReqPhoto(tex =>
            {
                textureShower.texture = tex;
            });
        }
    }
}
