/*
 * Shows one producer module's state: the item in production with a live progress bar and progress
 * text, plus a fixed row of queue slots. SetData binds the module, initialises the current slot
 * and each queue slot with its index, wires the buttons and refreshes the view. UpdateState has to
 * be called again whenever the module's current item or queue changes, while Update polls progress
 * every frame. Clicking the product area toggles a ProductSelectBox popup. The popup's reference
 * is kept here so only one is open at a time, and it is closed when the widget is disabled.
 */
using System;
using FrameworkNs;
using FrameworkNs.EventNs;
using Helpers2;
using JetBrains.Annotations;
using ProjectSchoolNs;
using ProjectSchoolNs.OrganizationalNs;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using TMPro;
using ProjectSchoolNs.UINs;
using XNode;
using UnityExtensions;
using Random = UnityEngine.Random;

namespace Zennerix.OrganizationSystem
{
    public class ProducerWidget : MonoBehaviour, IEventListener
    {
        public Button SelectButton;
        public Button ProgramButton;
        public ProductInQueueUI current;
        public SampleSlider progress;
        public GameObject EmptyBlock;
        public GameObject ProgramBlock;

        public Transform queueRoot;
        public Transform selectBoxPivot;

        private ProductSelectBox selectBox;

        /// <summary>
        /// Returns a real null once the box has been destroyed, because Unity's bool test treats
        /// destroyed objects as false; this way the ?. in OnDisable skips a destroyed box instead
        /// of calling into it.
        /// </summary>
        internal ProductSelectBox SelectBox
        {
            get => selectBox ? selectBox : null;
        }

        private ProductInQueueUI[] queue;
        
        public ProducerModule module { get; private set; }

        public TextMeshProUGUI productTitle;
        public TextMeshProUGUI progressText;

        /// <summary>
        /// SelectButton is returned when it exists and its GameObject is active, otherwise
        /// ProgramButton. ProductSelectBox uses this to ignore clicks on the button when deciding
        /// whether to close.
        /// </summary>
        public Button currentButton => SelectButton?.gameObject.activeSelf ?? false
                ? SelectButton
                : ProgramButton;

        [SerializeField] private GameObject unavailableMask;
        [SerializeField] private TextMeshProUGUI unavailableText;

        void Awake()
        {
            // The slot count is fixed by the children under queueRoot at Awake, so SetData and
            // UpdateState depend on this having run first.
            queue = queueRoot.GetComponentsInChildren<ProductInQueueUI>();
        }

        void Update()
        {
            if (module == null) return;
            
            progress.value = module.proportionalProductProgressDisplay;
            // Example: with a current product whose totalProgress is 120 and a display progress of
            // 30, the text reads 30/120; with no current product the text is cleared.
            if (module.currentProduct != null)
                progressText.text =
                    $"{module.productProgressDisplay}/{module.currentProduct.config.totalProgress}";
            else
                progressText.text = null;
        }

        public void UpdateState()
        {
            productTitle.text = module.currentProduct?.config.titleI18n.GetText() ?? null;
            
            // Only EmptyBlock is checked before both blocks are toggled; the empty block shows
            // when nothing is in production and the program block otherwise.
            if(EmptyBlock)
            {
                EmptyBlock.SetActive(module.currentProduct == null);
                ProgramBlock.SetActive(module.currentProduct != null);
            }

            for (int i = 0; i < queue.Length; i++)
            {
                // Slot i shows the module's queue entry i, read through TryGet rather than an
                // indexer.
                queue[i].SetData(module.queue.TryGet(i));
            }

            current.SetData(module.currentProduct);
        }

        public void SetData(ProducerModule module)
        {
            this.module = module;
            
            // Index -1 marks the in-production slot; queue slots get 0 upward, and this index is
            // what a right-click passes to module.Remove.
            current.Init(this, -1);
            
            for(var i =0;i<queue.Length;i++)
            {
                queue[i].Init(this, i);
            }
            
            // SelectButton may be null and is guarded; ProgramButton is not. Each call adds
            // another ClickProductArea listener.
            SelectButton?.onClick.AddListener(ClickProductArea);
            ProgramButton.onClick.AddListener(ClickProductArea);
            UpdateState();
        }

        public void OpenCandidateWindow()
        {
            if (selectBox) return;
            selectBox = ObjectTable.GetUIDataInstanceComponment<ProductSelectBox>("ProductSelectBoxWithType", UILayer.TopUI, null);
            selectBox.transform.position = selectBoxPivot.position;
            selectBox.SetData(module, this);
        }

        private void ClickProductArea()
        {
            // Clearing the selected object keeps the clicked button from staying selected after
            // the popup toggles.
            EventSystem.current.SetSelectedGameObject(null);
            // A second click on the area closes the open box instead of opening another.
            if (selectBox)
            {
                selectBox.DestoryPanel();
                return;
            }
            
            OpenCandidateWindow();
        }

        void OnDisable()
        {
            SelectBox?.DestoryPanel();
        }

        public void SetUnavailable(string reason)
        {
            unavailableMask.SetActive(true);
            unavailableText.text = reason;
            
            // UpdateState does not hide the mask, and it makes one of these blocks active again if
            // called afterwards.
            ProgramBlock.SetActive(false);
            EmptyBlock.SetActive(false);
        }
    }
}
