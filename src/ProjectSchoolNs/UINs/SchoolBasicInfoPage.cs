/*
 * Wires the school info page's two buttons: one opens the in-game school settings panel, and the
 * other opens the school music selector. Both buttons are optional and are checked for assignment
 * before use. Awake attaches the click actions once, and OnEnable recomputes each button's state
 * every time the page is shown. Editing is blocked during a disaster, and the music button appears
 * only once the music club is unlocked and becomes clickable only once it is built.
 */
using JetBrains.Annotations;
using Zennerix;
using ProjectSchoolNs.ClubNs.MusicClubNs;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using ProjectSchoolNs.UINs.ListViewNs.VerticalViewNs;
using FrameworkNs;
using FrameworkNs.UINs;
using ProjectSchoolNs.ClubNs;
using ProjectSchoolNs.DisasterNs;
using ProjectSchoolNs.OrganizationalNs;


namespace ProjectSchoolNs.UINs
{
    public class SchoolBasicInfoPage : MonoBehaviour
    {
        [SerializeField] private Button modifySchoolInfoButton;
        [SerializeField] CButton audioButton;

        private void Awake()
        {
            if (modifySchoolInfoButton)
            {
                modifySchoolInfoButton.onClick.AddListener(ModifySchoolInfo);
            }

            if (audioButton)
            {
                // OnClick may be null, so an event is created before the listener is added.
                audioButton.OnClick ??= new SButton.ButtonClickedEvent();
                audioButton.OnClick.AddListener(() =>
                {
                    // All UI states are popped before the music window is pushed.
                    UI_Main.Instance.PopAllStates();
                    var window =ObjectTable.GetUIDataInstanceComponment<SchoolMusicPanel>("SelectSchoolMusicMessageBox", UILayer.TopUI);
                    UI_Main.Instance.PushState(window);
                });
            }
        }

        private void OnEnable()
        {
            if (modifySchoolInfoButton)
            {
                if(FrameworkNs.Module<DisasterModule>.Instance.isInDisaster)
                {
                    // 灾情不可编辑
                    modifySchoolInfoButton.interactable = false;
                    // The tip is set only when a ButtonEvent is present; without one, the button
                    // is simply disabled.
                    if (modifySchoolInfoButton.TryGetComponent(out ButtonEvent btn))
                    {
                        btn.GetTipsObject = () => TipsUtility.GetTextTips(Framework.I18nMgr.GetText("发生灾害时不可编辑"));
                    }
                }
                else
                {  
                    // 否则可以编辑
                    modifySchoolInfoButton.interactable = true;
                    if (modifySchoolInfoButton.TryGetComponent(out ButtonEvent btn))
                    {
                        // Clearing the tip source keeps the disaster tip from lingering after the
                        // disaster ends.
                        btn.GetTipsObject = null;
                    }
                }
            }
        

            if (audioButton)
            {
                // If there is no music club, the button is hidden entirely.
                if (FrameworkNs.Module<ClubModule>.Instance.TryGetClub<MusicClub>(out var musicClub))
                {
                    audioButton.gameObject.SetActive(musicClub.ClubConfig.Unlock);
                    // Any non-interactive tip left from an earlier enable is cleared each time.
                    audioButton.OnNonInteractiveGetTips = null;
                    if (musicClub.ClubConfig.Unlock)
                    {
                        // This path expects a ButtonEvent on the audio button, whereas the modify
                        // button checks for one with TryGetComponent.
                        var btn = audioButton.GetComponent<ButtonEvent>();
                        audioButton.interactable = musicClub.IsBuild;
                        // If the template is not found, the "needs" tip is shown with an empty
                        // facility name.
                        string facilityName = "";
                        if (FrameworkNs.Module<OrganizationModule>.Instance.TryGetOrganizationTemplete(musicClub.ClubConfig.OrgTemplateId,out var o))
                        {
                            facilityName = o.GetOrganizationTemplateName();
                        }

                        if (musicClub.IsBuild)
                        {
                            btn.tipsTextI18n =I18nText.NewRawValue(Framework.I18nMgr.GetText("设置音乐和铃声"));
                        }
                        else
                        {
                            btn.tipsTextI18n =I18nText.NewRawValue(Framework.I18nMgr.GetFormartText("需要:{0}","需要:{0}",facilityName));
                        }
                    }
                }
                else
                {
                    audioButton.gameObject.SetActive(false);
                }
            }
        }

        private void ModifySchoolInfo()
        {
            UI_Main.Instance.schoolConfigPanel.OpenInGame();
        }
    }
}
