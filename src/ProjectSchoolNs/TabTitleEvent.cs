/*
 * Adds sound, highlight, red-point and tooltip behaviour to a tab title found on the same object.
 * While enabled, it keeps the object registered in SceneObjectLibrary under Alias and subscribes
 * to the red-point node NodeFullName. Counts are shown through redPointDisplayHandler when it is
 * set, or through redPoint otherwise, and the setters re-register when the key changes while
 * enabled. Pointer enter, exit, and click or submit play FMOD events only while the tab is
 * interactable. Opening or pressing the tab can clear its highlight frame and red points.
 */
using ProjectSchoolNs.AudioNs;
using FMODUnity;
using ProjectSchoolNs.HighlightFrameNs;
using ProjectSchoolNs.RedPointNs;
using FrameworkNs;
using UnityEngine;
using UnityEngine.EventSystems;
using FrameworkNs.UINs;

namespace ProjectSchoolNs
{
    /// <summary>
    /// TabTitle事件处理，包括按钮音效、分页名、动态红点等
    /// </summary>
    public class TabTitleEvent : MonoBehaviour, IPointerClickHandler, IPointerEnterHandler, IPointerExitHandler, ISubmitHandler, I_Tipsable, IHighlightFrameTarget
    {
        [SerializeField] string alias;
        [SerializeField] I18nText tipsI18n;

        [SerializeField] bool clickRemoveHighlightFrame = true;
        
        [SerializeField] string nodeFullName;
        public string Alias
        {
            get => alias;
            set
            {
                // Registration exists only while enabled, so when disabled the new alias is just
                // stored and OnEnable registers it later.
                if (isActiveAndEnabled)
                {
                    // 先移除自己（方便修改Alias）
                    SceneObjectLibrary.RemoveAliasEntities(alias, gameObject);
                    // 设置Alias属性
                    alias = value;
                    // 再添加自己
                    SceneObjectLibrary.AddAliasEntities(alias, gameObject);
                }
                else alias = value;
            }
        }
        public string NodeFullName
        {
            get => nodeFullName;
            set
            {
                // Setting the same node does nothing, avoiding a needless unsubscribe and
                // resubscribe.
                if (nodeFullName == value) return;
                if (isActiveAndEnabled)
                {
                    // 先移除自己（方便修改Key）
                    UnRegisterRedPoint();
                    // 设置NodeFullName属性
                    nodeFullName = value;
                    // 再添加自己
                    RegisterRedPoint();
                }
                else nodeFullName = value;
            }
        }
        FrameworkNs.UINs.TabTitle tabTitle;

        [SerializeField] bool clickRemoveRedPoint = false;
        [SerializeField] RedPointView redPoint;
        /// <summary>
        /// When assigned, this handler receives the red-point state instead of redPoint in every
        /// update path.
        /// </summary>
        [SerializeReference] IRedPointDisplayHandler redPointDisplayHandler;
        
        
        [SerializeField] FmodeAudioNameBlock fmodeAudioName;

        [System.Serializable]
        struct FmodeAudioNameBlock
        {
            /// <summary>
            /// FMOD event paths chosen in the inspector for hover enter, hover exit and press.
            /// </summary>
            [SerializeField, EventRef] string enterAudio;
            public string EnterAudio { get => enterAudio; set => enterAudio = value; }

            [SerializeField, EventRef] string exitAudio;
            public string ExitAudio { get => exitAudio; set => exitAudio = value; }

            [SerializeField, EventRef] string clickAudio;
            public string ClickAudio { get => clickAudio; set => clickAudio = value; }
        }

        protected virtual void Awake()
        {
            tabTitle = GetComponent<FrameworkNs.UINs.TabTitle>();
            if (tabTitle != null)
            {
                // Without a TabTitle, none of the audio or clearing logic runs, since OnOpen is
                // never hooked and every pointer handler returns early.
                tabTitle.Events.OnOpened.AddListener(OnOpen);
            }
        }

        /// <summary>
        /// Repeats Press's clearing when the TabTitle reports it opened, without playing the click
        /// sound.
        /// </summary>
        private void OnOpen()
        {
            if (clickRemoveHighlightFrame)
            {
                HighlightUtility.CleanHeightLightFrame(this);
            }
            if(clickRemoveRedPoint)
            {
                Singleton<ProjectSchoolNs.RedPointNs.RedPointManager>.Instance.ClearAllRedPoint(NodeFullName);
            }
        }

        protected virtual void OnEnable()
        {
            SceneObjectLibrary.AddAliasEntities(alias, gameObject);
            RegisterRedPoint();
        }

        protected virtual void OnDisable()
        {
            SceneObjectLibrary.RemoveAliasEntities(alias, gameObject);
            // Unregisters with the same alias and node used at enable, keeping the library entries
            // and red-point listeners balanced.
            UnRegisterRedPoint();
        }

        public void UpdateRedPointNum()
        {
            // Manual refresh for callers; does nothing without a node name.
            if(string.IsNullOrEmpty(nodeFullName))
            {
                return;
            }
            if(redPointDisplayHandler != null)
            {
                redPointDisplayHandler.UpdateState(Singleton<RedPointManager>.Instance.GetRedPointHolder(NodeFullName));
            }
            else
            {
                redPoint.UpdateState(NodeFullName);
            }
        }

        void RegisterRedPoint()
        {
            // With no node, the display is reset: the handler gets null and the default view gets
            // a count of 0.
            if (string.IsNullOrEmpty(nodeFullName))
            {
                if(redPointDisplayHandler != null)
                {
                    redPointDisplayHandler.UpdateState(null);
                } else
                {
                    redPoint.UpdateState(0);
                }
            }
            else
            {
                // AddListener's return value gives the display its initial state, so it is correct
                // before the first change notification.
                if(redPointDisplayHandler != null)
                {
                    redPointDisplayHandler.UpdateState(Singleton<RedPointManager>.Instance.AddListener(NodeFullName, OnPointNumChanged));
                }
                else
                {
                    redPoint.UpdateState(Singleton<RedPointManager>.Instance.AddListener(NodeFullName, OnPointNumChanged));
                }
            }
        }
        void UnRegisterRedPoint()
        {
            if (string.IsNullOrEmpty(nodeFullName))
            {
                return;
            }
            else
            {
                Singleton<RedPointManager>.Instance.RemoveListener(NodeFullName, OnPointNumChanged);
            }
        }

        /// <summary>
        /// Change callback registered in RegisterRedPoint; UnRegisterRedPoint removes the same
        /// delegate when the component is disabled or the node changes.
        /// </summary>
        void OnPointNumChanged(FrameworkNs.RedPointNs.IRedPointHolder node)
        {
            if(redPointDisplayHandler != null)
            {
                redPointDisplayHandler.UpdateState(node);
            } 
            else
            {
                redPoint.UpdateState(node);
            }
        }
        
        #region IPointerEventHandler
        void IPointerEnterHandler.OnPointerEnter(PointerEventData eventData)
        {
            if(tabTitle == null) return;
            if(!tabTitle.IsInteractable()) return;
            // EnterAudio
            Singleton<AudioManager>.Instance.PlayOneShot(fmodeAudioName.EnterAudio);
        }

        void IPointerExitHandler.OnPointerExit(PointerEventData eventData)
        {
            if (tabTitle == null) return;
            if (!tabTitle.IsInteractable()) return;
            // ExitAudio
            Singleton<AudioManager>.Instance.PlayOneShot(fmodeAudioName.ExitAudio);
        }

        void ISubmitHandler.OnSubmit(BaseEventData eventData)
        {
            // Submit from keyboard or controller and pointer click share the same press handling.
            Press();
        }

        void IPointerClickHandler.OnPointerClick(PointerEventData eventData)
        {
            Press();
        }

        void Press()
        {
            if (tabTitle == null) return;
            // Non-interactable tabs get no sound and keep their highlight and red points.
            if (!tabTitle.IsInteractable()) return;
            
            // ClickAudio
            Singleton<AudioManager>.Instance.PlayOneShot(fmodeAudioName.ClickAudio);

            if (clickRemoveHighlightFrame)
            {
                HighlightUtility.CleanHeightLightFrame(this);
            }
            if (clickRemoveRedPoint)
            {
                Singleton<ProjectSchoolNs.RedPointNs.RedPointManager>.Instance.ClearAllRedPoint(NodeFullName);
            }
        }
        #endregion

        #region ITipsable
        /// <summary>
        /// OverrideTips takes precedence over tipsI18n; with neither, no tooltip is offered and
        /// GetTipsData returns null.
        /// </summary>
        public bool Tipsable => !string.IsNullOrEmpty(OverrideTips) || tipsI18n.IsValid;
        public string OverrideTips { get; set; }
        public GameObject GetTipsData()
        {
            if (!string.IsNullOrEmpty(OverrideTips))
                return TipsUtility.GetTextTips(OverrideTips);
            if (tipsI18n.IsValid)
                return TipsUtility.GetTextTips(tipsI18n.GetText());
            return null;
        }

        public void DestoryTipsData(GameObject destoryObject)
        {
            Destroy(destoryObject);
        }
        #endregion
    }
}
