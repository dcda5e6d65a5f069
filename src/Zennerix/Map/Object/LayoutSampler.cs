/*
 * Turns a layout prefab into a list of world-space bounding boxes, each paired with a data value.
 * A layout is laid out on two UI canvases, one for the XZ plane and one for height. SetData clones
 * the layout and moves its first child under the XZ canvas and its second under the Y canvas.
 * GetData then moves the min and max marker transforms under each entry's agents, reads their
 * world positions and builds a Bounds from them. SetData must run before GetData, because GetData
 * reads DataGroup.
 */
using System.Collections.Generic;
using UnityEngine;
using ProjectSchoolNs.WorldNs;

namespace Zennerix.Map.Object
{
    public class LayoutSampler : MonoBehaviour
    {
        public static LayoutSampler globalLayoutSampler;
        
        [SerializeField] Canvas CanvasXZ;
        [SerializeField] Canvas CanvasY;
        [SerializeField] Transform Sampling_Min_XZ;
        [SerializeField] Transform Sampling_Max_XZ;
        [SerializeField] Transform Sampling_Min_Y;
        [SerializeField] Transform Sampling_Max_Y;

        Transform XZGroup;
        Transform YGroup;
        LayoutDataGroup DataGroup;

        void Start()
        {
            // Registers this instance in the static field, then hides the object.
            globalLayoutSampler = this;
            gameObject.SetActive(false);
        }
        
        public void SetData(Transform layout)
        {
            ClearData();
            // The XZ canvas is sized initialSize.x by initialSize.z. The Y canvas is 20 wide and
            // initialSize.y tall.
            var t = layout.GetComponent<LayoutDataGroup>().initialSize;
            CanvasXZ.GetComponent<RectTransform>().sizeDelta = new Vector2(t.x, t.z);
            CanvasY.GetComponent<RectTransform>().sizeDelta = new Vector2(20, t.y);
            // Works on a clone so the prefab passed in is never changed.
            var newLayout = Instantiate(layout);
            DataGroup = newLayout.GetComponent<LayoutDataGroup>();
            // Child 0 is treated as the XZ group and child 1 as the Y group. A layout with fewer
            // than two children makes GetChild throw.
            XZGroup = newLayout.GetChild(0); 
            YGroup = newLayout.GetChild(1);
            XZGroup.SetParent(CanvasXZ.transform, false);
            YGroup.SetParent(CanvasY.transform, false);
        }

        public List<DataBlock<T>> GetData<T>(Vector3 Size)
        {
            // Both canvases are resized to the requested Size before any marker position is read.
            CanvasXZ.GetComponent<RectTransform>().sizeDelta = new Vector2(Size.x, Size.z);
            CanvasY.GetComponent<RectTransform>().sizeDelta = new Vector2(20, Size.y);
            var col = new List<DataBlock<T>>();
            foreach (var item in DataGroup.DataGroup)
            {
                DataBlock<T> t;
                t = new DataBlock<T>();
                // worldPositionStays is false, so each marker keeps its local offset and its world
                // position follows the agent it is attached to.
                Sampling_Min_XZ.SetParent(item.XZAgent, false);
                Sampling_Max_XZ.SetParent(item.XZAgent, false);
                if (item.YAgent != null)
                {
                    Sampling_Min_Y.SetParent(item.YAgent, false);
                    Sampling_Max_Y.SetParent(item.YAgent, false);
                }
                else
                {
                    // With no Y agent, the height range is fixed at world y 0 to 1.
                    Sampling_Min_Y.position = new Vector3(0,0, 0);
                    Sampling_Max_Y.position = new Vector3(0,1, 0);
                }
                // The XZ canvas's vertical coordinate is used as world z.
                Vector3 p1 = new Vector3(Sampling_Min_XZ.position.x, Sampling_Min_Y.position.y, Sampling_Min_XZ.position.y);
                // Bounds takes a size, and the centre is p1 plus half that size.
                Vector3 p2 = new Vector3(Sampling_Max_XZ.position.x, Sampling_Max_Y.position.y, Sampling_Max_XZ.position.y) - p1;
                // For example, a min of (1,0,2) and a max of (3,1,6) give a size of (2,1,4) and a
                // centre of (2,0.5,4).
                t.Bounds = new Bounds(p1 + p2 * 0.5f, p2);
                // The cast fails if an entry's Data is not of type T.
                t.Data =  (T)item.Data;
                col.Add(t);
            }
            // Moves the markers back under their canvases so they are not left inside a layout
            // agent when that layout is destroyed.
            Sampling_Min_XZ.SetParent(CanvasXZ.transform, false);
            Sampling_Max_XZ.SetParent(CanvasXZ.transform, false);
            Sampling_Min_Y.SetParent(CanvasY.transform, false);
            Sampling_Max_Y.SetParent(CanvasY.transform, false);
            return col;
        }

        void ClearData()
        {
            // The root and both groups are destroyed separately because SetData detached the
            // groups from the root.
            if (DataGroup != null) Destroy(DataGroup.gameObject);
            if (XZGroup != null) Destroy(XZGroup.gameObject);
            if (YGroup != null) Destroy(YGroup.gameObject);
        }

        [System.Serializable]
        public struct DataBlock<T>
        {
            public Bounds Bounds;
            public T Data;
        }

    }

}
