/*
 * Builds a tab for each graduation photo when the album panel opens, labeled with the photo's
 * term, and shows the chosen photo on the shared PhotoPage. With no graduation photos the page is
 * hidden and no tab is selected.
 */
using FrameworkNs;
using FrameworkNs.UINs;
using Zennerix;
using ProjectSchoolNs.AlbumNs;
using ProjectSchoolNs.AssetNs;
using TMPro;
using UnityEngine;
using UnityEngine.UI;


namespace ProjectSchoolNs.UINs
{
    public class SchoolAlbum : UIPanelBase
    {
        public RawImage photoshower;
        public PhotoPage page;
        public RectTransform GraduationPhotoButtonRoot;
        public RectTransform OldPhotoButtonRoot;
        public RectTransform ActivityPhotoButtonRoot;
        public TabControl control;
        public override void OpenPanel()
        {
            base.OpenPanel();
            // The tab prefab and icon are loaded once and shared by every button.
            var WikiSubTagV2 = ObjectTable.GetUIPrefab<TabTitle>("WikiSubTagV2");
            var iconSprite = SpriteTable.GetSprite("I_icon_ClimateWendai_00");
            {
                // Old buttons are destroyed first so reopening the panel doesn't add duplicates
                // under this root.
                Helpers.DestroyAllChild(GraduationPhotoButtonRoot);
                if (Module<AlbumModule>.Instance.GraduationPhoto.Count > 0)
                {
                    page.gameObject.SetActive(true);
                    for (var i = 0; i < Module<AlbumModule>.Instance.GraduationPhoto.Count; i++)
                    {
                        var photo = Module<AlbumModule>.Instance.GraduationPhoto[i];
                        var b = Instantiate(WikiSubTagV2, GraduationPhotoButtonRoot);
                        var el = b.transform.Find("IconGroup/Icon").GetComponent<Image>();
                        el.sprite = iconSprite;
                        b.transform.Find("wikiSubTagName").GetComponent<TextMeshProUGUI>().text
                            = Framework.I18nMgr.GetFormartText("第X届", "第{0}届", photo.Term);
                        // photo is declared inside the loop, so each listener keeps its own photo.
                        b.Events.OnOpened.AddListener(() =>
                        {
                            page.SetData(photo);
                        });
                        control.AddTabTitle(b);
                    }
                }
                else
                {
                    page.gameObject.SetActive(false);
                    // Returning here also skips SelectFirstTab.
                    return;
                }
            }
            // Leaves the first tab selected after opening.
            control.SelectFirstTab();
        }
    }
}
