/*
 * Plays a build effect over several mesh renderers by driving a _Progress shader value on each
 * one. Start gives each renderer its own copy of mat so their values are kept apart, and OnDestroy
 * destroys those copies. After StartBuild, Update advances progress with game time until it
 * reaches 1 and then fires the finish callback.
 */
using System.Collections.Generic;
using FrameworkNs;
using ProjectSchoolNs.TimeNs;
using UnityEngine;

namespace ProjectSchoolNs
{
    /// <summary>
    /// 建设效果
    /// </summary>
    public class OutsideBlockBuildProgress : MonoBehaviour
    {
        public MeshRenderer[] randerers;
        [HideInInspector] public float progress;
        private List<Material> materials = new List<Material>();

        public float Progress
        {
            get { return progress; }
            set
            {
                progress = value;
                Refresh();
            }
        }

        public Material mat;

        void Start()
        {
            for (int i = 0; i < randerers.Length; i++)
            {
                var newMat = new Material(mat);
                materials.Add(newMat);
                randerers[i].sharedMaterial = newMat;
            }
        }

        void OnDestroy()
        {
            for (int i = 0; i < materials.Count; i++)
            {
                if (materials[i])
                {
                    DestroyImmediate(materials[i], true);
                }
            }
        }

        void Refresh()
        {
            for (int i = 0; i < randerers.Length; i++)
            {
                // Each renderer lags by its index share: with 4 renderers and progress 0.5 the
                // values are 1, 0.75, 0.5 and 0.25; at progress 1 all are 1, and at low progress
                // later renderers get negative values.
                var value = 1 - Mathf.Max((float) i / randerers.Length - (progress*2-1), 0);
                randerers[i].sharedMaterial.SetFloat("_Progress", value);
            }
        }

        public System.Action onBuildFinish;

        public bool isBuilding;

        public void StartBuild()
        {
            isBuilding = true;
            Progress = 0;
        }

        void Update()
        {
            if (isBuilding)
            {
                // At 0.05 per unit of game delta time a build takes 20 units of game time; the
                // callback is cleared after firing, so it runs once per StartBuild.
                Progress += Module<TimeModule>.Instance.GameDeltaTime*0.05f;

                if (Progress >= 1)
                {
                    onBuildFinish?.Invoke();
                    isBuilding = false;
                    onBuildFinish = null;
                }
            }
        }
    }
}
