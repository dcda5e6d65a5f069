/*
 * Shows the school badge on a mesh that turns with the wind. RefreshIcon replaces the renderer's
 * material with a fresh copy of the badge's mesh material plus this component's override values.
 * It runs once loading completes and again on every badge change. Update eases the object's right
 * axis toward the weather module's wind direction. OnDestroy frees the copy and drops the badge
 * subscription.
 */
using FrameworkNs;
using ProjectSchoolNs.EnvironmentNs;
using ProjectSchoolNs.SchoolNs;
using UnityEngine;

namespace ProjectSchoolNs
{
    public class SchoolIconMesh: MonoBehaviour
    {
        public MeshRenderer renderer;
        Material material;
        public float RotateSpeed = 0.1f;
        public Color overrideFlagColor;
        public Vector4 overrideOffsetAndSize;
        public Vector4 overrideWind;
        public bool useoverrideFlagColor;
        public float overrideG;
        public float overrideWindMul;
        private void Start()
        {
            Module<SchoolModule>.Instance.OnSchoolBadgeChanged+= RefreshIcon;
            Singleton<GameLoadingManager>.Instance.LoadCompletedInvoke(RefreshIcon);
        }

        void OnDestroy()
        {
            if (material)
            {
                GameObject.DestroyImmediate(material, true);
            }
            Module<SchoolModule>.Instance.OnSchoolBadgeChanged-= RefreshIcon;
        }
        void RefreshIcon()
        {
            // The previous copy is destroyed first, so each refresh leaves exactly one material
            // owned by this component.
            if (material)
            {
                GameObject.DestroyImmediate(material, true);
            }
            material = new Material(Module<SchoolModule>.Instance.SchoolBadgeData.MeshMaterial);
            // Only the flag colour is optional. Offset, wind, _G and wind multiplier are always
            // written from the override fields.
            if (useoverrideFlagColor)
            {
                material.SetColor("_FlagColor",overrideFlagColor);
            }

            material.SetVector("_OffsetAndSize",overrideOffsetAndSize);
            material.SetVector("WindDir",overrideWind);
            material.SetFloat("_G",overrideG);
            material.SetFloat("_WindIntensityMul",overrideWindMul);
            renderer.sharedMaterial = material;

        }

        private void Update()
        {
            // The 2D wind (x, y) becomes the ground-plane direction (x, 0, y). With RotateSpeed
            // 0.1 at 60 fps, each frame moves about 0.0017 of the way, so the turn is gradual.
            transform.right = Vector3.Lerp(transform    .right, new Vector3(Module<TennkiModule>.Instance.WindDir.x, 0, Module<TennkiModule>.Instance.WindDir.y), RotateSpeed*Time.deltaTime);
        }
    }
}
