/*
 * Keeps instances registered until they are removed and feeds them to the per-frame
 * GPUInstanceDrawerGroup. Drawers are shared per (controlID, materialID) in DrawerDic, and each
 * sorts its objects into five buckets by the k of their instance data. A hidden Pump object,
 * created with the first drawer while playing and kept across scene loads, calls Submit from its
 * Update. Submit converts every kept object again each frame and hands it to the matching group.
 */
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// 常驻的 GPU 实例绘制：实例加入后一直保留到 RemoveFromRenderer，按三角形数放进 128~2048 五个档位。
/// 每帧把保留的实例交给同一 (ControlID, materialID) 的 GPUInstanceDrawerGroup 绘制
/// （它的列表绘制后即清空，所以要每帧重填）
/// </summary>
public class GPUInstanceDrawerGroupV3
{
    public class Bucket
    {
        public readonly List<GPUInstancingObject> objects = new List<GPUInstancingObject>();
    }

    /// <summary>
    /// 每帧在绘制前（LateUpdate 之前）提交所有实例
    /// </summary>
    private class Pump : MonoBehaviour
    {
        private void Update()
        {
            Submit();
        }
    }

    public static readonly Dictionary<GPUInstanceDrawerGroup.InternalKey, GPUInstanceDrawerGroupV3> DrawerDic = new Dictionary<GPUInstanceDrawerGroup.InternalKey, GPUInstanceDrawerGroupV3>();

    private static Pump pump;

    public readonly Bucket Drawer128 = new Bucket();
    public readonly Bucket Drawer256 = new Bucket();
    public readonly Bucket Drawer512 = new Bucket();
    public readonly Bucket Drawer1024 = new Bucket();
    public readonly Bucket Drawer2048 = new Bucket();

    /// <summary>
    /// 是否按高度剔除（楼层隐藏时不画上层）
    /// </summary>
    public bool CullY = true;

    private readonly int controlID;
    private readonly int materialID;

    private GPUInstanceDrawerGroupV3(int controlID, int materialID)
    {
        this.controlID = controlID;
        this.materialID = materialID;
    }

    public static GPUInstanceDrawerGroupV3 GetDrawer(int controlID = 0, int materialID = 0)
    {
        var key = new GPUInstanceDrawerGroup.InternalKey(controlID, materialID);
        if (!DrawerDic.TryGetValue(key, out var drawer))
        {
            drawer = new GPUInstanceDrawerGroupV3(controlID, materialID);
            DrawerDic[key] = drawer;
        }
        // The pump is made only in play mode. The check is also true once the pump object has been
        // destroyed, so a new one is made then.
        if (!pump && Application.isPlaying)
        {
            var go = new GameObject("GPUInstanceDrawerGroupV3");
            Object.DontDestroyOnLoad(go);
            pump = go.AddComponent<Pump>();
        }
        return drawer;
    }

    /// <summary>
    /// drawer 为 null 时按实例的 ControlID 和 materialID 取绘制组。已加入的实例先从原列表移除
    /// </summary>
    public static void AddInstanceObject(GPUInstancingObject obj, GPUInstanceDrawerGroupV3 drawer = null)
    {
        // Null objects, a disabled drawer and negative ControlID values are ignored, and the
        // object is left where it was.
        if (obj == null || GPUInstanceDrawer.disableDrawer || obj.ControlID < 0)
        {
            return;
        }
        drawer ??= GetDrawer(obj.ControlID, obj.materialID);
        // Called before adding, so re-adding an object moves it instead of listing it twice.
        obj.RemoveFromRenderer();
        var list = drawer.GetBucket(obj.ToInstanceObject().k).objects;
        list.Add(obj);
        // renderList records the list that now holds the object; ClearDrawer resets it to null.
        obj.renderList = list;
    }

    private Bucket GetBucket(int k)
    {
        // Upper bounds are inclusive: k = 128 goes to Drawer128, k = 300 to Drawer512, and
        // anything above 1024, however large, to Drawer2048.
        switch (k)
        {
            case <= 128:
                return Drawer128;
            case <= 256:
                return Drawer256;
            case <= 512:
                return Drawer512;
            case <= 1024:
                return Drawer1024;
            default:
                return Drawer2048;
        }
    }

    private IEnumerable<Bucket> Buckets()
    {
        yield return Drawer128;
        yield return Drawer256;
        yield return Drawer512;
        yield return Drawer1024;
        yield return Drawer2048;
    }

    /// <summary>
    /// 移除所有实例（切换存档时）
    /// </summary>
    public static void ClearDrawer()
    {
        // Empties the buckets but keeps every drawer in DrawerDic, so drawers obtained earlier
        // stay usable.
        foreach (var drawer in DrawerDic.Values)
        {
            foreach (var bucket in drawer.Buckets())
            {
                foreach (var instancingObject in bucket.objects)
                {
                    instancingObject.renderList = null;
                }
                bucket.objects.Clear();
            }
        }
    }

    private static void Submit()
    {
        foreach (var drawer in DrawerDic.Values)
        {
            var group = GPUInstanceDrawerGroup.GetDrawer(drawer.controlID, drawer.materialID);
            // When there is no group for these ids, the drawer's objects are skipped this frame
            // but kept for later frames.
            if (group == null)
            {
                continue;
            }
            foreach (var bucket in drawer.Buckets())
            {
                foreach (var instancingObject in bucket.objects)
                {
                    GPUInstanceDrawerGroup.AddInstanceObject(instancingObject.ToInstanceObject(), group);
                }
            }
        }
    }

    /// <summary>
    /// 立即绘制一次，不等本帧的 LateUpdate（如截图前）
    /// </summary>
    public static void ForceDraw()
    {
        // Submits first so that the immediate draw includes every kept instance.
        Submit();
        GPUInstanceDrawerGroup.ForceDraw();
    }
}
