/*
 * Places an investment product in the map as a selectable land block: it registers itself by
 * product Id and as a simple collider, shows the model matching the product's level, and spawns a
 * floating title widget. Start does the setup that needs other objects, OnDestroy removes the
 * collider entry, and the level display refreshes whenever the investment module reports a level
 * change for this product. Selection and hover only toggle two outline objects; the drag and debug
 * members do nothing.
 */
using FrameworkNs;
using ProjectSchoolNs.CameraNs;
using ProjectSchoolNs.OtherForcesNs;
using ProjectSchoolNs.UINs;
using ProjectSchoolNs.WorldNs;
using Sirenix.OdinInspector;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using Zennerix;
using UnityExtensions.Tween;
using Object = UnityEngine.Object;

namespace ProjectSchoolNs
{
    public class InvestmentProductBlock : MonoBehaviour, I_FirstCustomInspectorObject, I_Selecteable, I_FollowableTarget
    {
        public BoxCollider boxCollider;
        
        public GameObject SelectBound; 
        public GameObject OverBound;

        public InvestmentProduct investmentProduct;
        public GameObject[] LevelDisplay;

        public InvestmentProductTitle title;
        
        
        public MapLayer SelectedType
        {
            get => MapLayer.Land;
        }

        public Vector3 Wpos; // 世界坐标
        public Vector3 Wsize;
        public Vector3 pos;  // 网格坐标
        public Vector3 size;

        private void Awake()
        {
            if (!investmentProduct)
            {
                return;
            }
            // The table is keyed by product Id, so a second block with the same product replaces
            // the first.
            Module<OtherForcesModule>.Instance.investmentBlocks[investmentProduct.Id] = this;
        }
        private void Start()
        {
            // The collider centre is converted to world space; the size is transformed as a point
            // and the block position subtracted, then both are converted to grid units for the
            // collider bounds.
            Wpos = boxCollider.transform.localToWorldMatrix.MultiplyPoint(boxCollider.center);
            Wsize = boxCollider.transform.localToWorldMatrix.MultiplyPoint(boxCollider.size) - transform.position;
            pos = TiledMapTransfrom.WorldPosToGridPos(Wpos);
            size = TiledMapTransfrom.WorldPosToGridPos(Wsize);
            Module<MapModule>.Instance.MapCollider.AddSimple(this, new Bounds(pos, size));
            //默认关闭选中边框
            SelectBound.gameObject.SetActive( false );
            OverBound.gameObject.SetActive( false );

            Module<InvestmentModule>.Instance.OnLevelChanged += CheckChanged;
            RefreshDisplay();
            
            // Layer 5 is Unity's built-in UI layer.
            SelectBound.layer = 5;
            OverBound.layer = 5;
            
            // The title is created under the facility UI root and bound to this block; its
            // visibility then follows OnEnable and OnDisable.
            title = ObjectTable.GetUIDataInstanceComponment<InvestmentProductTitle>(
                "InvestmentProductTitle",
                 UINs.UILayer.SceneUI,UI_Main.Instance.FacilityUIRoot);
            
            title.SetData( this );
            title.transform.SetParent(UI_Main.Instance.FacilityUIRoot);
            title.gameObject.SetActive(true);
        }

        private void CheckChanged(InvestmentProduct investmentProduct, int level)
        {
            // Events for other products are ignored.
            if (investmentProduct == this.investmentProduct)
            {
                RefreshDisplay();
            }
        }

        private void RefreshDisplay()
        {
            // Only the entry whose index equals CurrentLevel stays active: at level 2 just element
            // 2 shows, and a level outside the array hides them all; null entries are skipped.
            for (int i = 0; i < LevelDisplay.Length; i++)
            {
                if (LevelDisplay[i] != null)
                {
                    LevelDisplay[i].SetActive(false);
                    if (i == investmentProduct.CurrentLevel)
                    {
                        LevelDisplay[i].SetActive(true);
                    }
                }
            }
        }

        [Button("设置等级")]
        public void SetLevel(int level)
        {
            // Delegates to the investment module; the display updates only through the
            // OnLevelChanged handler.
            Module<InvestmentModule>.Instance.SetLevel(investmentProduct, level);
        }

        private void OnDestroy()
        {
            Module<MapModule>.Instance.MapCollider.RemoveSimple(this);
        }

        public void Select()
        {
            //打开选中边框
            SelectBound.gameObject.SetActive( true );
            
        }

        public void DeSelect()
        {
            //关闭选中边框
           SelectBound.gameObject.SetActive( false );
        }

        public void OnOverTarget()
        {
            //打开悬浮边框
            OverBound.gameObject.SetActive( true );
        }

        public void OnLeaveOverTarget()
        {
            //关闭悬浮边框
            OverBound.gameObject.SetActive( false );
        }

        public Vector3 GetPosition()
        {
            // Returns the block position flattened to height 0.
            return transform.position.SetY(0);
        }

        /// <summary>
        /// 镜头会转移至这里
        /// </summary>
        public void Focus(float speed = 0.1f)
        {
            Module<CameraModule>.Instance.MainControl.MoveTo(transform.position.SetY(0), true, 0.1f);
        }

        private void OnEnable()
        {
            // OnEnable can run before Start creates the title, hence the check.
            if (title)
            {
                title.gameObject.SetActive(true);
            }
        }

        private void OnDisable()
        {
            if (title)
            {
                title.gameObject.SetActive(false);
            }
        }

        public void DebugMode(bool mode)
        {
            
        }

        public bool GetDebug()
        {
            return false;
        }

        public bool CanDrag=>false;

        public void BeginDrag(Vector3 screenPos)
        {
            
        }

        public void Draging(Vector3 screenPos)
        {
            
        }

        public void EndDrag(Vector3 screenPos)
        {
            
        }

        public string GetCustomInspectorPath
        {
            get
            {
                // The product names the inspector panel shown for this block.
                return investmentProduct.InspectorUIName;    
            }
        }

        public void SetPanelData(UIPanelBase panel)
        {
            // The cast throws if the panel is of another type; the product fills the panel itself.
            OtherForceInspector forceInspector = (OtherForceInspector)panel;
            investmentProduct.SetInspectorData( panel );
        }
    }
}
