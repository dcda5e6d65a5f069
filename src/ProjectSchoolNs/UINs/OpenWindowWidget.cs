/*
 * Lets an organization show a button that opens a configured UI panel. OpenWindowWidget holds the
 * panel, layer, texts, icon and platform limits. Its GetInspectorWidgetProviders adds a provider
 * that builds an OpenWindowWidgetUI row. Clicking the row's button clears the UI state stack,
 * pushes the panel and raises OnWindowOpen. OnWindowClose is raised when that panel's OnClose
 * fires.
 */
using System;
using Zennerix;
using ProjectSchoolNs.OrganizationalNs;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using static Zennerix.ObjectTable;

namespace ProjectSchoolNs.UINs
{

    public class OpenWindowWidgetUI : MonoBehaviour
    {
        public TextMeshProUGUI title;
        public CommonButton openBTN;

        public Action<UIPanelBase> OnWindowOpen;
        public Action OnWindowClose;

        public void SetData(Organization organization, OpenWindowWidget openWindowWidget)
        {
            openBTN.buttonText.text = openWindowWidget.Buttontext.GetText();
            title.text = openWindowWidget.title.GetText();
            openBTN.buttonIcon.sprite = openWindowWidget.buttonIcon;

            // SetData adds this listener without removing earlier ones, so each call on the same
            // object adds one more.
            openBTN.button.onClick.AddListener(() =>
            {
                var target= GetUIDataInstanceComponment<UIPanelBase>(openWindowWidget.panel,
                    openWindowWidget.layer);
                // All states are popped before pushing, so the opened panel becomes the only state
                // on the stack.
                UI_Main.Instance.PopAllStates();
                UI_Main.Instance.PushState(target);
                OnWindowOpen?.Invoke(target);
                // The close listener is added each time the button opens the panel.
                target.OnClose.AddListener(WindowClose);
            });
        }
        
        void WindowClose()
        {
            OnWindowClose?.Invoke();
        }
    }

    public class OpenWindowWidget : OrganizationWidget
    {
        [UIPrefabAsset(typeof(UIPanelBase))] public string panel;
        public I18nText textInfo;
        public I18nText title;
        public I18nText Buttontext;
        public Sprite buttonIcon;
        public UILayer layer;
        public bool SetAsLastSibling;
        public FrameworkNs.Optional<RuntimePlatform>[] LitmitPlatforms;
        public override void GetInspectorWidgetProviders(
            System.Collections.Generic.List<IInspectorWidgetProvider> inspectorWidgetProviders)
        {
            base.GetInspectorWidgetProviders(inspectorWidgetProviders);
            
            // 平台检查，对开启窗口类型组件生效
            if (LitmitPlatforms != null && LitmitPlatforms.Length > 0)
            {
                bool canShow = false;
                foreach (var platform in LitmitPlatforms)
                {
                    if (platform.Enable && ProjectSchoolNs.UtilitiesNs.PlatformUtil.IsPlatform(platform.Value))
                    {
                        canShow = true;
                        break;
                    }
                }
                // 当前平台不在允许平台列表中
                if (!canShow) return;
            }
            
            inspectorWidgetProviders.Add(new InspectorWidgetProvider<GameObject>(() =>
            {
                var p = GetUIDataInstanceComponment<OpenWindowWidgetUI>("OpenWindowWidgetUI",
                    UILayer.MiddleUI);
                // When SetAsLastSibling is set, the row moves to the end of its parent's children
                // before it is filled in.
                if (SetAsLastSibling) p.transform.SetAsLastSibling();
                p.SetData(organization, this);
                return p.gameObject;
            }));
        }
    }
}
