/*
 * A tab title that adds an optional label and icon, a red-point display, a hook fired when the
 * tab's page opens, and hover tips. The open hook is stored as a framework callback and attached
 * to Events.OnOpened through the private Invoke method, so replacing the hook never needs a new
 * listener. Tips come from a direct delegate, then a wrapped framework callback set through
 * SetTipsCallback, then localized text. Awake caches the TabTitleEvent component that the
 * TabTitleEvent property returns.
 */
using FrameworkNs.UINs;
using UnityEngine;
using UnityEngine.Events;
using TMPro;
using ProjectSchoolNs.RedPointNs;

namespace ProjectSchoolNs.UINs
{
    public class CTabTitle : TabTitle, I_Tipsable
    {
        [SerializeField] private TMP_Text contentTxt;
        [SerializeField] private UnityEngine.UI.Image iconImg;
        [SerializeField] private I18nText tipsI18n;
        [SerializeField] private RedPointDisplay redPointDisplay;
        [SerializeField] private TabTitleEvent tabTitleEvent;
        private FrameworkNs.ICallback openEventCallback;
        private FrameworkNs.IResultCallback<GameObject> tipsCallback;
        public RedPointDisplay RedPointDisplay => redPointDisplay;
        /// <summary>
        /// Returns the cached component when it is set. Otherwise it calls GetComponent only while
        /// the object is inactive in the hierarchy; while active, it returns the field as it
        /// stands.
        /// </summary>
        public TabTitleEvent TabTitleEvent
        {
            get
            {
                if (tabTitleEvent)
                {
                    return tabTitleEvent;
                }
                if (gameObject.activeInHierarchy)
                {
                    return tabTitleEvent;
                }
                tabTitleEvent = GetComponent<TabTitleEvent>();
                return tabTitleEvent;
            }
        }
        public FrameworkNs.ICallback OpenEventCallback
        {
            get => openEventCallback;
            // Removing before adding keeps a single registration of Invoke however often this is
            // set, and assigning null leaves the listener detached.
            set
            {
                openEventCallback = value;
                Events.OnOpened.RemoveListener(Invoke);
                if (openEventCallback != null)
                {
                    Events.OnOpened.AddListener(Invoke);
                }
            }
        }
        public FrameworkNs.IResultCallback<GameObject> TipsCallback
        {
            get => tipsCallback;
            set => tipsCallback = value;
        }
        public TMP_Text ContentTxt => contentTxt;
        public UnityEngine.UI.Image IconImg => iconImg;
        public I18nText Tips { get => tipsI18n; set => tipsI18n = value; }
        public System.Func<GameObject> OnGetTips { get; set; }
        
        protected override void Awake()
        {
            base.Awake();
            tabTitleEvent = GetComponent<TabTitleEvent>();
        }

        public void SetData(string content)
        {
            if (contentTxt)
            {
                contentTxt.text = content;
                contentTxt.gameObject.SetActive(!string.IsNullOrEmpty(content));
            }
        }

        public void SetData(Sprite icon)
        {
            if (contentTxt)
            {
                contentTxt.gameObject.SetActive(false);
            }
            if (iconImg)
            {
                iconImg.sprite = icon;
                iconImg.gameObject.SetActive(icon);
            }
        }

        public void SetData(string content, Sprite icon)
        {
            if (contentTxt)
            {
                contentTxt.text = content;
                contentTxt.gameObject.SetActive(!string.IsNullOrEmpty(content));
            }
            if (iconImg)
            {
                iconImg.sprite = icon;
                iconImg.gameObject.SetActive(icon);
            }
        }
        
        /// <summary>
        /// Wraps userData with the callback so the open event passes the same userData each time; a
        /// null callback clears the hook and detaches the listener.
        /// </summary>
        public void SetOpenCallback<T>(T userData, System.Action<T> callback)
        {
            if (callback == null)
            {
                OpenEventCallback = null;
                return;
            }
            OpenEventCallback = new FrameworkNs.UserDataCallback<T>(userData, callback);
        }

        public void SetTipsCallback(System.Func<GameObject> callback)
        {
            if (callback == null)
            {
                tipsCallback = null;
                return;
            }
            tipsCallback = new FrameworkNs.ResultCallback<GameObject>(callback);
        }

        /// <summary>
        /// Like the parameterless overload, but param is stored with the callback and handed to it
        /// when tips are requested; a null callback clears tipsCallback.
        /// </summary>
        public void SetTipsCallback<P1>(P1 param, System.Func<P1, GameObject> callback)
        {
            if (callback == null)
            {
                tipsCallback = null;
                return;
            }
            tipsCallback = new FrameworkNs.UserDataResultCallback<P1, GameObject>(param, callback);
        }

        /// <summary>
        /// This is the listener added to Events.OnOpened. It reads openEventCallback at event time,
        /// so the most recently assigned hook is the one that runs.
        /// </summary>
        private void Invoke()
        {
            openEventCallback?.Invoke();
        }

        bool I_Tipsable.Tipsable => OnGetTips != null || tipsCallback != null || tipsI18n.IsValid;
        /// <summary>
        /// OnGetTips wins over tipsCallback, which wins over tipsI18n; the result is null when none
        /// of them is set.
        /// </summary>
        GameObject I_Tipsable.GetTipsData()
        {
            if (OnGetTips != null)
            {
                return OnGetTips();
            }

            if (tipsCallback != null)
            {
                return tipsCallback.Invoke();
            }

            if (tipsI18n.IsValid)
            {
                return TipsUtility.GetTextTips(tipsI18n.GetText());
            }

            return null;
        }
    }
}
