/*
 * Component that renders one ProceduralGraph, either as a mesh drawn each frame or as GPU
 * instances handed to GPUInstanceDrawerGroupV3. Mesh mode regenerates into mesh and draws each
 * submesh with its material in Update. Instance mode removes the previous set, regenerates
 * instanceData, moves each instance into world space with this transform and registers it.
 * Instance rebuilds can run at once or be merged into one next-frame call, and the component also
 * runs in edit mode.
 */
using FrameworkNs;
using Zennerix.Common;
using ProjectSchoolNs.CameraNs;
using UnityEngine;
using ProjectSchoolNs.WorldNs;
using Sirenix.OdinInspector;
using Unity.Mathematics;


namespace Zennerix.Procedural
{
    [ExecuteInEditMode]
    public class ProceduralRenderer : SerializedMonoBehaviour
    {
        public ProceduralGraph asset;

        public void SetProceduralGraph(ProceduralGraph asset)
        {
            this.asset = asset;
            // Materials already set on the component are kept; the graph's list is only a
            // fallback.
            if (materials == null)
            {
                if (this.asset.materials != null)
                {
                    materials = this.asset.materials;
                }
            }
        }

        public Mesh mesh;
        public Material[] materials;

        public bool autoUpdateMesh;

        public DynamicPorperty porperty;

        public float CullY;

        public bool drawDebugData;

        public InstanceData instanceData = new InstanceData();

        private void Awake()
        {
            if (porperty == null)
                porperty = new DynamicPorperty();
            mesh = new Mesh();
        }

        private void OnDestroy()
        {
            if (mesh)
                DestroyImmediate(mesh, true);
            mesh = null;
        }

        /// <summary>
        /// Instance graphs always rebuild on enable; mesh graphs rebuild only if the mesh is
        /// missing or has no vertices.
        /// </summary>
        private void OnEnable()
        {
            if (asset != null && asset.type == ProceduralGraph.ProceduralType.gpuinstance)
            {
                UpdateInstance();
            }
            else if (!mesh || mesh.vertexCount == 0)
            {
                UpdateMesh();
            }
        }

        private void OnDisable()
        {
            // Instances are unregistered on disable so the drawer no longer draws them.
            foreach (var item in instanceData.InstanceObjects)
            {
                item.RemoveFromRenderer();
            }
            instanceData.InstanceObjects.Clear();
        }

        public void UpdateMesh()
        {
            if (asset == null)
                return;
            if (materials == null)
            {
                if (asset.materials != null)
                {
                    materials = asset.materials;
                }
            }

            if (mesh == null)
                mesh = new Mesh();
            var oldMesh = mesh;
            mesh = asset.Generate(mesh, porperty);
            // Generate returns a new copy when it produces output, so the old mesh is destroyed
            // here.
            if (oldMesh != mesh && oldMesh)
            {
                DestroyImmediate(oldMesh, true);
            }
        }

        public void UpdateInstance(bool immediate = true)
        {
            if (asset == null)
                return;
            if (immediate)
            {
                UpdateInstanceImmediately();
                return;
            }

            // Deferred calls are merged: a timer is scheduled only when none is pending, so
            // several calls in one frame rebuild once.
            if (updateTimerId == 0)
            {
                updateTimerId = TimerManager.Instance.AddNextFrameCall(UpdateInstanceImmediately, TimerScope.Proper);
            }
        }

        private int updateTimerId;

        private void UpdateInstanceImmediately()
        {
            TimerManager.Instance.TryRemoveTimer(ref updateTimerId);
            // The deferred call may run after this component was destroyed, which Unity's null
            // check catches.
            if (!this)
                return;
            if (!transform)
                return;
            Matrix4x4 matrix = transform.localToWorldMatrix;

            UpdateInstanceActually(matrix);
        }

        private void UpdateInstanceActually(Matrix4x4 matrix)
        {
            foreach (var item in instanceData.InstanceObjects)
            {
                item.RemoveFromRenderer();
            }


            instanceData.InstanceObjects.Clear();
            instanceData.bounds.Clear();
            asset.GenerateInstance(instanceData, porperty);
            for (int i = 0; i < instanceData.InstanceObjects.Count; i++)
            {
                var data = instanceData.InstanceObjects[i];

                // w holds the instance scale; xyz is moved to world space and w is multiplied by
                // the x lossy scale, e.g. scale 1 under a transform at x scale 2 becomes 2.
                float scale = data.PosCfg.w;
                data.PosCfg = matrix.MultiplyPoint(data.PosCfg);
                // The world rotation is this transform's rotation applied to the instance's own
                // Euler rotation.
                var qua = matrix.rotation * Quaternion.Euler(data.rotCfg.ToVector3());
                data.rotCfg = qua.eulerAngles;
                data.PosCfg.w = matrix.lossyScale.x * scale;
                GPUInstanceDrawerGroupV3.AddInstanceObject(data);
            }

            for (int i = 0; i < instanceData.bounds.Count; i++)
            {
                instanceData.bounds[i] = (matrix.MultiplyPoint(instanceData.bounds[i].Item1),
                    instanceData.bounds[i].Item2);
            }
        }

        private void Update()
        {
            // Nothing updates or draws until the current camera control has a camera.
            if (!Module<CameraModule>.Instance?.CurrentControl?.Camera)
                return;
            if (autoUpdateMesh)
            {
                switch (asset.type)
                {
                    case ProceduralGraph.ProceduralType.mesh:
                        UpdateMesh();
                        break;
                    case ProceduralGraph.ProceduralType.gpuinstance:
                        UpdateInstance();
                        break;
                    case ProceduralGraph.ProceduralType.error:
                    default:
                        break;
                }
            }


            switch (asset.type)
            {
                case ProceduralGraph.ProceduralType.mesh:
                    if (materials != null)
                    {
                        // Draws min(subMeshCount, materials.Length) submeshes, e.g. 3 submeshes
                        // with 2 materials draw 2.
                        for (int i = 0; i < Mathf.Min(mesh.subMeshCount, materials.Length); i++)
                        {
                            UnityEngine.Graphics.DrawMesh(mesh, transform.localToWorldMatrix, materials[i], 0, null, i);
                        }
                    }


                    break;

                // Instances were registered with the instancing drawer on rebuild, so nothing is
                // drawn here.
                case ProceduralGraph.ProceduralType.gpuinstance:


                    break;
                case ProceduralGraph.ProceduralType.error:
                default:
                    break;
            }
        }
    }
}
