/*
 * Turns furniture object hierarchies into parts, each holding a mesh, a copy of its material and a
 * matrix, and then draws those parts with Graphics.DrawMesh under a placement matrix the caller
 * supplies. CalculateFurnitureDrawConfigs must run first to build an ObjectDrawPartGroup.
 * DrawObjectPartGroup can then be called each frame with a new matrix. The shader replacement
 * config is read once from MapModuleConfig, when FurnitureDrawer's static fields initialize.
 */
using System.Collections.Generic;
using System.Diagnostics;
using FrameworkNs;
using ProjectSchoolNs.WorldNs;
using UnityEngine;
using Debug = UnityEngine.Debug;

public static class FurnitureDrawUtility
{
    public static class FurnitureDrawer
    {
        /// <summary>
        /// 计算家具绘制配置
        /// </summary>
        /// <param name="gameobjects"></param>
        /// <returns></returns>
         public static ObjectDrawPartGroup CalculateFurnitureDrawConfigs(Transform[] gameobjects)
        {
            ObjectDrawPartGroup objectDrawPartGroup = new(true);

            foreach (var i in gameobjects)
            {
                Component component = i;
                component.transform.ResetTRS();

                MeshFilter[] meshFilters = component.GetComponentsInChildren<MeshFilter>();

                for (int index = 0; index < meshFilters.Length; index++)
                {
                    if (meshFilters[index].gameObject.layer == hideDuringBuilding)
                        continue;


                    // Each MeshFilter's renderer is read from the same GameObject as the filter.
                    MeshRenderer meshRend = meshFilters[index].GetComponent<MeshRenderer>();
                    if (meshRend == null)
                        continue;
                    ObjectDrawPart objectPart = new();
                    objectPart.mesh = meshFilters[index].sharedMesh;
                    // Each part gets its own material copy, so the shader replacement and
                    // instancing flag set below do not change the shared material asset.
                    objectPart.mat = new Material(meshRend.sharedMaterial);
                    if (replaceShaderConfig.TryReplaceShader(objectPart.mat.shader, out Shader result))
                        objectPart.mat.shader = result;
                    objectPart.mat.enableInstancing = true;
                    // The matrix is stored as read here and later multiplied on the left by the
                    // caller's placement matrix in DrawObjectPart.
                    objectPart.localMatrix = meshFilters[index].transform.localToWorldMatrix;
                    if (objectPart.mesh == null)
                        continue;
                    objectDrawPartGroup.parts.Add(objectPart);
                }
            }

            return objectDrawPartGroup;
        }
        /// <summary>
        /// 绘制物体部分组
        /// </summary>
        public static void DrawObjectPartGroup(ObjectDrawPartGroup config, Matrix4x4 matrix)
        {
            foreach (var i in config.parts)
                DrawObjectPart(matrix, i);
        }
        public static void DrawObjectPart(Matrix4x4 matrix, ObjectDrawPart objectDrawPart)
        {
            // Only submesh 0 is drawn, so any further submeshes of the mesh are not rendered.
            Graphics.DrawMesh(objectDrawPart.mesh, matrix * objectDrawPart.localMatrix, objectDrawPart.mat, 0);
        }
        public struct ObjectDrawPartGroup
        {
            public List<ObjectDrawPart> parts;
            /// <summary>
            /// Calling this constructor is what allocates parts; a default ObjectDrawPartGroup
            /// leaves the list null, and iterating it in DrawObjectPartGroup would then fail.
            /// </summary>
            public ObjectDrawPartGroup(bool data)
            {
                parts = new List<ObjectDrawPart>();
            }
        }
        public struct ObjectDrawPart
        {
            public Mesh mesh;
            public Matrix4x4 localMatrix;
            public Material mat;
        }

        private static ReplaceShaderConfig replaceShaderConfig = Framework.ConfigMgr.GetConfig<MapModuleConfig>().BuilderReplaceShaderConfig;
    }
    public const int hideDuringBuilding = 27;
}
