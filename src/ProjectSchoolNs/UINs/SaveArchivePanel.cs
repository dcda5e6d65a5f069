/*
 * Dialog that names the current game and saves it to a new archive. Every name change resets the
 * title and button to the save prompt and disables confirm for an empty name. When an existing
 * archive already has that full name, it switches to overwrite wording, with different text for
 * the current archive and for another one. Show fills in the name without raising the change
 * event, then runs the check itself. Confirm saves, invokes OnSaved, pops the panel and shows a
 * success tip.
 */
using FrameworkNs;
using System.Linq;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using UnityExtensions;

namespace ProjectSchoolNs.UINs
{
    public class SaveArchivePanel : UIPanelBase
    {
        [SerializeField]
        private TMP_InputField saveNameInput;

        [SerializeField]
        private TMP_Text titleTxt;

        [SerializeField]
        private TMP_Text confirmTxt;

        [SerializeField]
        private Button confirmBtn;

        public System.Action OnSaved;

        private void Awake()
        {
            saveNameInput.onValueChanged.AddListener(OnSaveNameChanged);
            confirmBtn.onClick.AddListener(OnClickConfirm);
        }

        private void OnSaveNameChanged(string newSaveName)
        {
            // Resetting first keeps overwrite wording from a previous name from carrying over.
            confirmTxt.text = Framework.I18nMgr.GetText("确定");
            titleTxt.text = Framework.I18nMgr.GetText("您确定要保存该存档吗？");
            if (string.IsNullOrEmpty(newSaveName))
            {
                confirmBtn.interactable = false;
            }
            else
            {
                confirmBtn.interactable = true;

                var curArchive = Framework.ArchiveMgr.CurArchive;

                // Takes the first archive whose FullName equals the input exactly, by ordinal
                // string comparison.
                var matchArchive = Framework.ArchiveMgr.ArchiveInfos.FirstOrDefault(tmp => tmp.FullName == newSaveName);

                if (matchArchive != null && curArchive.Info == matchArchive)
                {
                    confirmTxt.text = Framework.I18nMgr.GetText("覆盖");
                    titleTxt.text = Framework.I18nMgr.GetText("您确定要覆盖至当前存档吗？");
                }
                else if (matchArchive != null && curArchive.Info != matchArchive)
                {
                    confirmTxt.text = Framework.I18nMgr.GetText("覆盖");
                    titleTxt.text = Framework.I18nMgr.GetText("注意，有其它的同名存档！您确定要覆盖吗？");
                }
            }
        }

        public void Show(string defaultName)
        {
            // SetTextWithoutNotify skips the listener, so the explicit call below is what checks
            // the default name.
            saveNameInput.SetTextWithoutNotify(defaultName);
            OnSaveNameChanged(defaultName);
        }

        private void OnClickConfirm()
        {
            var saveName = saveNameInput.text;
            // The save always goes through SaveGameToNewArchive, whatever wording was shown;
            // handling of a same-named archive is left to that call.
            Singleton<GameManagerV2>.Instance.SaveGameToNewArchive(saveName);
            // OnSaved runs before PopState, so the owning list can rebuild while this panel is
            // still on the stack.
            OnSaved?.Invoke();
            PopState();
            //创建tips
            Singleton<UIManager>.Instance.ShowTips(Framework.I18nMgr.GetText("存档成功", "存档成功"));
        }
    }
}
