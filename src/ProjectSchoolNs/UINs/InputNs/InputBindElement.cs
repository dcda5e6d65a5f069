/*
 * Shows one input action in a key-binding list and reports clicks so a rebind can start. SetData
 * stores the rebind info and callback, sets the label from the config's localized name, and then
 * draws the current binding through Refresh. A click passes this element and its info to the
 * callback. SetWaitInputState(true) shows a waiting label and a hint tip. SetWaitInputState(false)
 * redraws the binding and clears the UI selection.
 */
using FrameworkNs;
using static FrameworkNs.Framework;
using ProjectSchoolNs;
using ProjectSchoolNs.UINs.InputNs;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace ProjectSchoolNs.UINs.InputNs
{
    /// <summary>
    /// 输入按键手册元素
    /// </summary>
    public class InputBindElement : MonoBehaviour
    {
        public delegate void OnRebindAction(InputBindElement inputBindElement,
            InputActionRebindInfo inputActionRebindInfo);

        [SerializeField] private TMP_Text txt;
        [SerializeField] private CButton btn;

        private InputActionRebindInfo inputActionRebindInfo;
        private OnRebindAction onRebindAction;

        private void Awake()
        {
            // Registered once in Awake. Clicks before SetData do nothing because the callback is
            // still null.
            btn.SetCallback(OnClickRebind);
        }

        private void OnClickRebind()
        {
            this.onRebindAction?.Invoke(this, inputActionRebindInfo);
        }

        public void SetData(InputActionRebindInfo inputActionRebindInfo, OnRebindAction onRebindAction)
        {
            this.inputActionRebindInfo = inputActionRebindInfo;
            this.onRebindAction = onRebindAction;

            txt.text = inputActionRebindInfo.InputActionConfig.NameI18n.GetText();
            // Without a callback the button is not interactive, so the element only displays the
            // key.
            btn.interactable = onRebindAction != null;

            Refresh();
        }

        public void SetWaitInputState(bool state)
        {
            if (state)
            {
                this.btn.SetData("...");
                Singleton<UIManager>.Instance.ShowTips(I18nMgr.GetText("点击任意键修改，Esc键取消"));
            }
            else
            {
                Refresh();
                // Deselects the button after the wait ends, so the event system's focus no longer
                // rests on it.
                EventSystem.current.SetSelectedGameObject(null);
            }
        }

        public void Refresh()
        {
            var colors = btn.colors;
            // An unbound action gets the bad key color and a localized white "not configured"
            // label with no icon.
            if (InputUIUtil.IsUnbind(inputActionRebindInfo.InputActionInstance))
            {
                colors.normalColor = ColorPlatteUtil.GlobalTable.KeyColorImage_bad;
                btn.colors = colors;
                btn.SetData(I18nMgr.GetText("<color=white>未配置</color>"), (Sprite)null);
            }
            else
            {
                colors.normalColor = Color.white;
                btn.colors = colors;
                // Display order is the key icon, then the config's emoji text, then the plain
                // display text. The text stays null whenever a sprite is found.
                Sprite sprite = InputUIUtil.GetSprite(inputActionRebindInfo.InputActionConfig,
                    inputActionRebindInfo.InputActionInstance);

                string text = null;
                if (!sprite)
                {
                    text = InputUIUtil.GetEmojiText(inputActionRebindInfo.InputActionConfig,
                        inputActionRebindInfo.InputActionInstance);

                    if (string.IsNullOrEmpty(text))
                        text = InputUIUtil.GetDisplayText(inputActionRebindInfo.InputActionConfig,
                            inputActionRebindInfo.InputActionInstance);
                }

                btn.SetData(text, sprite);
            }
        }
    }
}
