/*
 * Places a student source in the world. On Start it turns its box collider into grid-space bounds,
 * registers itself with the map collider, initializes the source with itself as owner, and creates
 * a floating title under the facility UI root. After that it refreshes the title every frame and
 * shows or hides it along with its own enable state. It toggles hover and selection outlines for
 * the selection system and fills the student-source inspector panel with its source.
 */
using Cinemachine;
using FrameworkNs;
using ProjectSchoolNs.CameraNs;
using ProjectSchoolNs.UINs;
using ProjectSchoolNs.WorldNs;
using UnityEngine;

namespace ProjectSchoolNs
{
    public class OutsideStudentSource : MonoBehaviour, I_StudentSourceOwner, I_FirstCustomInspectorObject, I_CustomInspectorObject, WorldNs.I_Selecteable, I_SelectableOctreeAgent
    {
        public BoxCollider boxCollider;
        public GameObject SelectBound;
        public GameObject OverBound;
        public StudentSourceInstance source;
        public float titleDeltaHeight = -2;

        StudentSourceTitle Title;



        Vector3 Wpos;//GameWorld下的坐标
        Vector3 Wsize;//GameWorld下的大小
        Vector3 pos;//Grid下的坐标
        Vector3 size;//Grid下的大小
        Bounds bounds;
        public Bounds Bounds { get => bounds; }

        private void Start()
        {
            // Wsize transforms the size as if it were a point and subtracts this object's
            // position. With the collider on this transform the translation cancels and only
            // rotation and scale apply: scale 2 and size (1,1,1) give (2,2,2).
            Wpos = boxCollider.transform.localToWorldMatrix.MultiplyPoint(boxCollider.center);
            Wsize = boxCollider.transform.localToWorldMatrix.MultiplyPoint(boxCollider.size) - transform.position;
            pos = TiledMapTransfrom.WorldPosToGridPos(Wpos);
            size = TiledMapTransfrom.WorldPosToGridPos(Wsize);

            // The same grid-space bounds back the public Bounds property and the map-collider
            // registration.
            bounds = new Bounds(pos, size);

            Module<MapModule>.Instance.MapCollider.AddSimple(this, new Bounds(pos, size));


            source.Init(this);

            // The title is created only once and is parented to the UI root without keeping its
            // world position.
            if (Title == null)
            {
                Title = Zennerix.ObjectTable.GetUIDataInstance("StudentSourceTitle", UILayer.MiddleUI)
                    .GetComponent<StudentSourceTitle>();
                Title.transform.SetParent(UI_Main.Instance.FacilityUIRoot, false);
            }

            Title.SetData(this);

            

        }

        private void Update()
        {
            if (Title)
            {
                Title.UpdateTitle();
            }
        }

        /// <summary>
        /// On the first enable this runs before Start, while Title is still null, so the title
        /// first appears through Start.
        /// </summary>
        private void OnEnable()
        {
            if (Title)
            {
                Title.gameObject.SetActive(true);
            }
        }

        private void OnDisable()
        {
            if (Title)
            {
                Title.gameObject.SetActive(false);
            }
        }

        #region 实例交互

        /// <summary>
        /// Selectable only while active in the hierarchy.
        /// </summary>
        bool I_Selecteable.canSelect => gameObject.activeInHierarchy;
        void I_Selecteable.Select()
        {
            SelectBound.SetActive(true);
        }
        void I_Selecteable.DeSelect()
        {
            SelectBound.SetActive(false);
        }
        /// <summary>
        /// The camera targets this object's position with y set to 0, using a fixed 0.1 rather than
        /// the speed argument.
        /// </summary>
        void I_Selecteable.Focus(float speed = .1f)
        {
            Module<CameraModule>.Instance.MainControl.MoveTo(transform.position.SetY(0), true, 0.1f);
        }
        MapLayer I_Selecteable.SelectedType => MapLayer.Land;
        void I_Selecteable.OnOverTarget()
        {
            OverBound.SetActive(true);
        }
        void I_Selecteable.OnLeaveOverTarget()
        {
            OverBound.SetActive(false);
        }
        #endregion

        #region 自定义显示信息
        string I_CustomInspectorObject.GetCustomInspectorPath => "StudentSourceInspector";
        StudentSourceInstance I_StudentSourceOwner.studentSource => source;
        /// <summary>
        /// The panel is cast to the inspector type named by GetCustomInspectorPath; any other panel
        /// type makes the cast null.
        /// </summary>
        void I_CustomInspectorObject.SetPanelData(UIPanelBase panel)
        {
            var uiPanel = panel as StudentSourceInspector;
            uiPanel.SetData(source);
        }
        #endregion
    }
}
