/*
 * Flattens a set of meshes into one vertex list with one record per triangle corner, and gives
 * each mesh a named half-open range of that list. GenMeshTexRuntime, or GenPart through
 * GenMeshTex, gathers the meshes from the chosen source. It writes the records into geoVertexData,
 * stores the parts sorted by name, rebuilds the name lookup and increments version.
 * GEOPartSelecterV2 keeps a config reference with a start name and an optional end name. It
 * resolves them to a range through TryGetGEOPart and resolves again only when the config's version
 * has changed since its last read. InitMat replaces the instance materials with fresh copies of
 * baseMat.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using UnityEngine;
using UnityExtensions;
using Debug = UnityEngine.Debug;

namespace ProjectSchoolNs.GPUInstanceNs
{
    [CreateAssetMenu(menuName = "DataTable/GeoRender/GeoGroupConfig")]
    public class GeoGroupConfig : ScriptableObject
    {
        /// <summary>
        /// Copied into the ControlID of every part a selector resolves from this config. A selector
        /// with no config reports -1 instead.
        /// </summary>
        public int ControlID = 0;
        [Layer()]public int layer;
        public bool EnableCustomBuffer2 = false;
        public bool EnableCustomBuffer3 = false;
        public bool EnableCustomBuffer4 = false;
        public bool EnableGPUCulling = false;
        /// <summary>
        /// Picks which inspector field the generation methods read meshes from.
        /// </summary>
        enum MeshScourcesType
        {
            meshList,       //生成模型时选择
            ObjectRoot,     //生成模型是在场景中给出个物体上手动选择
            ObjectRootGroup, //生成模型是在场景中给出个物体上手动多选,
            FolderPath //从文件夹里生成模型 只能在编辑器下操作
        }
        /// <summary>
        /// Selects between MeshList, MeshListRoot and MeshListRoots in both generation methods.
        /// </summary>
        [SerializeField] private MeshScourcesType meshScourcesType;
        public GameObject MeshListRoot;
        public GameObject[] MeshListRoots;
        public string Path;
        public Material[] baseMat;
        public Mesh[] MeshList = new Mesh[0];
        /// <summary>
        /// Multiplies positions only; normals are copied unscaled. With Scale 2, a vertex at
        /// (1,0,0) is stored as (2,0,0,0).
        /// </summary>
        public float Scale = 1;
        public int texSize = 1024;

        /// <summary>
        /// Not serialized, so it is empty after the asset loads and TryGetGEOPart builds it on
        /// first use.
        /// </summary>
        private Dictionary<string, GEOPartV2> partDict = new Dictionary<string, GEOPartV2>();

        /// <summary>
        /// After a generation this always holds a "None" entry plus one entry per distinctly named
        /// mesh, ordered by name.
        /// </summary>
        [SerializeField] private List<GEOPartV2> geoParts;

        public Material[] material;
        public List<GEOPartV2> GEOParts => geoParts;

        public GeoVertexConfig geoVertexData;

        /// <summary>
        /// Incremented at the end of each generation. Selectors compare it with their cached copy
        /// to decide whether to resolve again.
        /// </summary>
        public int version = 0;

        /// <summary>
        /// Rebuilds the lookup from geoParts. A missing or empty list still yields a single "None"
        /// entry, so the dictionary is never left empty.
        /// </summary>
        private void InitPartDict()
        {
            partDict.Clear();
            if (geoParts == null)
            {
                partDict.Add("None",new GEOPartV2(){Name = "None"});
                return;
            }
            for (int i = 0; i < geoParts.Count; i++)
            {
                // Indexer assignment lets a repeated name keep the last entry instead of throwing.
                partDict[geoParts[i].Name] = geoParts[i];
            }
            if (partDict.Count <= 0)
            {
                partDict.Add("None",new GEOPartV2(){Name = "None"});
            }
        }
        
        /// <summary>
        /// Because InitPartDict always leaves at least one entry, the lazy build runs once. Later
        /// rebuilds come only from the generation methods.
        /// </summary>
        public bool TryGetGEOPart(string name,out GEOPartV2 geoPart)
        {
            if (partDict.Count <= 0)
            {
                InitPartDict();
            }
            return partDict.TryGetValue(name, out geoPart);
        }


        public void GenPart()
        {
            GenMeshTex();
        }

        public void InitMat(bool force = false)
        {
            // Skips the rebuild when not forced, the copies match baseMat in count, there is at
            // least one, and the first one still exists.
            if (!force && material != null && material.Length == baseMat.Length && material.Length > 0 && material[0])
            {
                return;
            }
            if (material != null)
            {
                for (int i = 0; i < material.Length; i++)
                {
                    if (material[i])
                    {
                        // The true argument also allows destroying material assets, not only scene
                        // objects.
                        DestroyImmediate(material[i],true);
                    }
                }
            }
            var list = new  Material[baseMat.Length];
            material = list;
            for (int i = 0; i < baseMat.Length; i++)
            {
                // Each copy is a new Material built from its base, so edits to it do not change
                // baseMat.
                list[i] = new Material(baseMat[i]);
                list[i].name = "material_" + i;
                // Each new copy is registered with the global dynamic asset provider; GenMeshTex
                // does not do this.
                FrameworkNs.Singleton<ProjectSchoolNs.DynamicAssetNs.DynamicAssetManager>.Instance.GlobalDynamicAssetProvider.Register(list[i]);
            }
        }

        /// <summary>
        /// Does the same geometry work as GenMeshTex but leaves the materials untouched.
        /// </summary>
        public void GenMeshTexRuntime()
        {
            List<GEOVertexData> vertexData = new List<GEOVertexData>();
            // This local dictionary hides the field. The field is refreshed only by the
            // InitPartDict call at the end.
            Dictionary<string, GEOPartV2> partDict = new Dictionary<string, GEOPartV2>();
            GEOPartV2 nonePart = new GEOPartV2() {
                    Name = "None",
                   };
            // "None" goes in first, so a mesh that is itself named "None" is stored as "None_R".
            partDict[nonePart.Name] = nonePart;
            var data = geoVertexData;
            if (data == null)
            {
               // With no vertex config assigned, a new in-memory instance is created and kept.
               data = ScriptableObject.CreateInstance<GeoVertexConfig>();
                data.name = "vertexData";
                geoVertexData = data;
            }

            // Running index into vertexData, shared by all meshes, so each part continues where
            // the previous one ended.
            int startIndex = 0;
            List<Mesh> meshes = new List<Mesh>();
            switch (meshScourcesType)
            {
                case MeshScourcesType.meshList:
                    meshes = new List<Mesh>(MeshList);
                    break;
                case MeshScourcesType.ObjectRoot:
                    var meFilters = MeshListRoot.GetComponentsInChildren<MeshFilter>();
                    foreach (var item in meFilters)
                    {
                        if (item.sharedMesh != null)
                        {
                            meshes.Add(item.sharedMesh);
                        }
                    }
                    break;
                case MeshScourcesType.ObjectRootGroup:
                    foreach (var g in MeshListRoots)
                    {
                        var meFiltersArray = g.GetComponentsInChildren<MeshFilter>();
                        foreach (var item in meFiltersArray)
                        {
                            if (item.sharedMesh != null)
                            {
                                meshes.Add(item.sharedMesh);
                            }
                        }
                    }
                    break;
                case MeshScourcesType.FolderPath:

                    break;

            }
            foreach (var mesh in meshes)
            {
                GEOPartV2 part = new GEOPartV2();
                // Mesh array properties return a new copy on each access, so colors, triangles,
                // vertices and normals are read once per mesh.
                var colors = mesh.colors;
                bool useColorChannel = colors != null && colors.Length > 0;
                List<Vector4> uv0 = new List<Vector4>();
                List<Vector4> uv1 = new List<Vector4>();
                
                mesh.GetUVs(0, uv0);
                mesh.GetUVs(1, uv1);
                // uv2 is UV channel 1, the same channel GetUVs(1) fills, so uv1 is indexed only
                // when that channel exists.
                bool useBaseUV2 = mesh.uv2 != null && mesh.uv2.Length > 0;
                
                part.GeoRange.x = startIndex;
                int[] tris = mesh.triangles;
                Vector3[] vertices = mesh.vertices;
                Vector3[] normals = mesh.normals;
                // Walks the index buffer rather than the vertex array, so shared vertices are
                // repeated. A quad with 4 vertices and 6 indices produces 6 records.
                for (int i = 0;i < tris.Length;i++)
                {
                    // The Vector3 to Vector4 conversion sets w to 0 for both position and normal.
                    var vertex = (Vector4)(vertices[tris[i]] * Scale);
                    var normal = (Vector4)(normals[tris[i]]);
                    var texUv = uv0[tris[i]];
                    
                    Vector4 uv1Vec = Vector4.zero;
                    // Meshes without vertex colors get white, and meshes without a second UV set
                    // get zero.
                    Vector4 colorVec = Vector4.one;
                    if (useBaseUV2)
                    {
                        uv1Vec = uv1[tris[i]];
                    }
                    if (useColorChannel)
                    {
                        colorVec = colors[tris[i]];
                    }

                    vertexData.Add(GEOVertexData.CreateData(vertex,normal,texUv,colorVec,uv1Vec) );
                    startIndex += 1;
                }

                // The end is exclusive. A first mesh of 36 indices gets (0,36) and a following
                // mesh of 6 indices gets (36,42).
                part.GeoRange.y = startIndex;
                part.Name = mesh.name;
                // A second mesh with the same name is stored as name_R. A third is only logged;
                // its records stay in vertexData but no part names them.
                if (!partDict.ContainsKey(part.Name))
                {
                    partDict.Add(part.Name, part);
                }
                else if (!partDict.ContainsKey(part.Name+"_R"))
                {
                    partDict.Add(part.Name + "_R", part);
                }
                else
                {
                    Debug.LogWarning("重名" + part.Name+"_R");
                }
            }


            data.vertexData = vertexData;
            // Sorting is by name only, so list order can differ from the order of the ranges in
            // vertexData.
            geoParts = partDict.Values.OrderBy(t => t.Name).ToList();
            InitPartDict();
            // Bumping version makes every selector that reads this config resolve its range again.
            version += 1;
        }

        /// <summary>
        /// Performs the same mesh flattening as GenMeshTexRuntime, then recreates the instance
        /// materials without registering them.
        /// </summary>
        private void GenMeshTex()
        {
            List<GEOVertexData> vertexData = new List<GEOVertexData>();
            Dictionary<string, GEOPartV2> partDict = new Dictionary<string, GEOPartV2>();
            GEOPartV2 nonePart = new GEOPartV2() {
                Name = "None",
            };
            partDict[nonePart.Name] = nonePart;
            var data = geoVertexData;
            if (data == null)
            {
                data = ScriptableObject.CreateInstance<GeoVertexConfig>();
                data.name = "vertexData";
                geoVertexData = data;
            }

            int startIndex = 0;
            List<Mesh> meshes = new List<Mesh>();
            switch (meshScourcesType)
            {
                case MeshScourcesType.meshList:
                    meshes = new List<Mesh>(MeshList);
                    break;
                case MeshScourcesType.ObjectRoot:
                    var meFilters = MeshListRoot.GetComponentsInChildren<MeshFilter>();
                    foreach (var item in meFilters)
                    {
                        if (item.sharedMesh != null)
                        {
                            meshes.Add(item.sharedMesh);
                        }
                    }
                    break;
                case MeshScourcesType.ObjectRootGroup:
                    foreach (var g in MeshListRoots)
                    {
                        var meFiltersArray = g.GetComponentsInChildren<MeshFilter>();
                        foreach (var item in meFiltersArray)
                        {
                            if (item.sharedMesh != null)
                            {
                                meshes.Add(item.sharedMesh);
                            }
                        }
                    }
                    break;
                case MeshScourcesType.FolderPath:

                    break;
                
            }
            foreach (var mesh in meshes)
            {
                GEOPartV2 part = new GEOPartV2();
                bool useColorChannel = mesh.colors != null && mesh.colors.Length > 0;
                List<Vector4> uv0 = new List<Vector4>();
                List<Vector4> uv1 = new List<Vector4>();
                
                mesh.GetUVs(0, uv0);
                mesh.GetUVs(1, uv1);
                bool useBaseUV2 = mesh.uv2 != null && mesh.uv2.Length > 0;
                
                part.GeoRange.x = startIndex;
                for (int i = 0; i < mesh.triangles.Length; i++)
                {
                    
                    var vertex = (Vector4)(mesh.vertices[mesh.triangles[i]] * Scale);
                    var normal = (Vector4)(mesh.normals[mesh.triangles[i]]);
                    var texUv = uv0[mesh.triangles[i]];
                    
                    Vector4 uv1U = Vector4.zero;
                    Vector4 color = Vector4.one;
                    if (useBaseUV2)
                    {
                        uv1U = uv1[mesh.triangles[i]];
                    }
                    if (useColorChannel)
                    {
                        color = (Vector4)mesh.colors[mesh.triangles[i]];
                    }
                    vertexData.Add(GEOVertexData.CreateData(vertex,normal,texUv,color,uv1U) );
                    startIndex += 1;
                }
                
                part.GeoRange.y = startIndex;
                part.Name = mesh.name;
                if (!partDict.ContainsKey(part.Name))
                {
                    partDict.Add(part.Name, part);
                }
                else if (!partDict.ContainsKey(part.Name+"_R"))
                {
                    partDict.Add(part.Name + "_R", part);
                }
                else
                {
                    Debug.LogWarning("重名" + part.Name+"_R");
                }
            }

            
            data.vertexData = vertexData;
            // Unlike InitMat, this always discards and rebuilds the material copies, whatever
            // state they are in.
            if (material != null)
            {
                for (int i = 0; i < material.Length; i++)
                {
                    if (material[i])
                    {
                        DestroyImmediate(material[i],true);
                    }
                }
            }
            var list = new  Material[baseMat.Length];
            material = list;
            for (int i = 0; i < baseMat.Length; i++)
            {
                list[i] = new Material(baseMat[i]);
                list[i].name = "material_" + i;
            }
            geoParts = partDict.Values.OrderBy(t => t.Name).ToList();
            InitPartDict();
            version += 1;
        }
    }
    
    
    /// <summary>
    /// Selects one part by name, or a span from Start's part to End's part, and caches the resolved
    /// range until the config's version changes.
    /// </summary>
    [Serializable]
    public struct GEOPartSelecterV2 : IEquatable<GEOPartSelecterV2>
    {
        public GeoGroupConfig Config;
        public string Start;
        public bool UseRange;
        public string End;
        /// <summary>
        /// Cache fields are not serialized and are excluded from equality.
        /// </summary>
        [NonSerialized]
        public int version;
        [NonSerialized]
        public GEOPartV2 tempPart;

        /// <summary>
        /// Converts an older selector. Its cached version is set to differ from the config's, so
        /// the first read of part resolves the range.
        /// </summary>
        public GEOPartSelecterV2(in GEOPartSelecter element)
        {
            Config = element.config;
            Start = element.Start;
            // Without a config, the old selector's version is kept as it is.
            version = Config != null ? Config.version - 1 : element.version;
            End = element.End;
            UseRange = element.useRange;
            tempPart = new GEOPartV2();
        }
        
        /// <summary>
        /// The getter writes version and tempPart into this struct. Caching only persists when it
        /// is called on a stored variable, not on a temporary copy.
        /// </summary>
        public GEOPartV2 part
        {
            get
            {
                // A selector with no config always yields its cached part marked with ControlID
                // -1.
                if (Config == null)
                {
                    tempPart.ControlID = -1;
                    return tempPart;
                }
                
                if (version != Config.version)
                {
                    version = Config.version;
                    tempPart = new GEOPartV2();
                    
                    tempPart.ControlID = Config.ControlID;
                    GEOPartV2 tempStart;
                    // An empty or unknown Start name returns a new part that carries only the
                    // config's ControlID.
                    if (string.IsNullOrEmpty(Start) ||!Config.TryGetGEOPart(Start,out tempStart))
                    {
                        return tempPart;
                    }
                    GEOPartV2 tempEnd;
                    // A range runs from Start's first index to End's end. Start (36,42) and End
                    // (60,90) give (36,90), covering every record between them in generation
                    // order.
                    if (UseRange && !string.IsNullOrEmpty(End) && Config.TryGetGEOPart(End,out tempEnd))
                    {
                        tempPart.GeoRange.x = tempStart.GeoRange.x;
                        tempPart.GeoRange.y = tempEnd.GeoRange.y;
                        return tempPart;
                    }
                    // Without a usable End, the range is Start's own range.
                    tempPart.GeoRange.x = tempStart.GeoRange.x;
                    tempPart.GeoRange.y = tempStart.GeoRange.y;
                    return tempPart;
                }
                
                return tempPart;
            }
        }
        
        /// <summary>
        /// Compares only the configured fields, so two selectors differing only in cache state are
        /// equal.
        /// </summary>
        public bool Equals(GEOPartSelecterV2 other)
        {
            return Config == other.Config && Start == other.Start && UseRange == other.UseRange && End == other.End;
        }

        public bool Equals(in GEOPartSelecter other)
        {
            // Lets a selector be compared directly with an older GEOPartSelecter on the same four
            // fields.
            return Config == other.config && Start == other.Start && UseRange == other.useRange && End == other.End;
        }

        public override bool Equals(object obj)
        {
            return obj is GEOPartSelecterV2 other && Equals(other);
        }

        public override int GetHashCode()
        {
            // Hashes the same four fields Equals compares, keeping the two consistent.
            return HashCode.Combine(Config, Start, UseRange, End);
        }
    }
}
