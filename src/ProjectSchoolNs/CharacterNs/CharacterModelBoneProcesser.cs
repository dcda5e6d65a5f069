/*
 * Converts an imported character model into a copy rigged to the bone prefab from
 * CharacterModelImportConfig, where each skinned vertex is bound mainly to one bone of a fixed
 * 17-bone list. ProcessModel drives the work: it copies the prefab, optionally resets renderer
 * transforms and arm poses, matches old bones to part names, rescales the copy, and then pulls in
 * the new rig. ProcessBone reparents each matched old bone under the new bone of the same bare
 * name and records that pairing. GenMesh reads the pairing to rebuild bone weights, bind poses and
 * the bones array, and the old bones are destroyed afterwards. The processBones field carries the
 * reparented bones between these steps and is cleared at the end of each full ProcessModel run.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.AI;
using Object = UnityEngine.Object;

namespace ProjectSchoolNs.CharacterNs
{
    [FrameworkNs.CanCreateInstanceByEditor]
    public class CharacterModelBoneProcesser : FrameworkNs.Singleton<CharacterModelBoneProcesser>
    {
        /// <summary>
        /// Loaded from the config manager in OnCreateInstance only while the application is
        /// playing; ProcessModel and ModifyScale both read it, so they need play mode.
        /// </summary>
        private CharacterModelImportConfig config;



        private List<(Transform t, Vector3 position, Quaternion rotation)> preset = new List<(Transform t, Vector3 position, Quaternion rotation)>();

        private GameObject boneProcessRoot;
        private GameObject boneRootPresetGo;
        private Transform boneRootPreset;
        private Transform[] sourceBones;


        /// <summary>
        /// Maps full new-rig bone names to their slot in the rebuilt renderer's bones and bind-pose
        /// arrays; the slots follow the same order as boneNames, so index 16 is Head in both.
        /// </summary>
        public readonly static Dictionary<string, int> BoneIndexDict = new()
        {
            {"QuickRigCharacter_Hips",0 },
            {"QuickRigCharacter_LeftUpLeg",1 },
            {"QuickRigCharacter_LeftLeg",2 },
            {"QuickRigCharacter_LeftFoot",3 },
            {"QuickRigCharacter_RightUpLeg",4 },
            {"QuickRigCharacter_RightLeg",5 },
            {"QuickRigCharacter_RightFoot",6 },
            {"QuickRigCharacter_Spine",7 },
            {"QuickRigCharacter_Spine1",8 },
            {"QuickRigCharacter_LeftArm",9 },
            {"QuickRigCharacter_LeftForeArm",10 },
            {"QuickRigCharacter_LeftHand",11 },
            {"QuickRigCharacter_RightArm",12 },
            {"QuickRigCharacter_RightForeArm",13 },
            {"QuickRigCharacter_RightHand",14 },
            {"QuickRigCharacter_Neck",15 },
            {"QuickRigCharacter_Head",16 },
        };

        private Dictionary<string, Transform> sourceBoneDictionary = new();
        /// <summary>
        /// Old bones that ProcessBone reparented during the current ProcessModel call; ProcessModel
        /// destroys them when destoryOldBone is set and clears the list before returning the rigged
        /// copy.
        /// </summary>
        private List<Transform> processBones = new();
        /// <summary>
        /// Part names, matched as case-insensitive suffixes of old bone names and as stripped
        /// new-rig names; ModifyScale reads index 16 for Head.
        /// </summary>
        private static readonly List<string> boneNames = new List<string> { "Hips", "LeftUpLeg", "LeftLeg", "LeftFoot", "RightUpLeg", "RightLeg", "RightFoot", "Spine", "Spine1", "LeftArm", "LeftForeArm", "LeftHand", "RightArm", "RightForeArm", "RightHand", "Neck", "Head" };


        /// <summary>
        /// Runs when the singleton is created; the config lookup is skipped outside play mode,
        /// which leaves config null.
        /// </summary>
        protected override void OnCreateInstance()
        {
            base.OnCreateInstance();
            if (Application.isPlaying)
            {
                config = FrameworkNs.Framework.ConfigMgr.GetConfig<CharacterModelImportConfig>();
            }
        }


        /// <summary>
        /// When the model has more than one SkinnedMeshRenderer, adds a child named NewRenderer
        /// with an identity local transform and folds all of them into its new renderer; a model
        /// with a single renderer is left as it is.
        /// </summary>
        private void Merge(GameObject model)
        {
            var renders = model.GetComponentsInChildren<SkinnedMeshRenderer>();
            if (renders.Length > 1)
            {
                GameObject newLayer = new GameObject("NewRenderer");
                newLayer.transform.SetParent(model.transform, false);
                newLayer.transform.localPosition = Vector3.zero;
                newLayer.transform.localRotation = Quaternion.identity;
                newLayer.transform.localScale = Vector3.one;

                SkinnedMeshRenderer newSkin = newLayer.AddComponent<SkinnedMeshRenderer>();


                MergeRenderers(renders, newSkin);

            }
        }

        /// <summary>
        /// Builds one mesh from the source renderers' shared meshes with submeshes merged, gives
        /// the target the concatenated bones and the first non-null shared material, then destroys
        /// each source renderer's GameObject.
        /// </summary>
        private void MergeRenderers(SkinnedMeshRenderer[] sourceRenderers, SkinnedMeshRenderer targetRenderer)
        {
            var newMesh = new Mesh();
            var combineInstances = new CombineInstance[sourceRenderers.Length];

            for (int i = 0; i < sourceRenderers.Length; i++)
            {
                combineInstances[i].mesh = sourceRenderers[i].sharedMesh;
                combineInstances[i].transform = sourceRenderers[i].transform.localToWorldMatrix;

            }

            // 连接网格
            newMesh.CombineMeshes(combineInstances, true, false);
            targetRenderer.sharedMesh = newMesh;

            // 设置骨骼和材质，这里没有做去重，可能会有重复的骨骼和材质

            targetRenderer.bones = GetBones(sourceRenderers);




            targetRenderer.sharedMaterial = sourceRenderers.SelectMany(t => t.sharedMaterials).Where(t => t).Where(t => t).FirstOrDefault();

            //销毁旧的
            foreach (var item in sourceRenderers)
            {
                Object.DestroyImmediate(item.gameObject);
            }

        }




        /// <summary>
        /// Concatenates every renderer's bones in renderer order and keeps repeats, so two
        /// renderers with 3 and 4 bones give a 7-entry array.
        /// </summary>
        private Transform[] GetBones(SkinnedMeshRenderer[] renderers)
        {
            List<Transform> bones = new List<Transform>();
            foreach (var renderer in renderers)
            {
                foreach (var bone in renderer.bones)
                {
                    bones.Add(bone);
                }
            }
            return bones.ToArray();
        }

        /// <summary>
        /// Returns goPrefab unchanged when no transform name contains Hips, or when the bone prefab
        /// has no BoneRootPath (the copy is destroyed in that case). It returns the copy without a
        /// rig when the suffix search finds no Hips, and otherwise returns the rigged copy. Each
        /// flag turns off one step; processBoneFunc is the step that fills processBones and the
        /// old-to-new map that GenMesh reads.
        /// </summary>
        public GameObject ProcessModel(GameObject goPrefab, bool modifyScale = true, bool resetMeshRenderPos = true, bool processBoneFunc = true, bool resetZeroPos = true, bool processTpos = true, bool genMesh = true, bool destoryOldBone = true)
        {
            Transform oldHips = null;


            foreach (var item in goPrefab.GetComponentsInChildren<Transform>())
            {
                // The first transform in hierarchy order whose name contains Hips anywhere decides
                // whether the model is processed at all; the stricter suffix match below picks the
                // Hips that is actually used.
                if (item.name.Contains("Hips"))
                {
                    oldHips = item;
                    break;
                }
            }
            if (oldHips == null)
            {
                return goPrefab;
            }



            // The copy is placed under the prefab's parent with its world placement kept and its
            // scale copied explicitly; all later steps change this copy, not goPrefab.
            GameObject root = Object.Instantiate<GameObject>(goPrefab, goPrefab.transform.parent, true);
            root.transform.localScale = goPrefab.transform.localScale;



            // 变换模型
            foreach (var item in root.GetComponentsInChildren<SkinnedMeshRenderer>())
            {
                if (resetMeshRenderPos)
                {
                    item.transform.localPosition = Vector3.zero;
                    item.transform.localRotation = Quaternion.identity;
                    item.transform.localScale = Vector3.one;
                }

                if (processTpos)
                {
                    ProcessTpos(item);
                }
            }

            //遍历资源包 寻找骨骼
            HashSet<string> partNames = new HashSet<string>(boneNames);
            Dictionary<string, Transform> partTransforms = new Dictionary<string, Transform>();
            // Inactive transforms are included. A part matches only when its first
            // case-insensitive occurrence ends the name: "Rig_LeftArm" matches LeftArm, while
            // "Spine1" fails Spine because 0 + 5 ≠ 6. A later transform with the same suffix
            // replaces an earlier one.
            foreach (var item in root.GetComponentsInChildren<Transform>(true))
            {
                foreach (var part in partNames)
                {
                    string name = item.name;
                    int index = name.IndexOf(part, StringComparison.OrdinalIgnoreCase);
                    if (index >= 0 && index + part.Length == name.Length)
                    {
                        partTransforms[part] = item;
                        break;
                    }
                }
            }
            // Runs before the Hips check below, so a copy that is returned without a rig is still
            // rescaled.
            if (modifyScale)
            {
                ModifyScale(root, partTransforms);
            }


            // Re-read from the suffix matches, so the Hips used from here on is the suffix-matched
            // one rather than the substring hit found above.
            oldHips = partTransforms.GetValueOrDefault("Hips");
            if (oldHips == null)
            {
                return root;
            }



            Transform boneRootSource = null;

            // A temporary instance of the bone prefab supplies the new rig: only the subtree at
            // BoneRootPath is moved under root, and the rest of the instance is destroyed right
            // after.
            var bonePrefabInstance = GameObject.Instantiate<GameObject>(config.BonePrefab, root.transform, true);
            bonePrefabInstance.transform.localPosition = Vector3.zero;

            boneRootSource = bonePrefabInstance.transform.Find(config.BoneRootPath);//提取目标
            if (boneRootSource)
            {
                boneRootSource.SetParent(root.transform);
            }
            Object.DestroyImmediate(bonePrefabInstance);




            // Without the rig subtree nothing can be rebound, so the copy is discarded and the
            // untouched prefab is returned.
            if (!boneRootSource)
            {
                Object.DestroyImmediate(root);
                return goPrefab;
            }

            Dictionary<string, Transform> newBoneTransformDict = new Dictionary<string, Transform>();
            Dictionary<Transform, Transform> newBoneRootDict = new Dictionary<Transform, Transform>();
            // Keys are new-rig names with every occurrence of PresetRigPrefix removed, so they
            // line up with the bare names in boneNames; GenMesh later looks up each boneNames
            // entry here and throws if one is absent.
            foreach (var item in boneRootSource.GetComponentsInChildren<Transform>(true))
            {
                var name = item.name.Replace(config.PresetRigPrefix, "");
                newBoneTransformDict[name] = item;
            }

            // A case-sensitive check on the chosen Hips name; it switches ProcessBone to the
            // special Neck, Head, Spine1 and Spine2 handling.
            bool isMixamo = oldHips.name.Contains("mixamo");

            if (processBoneFunc)
            {
                ProcessBone(isMixamo, partTransforms, newBoneRootDict, processBones, newBoneTransformDict, resetZeroPos);
            }


            // 对场景中状态正确的角色模型网格进行处理
            foreach (var skinnedMeshRenderer in root.GetComponentsInChildren<SkinnedMeshRenderer>())
            {
                // 对蒙皮再进行修正，用于处理源文件 Bones 列表里包含非骨骼 Transform 的情况
                // 更换骨骼根节点路径并更新对应的 bindPoses
                if (genMesh)
                {
                    // Each renderer is rebuilt after reparenting, so the pairing in
                    // newBoneRootDict and the new bones' world matrices used for the bind poses
                    // are already final.
                    GenMesh(skinnedMeshRenderer, newBoneTransformDict, newBoneRootDict);
                }

            }


            if (destoryOldBone)
            {
                foreach (var item in processBones)
                {
                    // Destroying a bone also destroys its children, which may include other listed
                    // bones; Unity's bool check skips the ones already destroyed.
                    if (item)
                    {
                        Object.DestroyImmediate(item.gameObject);
                    }
                }
            }


            // Cleared because the list is an instance field on a singleton and would otherwise
            // carry bones into the next call.
            processBones.Clear();



            return root;
        }


        /// <summary>
        /// Turns each bone of the renderer whose name contains LeftArm or RightArm so that, in
        /// world space, its forward axis points down and its up axis points along −X for the left
        /// side and +X for the right. LeftForeArm and RightForeArm do not contain these names and
        /// stay as they are.
        /// </summary>
        public void ProcessTpos(SkinnedMeshRenderer rendere)
        {
            Transform[] sourceBones = rendere.bones;

            for (int i = 0; i < sourceBones.Length; i++)
            {
                if (sourceBones[i].name.Contains("LeftArm"))
                {
                    sourceBones[i].transform.forward = Vector3.down;
                    sourceBones[i].transform.rotation = Quaternion.LookRotation(new Vector3(0f, -1f, 0f), new Vector3(-1f, 0f, 0f));
                }
                if (sourceBones[i].name.Contains("RightArm"))
                {
                    sourceBones[i].transform.forward = Vector3.down;
                    sourceBones[i].transform.rotation = Quaternion.LookRotation(new Vector3(0f, -1f, 0f), new Vector3(1f, 0f, 0f));
                }
            }
            rendere.bones = sourceBones;
        }


        /// <summary>
        /// Replaces the renderer's mesh with a baked copy skinned to the 17 new bones. Each vertex
        /// is moved to the single new bone that owns its heaviest old influence, bind poses are
        /// rebuilt from the current pose, and bones and rootBone are set to the new rig with Hips
        /// as the root.
        /// </summary>
        private static void GenMesh(SkinnedMeshRenderer rendere, Dictionary<string, Transform> sourceBoneDictionary, Dictionary<Transform, Transform> newBoneRootDict)


        {
            var bakedMesh = new Mesh();
            // Baking without scale keeps the vertices in the renderer's local space, in the
            // same space as the bind pose computed below.
            rendere.BakeMesh(bakedMesh, false);

            // The weights come from the shared mesh, whose vertex order matches the baked mesh, so
            // index i refers to the same vertex in both.
            var originalBoneWeights = rendere.sharedMesh.boneWeights;
            var newBoneWeights = new BoneWeight[originalBoneWeights.Length];

            // 只使用一根骨骼

            var newBindPoses = new Matrix4x4[BoneIndexDict.Count];



            // Old bone transforms, indexed by the boneIndex values in the original weights.
            var oldBones = rendere.bones;



            for (int i = 0; i < originalBoneWeights.Length; i++)
            {
                var influences = new[]
                    {
                        (originalBoneWeights[i].weight0, originalBoneWeights[i].boneIndex0),
                        (originalBoneWeights[i].weight1, originalBoneWeights[i].boneIndex1),
                        (originalBoneWeights[i].weight2, originalBoneWeights[i].boneIndex2),
                        (originalBoneWeights[i].weight3, originalBoneWeights[i].boneIndex3),
                    };


                //寻找权重最大的骨骼
                int heaviestBoneIndex = -1;
                // A start value below any real weight makes sure the first influence is always
                // taken, so heaviestBoneIndex is never left at -1.
                float maxWeight = -1000;

                // Strict greater-than keeps the earlier influence on a tie, so weights 0.5, 0.5,
                // 0, 0 pick boneIndex0.
                for (int x = 0; x < influences.Length; x++)
                {
                    if (influences[x].Item1 > maxWeight)
                    {
                        heaviestBoneIndex = influences[x].Item2;
                        maxWeight = influences[x].Item1;
                    }

                }
                var sourceBone = oldBones[heaviestBoneIndex];
                Transform item = null;

                // Walks up from the heaviest old bone until it reaches an old bone that
                // ProcessBone reparented; that entry's value is the new bone. For example, an
                // unmatched child of the old LeftHand walks up to it and maps to the new LeftHand.
                for (var bone = sourceBone; bone != null; bone = bone.parent)
                {
                    if (newBoneRootDict.TryGetValue(bone, out item))
                    {
                        break;
                    }
                }



                // A vertex with no mapped ancestor is skipped and keeps a default BoneWeight.
                if (item == null)
                {
                    continue;
                }




                // The mapped new bone's full name selects one slot. All four indices point to that
                // slot, and the weights 0.97 + 3 × 0.01 sum to 1.
                if (BoneIndexDict.ContainsKey(item.name))
                {
                    newBoneWeights[i].boneIndex0 = BoneIndexDict[item.name];
                    newBoneWeights[i].boneIndex1 = BoneIndexDict[item.name];
                    newBoneWeights[i].boneIndex2 = BoneIndexDict[item.name];
                    newBoneWeights[i].boneIndex3 = BoneIndexDict[item.name];

                    newBoneWeights[i].weight0 = 0.97f;
                    newBoneWeights[i].weight1 = 0.01f;
                    newBoneWeights[i].weight2 = 0.01f;
                    newBoneWeights[i].weight3 = 0.01f;

                    // The bind pose maps renderer-local vertices into that bone's space at the
                    // current pose. Every vertex mapped to the same slot writes the same matrix,
                    // and slots that no vertex reaches keep the default matrix.
                    newBindPoses[BoneIndexDict[item.name]] = item.worldToLocalMatrix * rendere.transform.localToWorldMatrix;
                }
            }



            // Built in boneNames order, which matches the BoneIndexDict slots, so the weight
            // indices and bind poses line up with the bone at the same index.
            Transform[] newBones = new Transform[boneNames.Count];

            for (int i = 0; i < boneNames.Count; i++)
            {
                newBones[i] = sourceBoneDictionary[boneNames[i]];
            }


            bakedMesh.bindposes = newBindPoses;
            bakedMesh.boneWeights = newBoneWeights;
            rendere.bones = newBones;
            rendere.rootBone = newBones[0];
            rendere.sharedMesh = bakedMesh;

        }

        /// <summary>
        /// Reparents each old bone found for a boneNames part under the new-rig bone with the same
        /// bare name, recording old→new in newBoneParentDict and adding the old bone to
        /// processBones. In the isMixamo case specialBonesBefore overrides this: Neck and Spine1
        /// keep their old parents, and Head goes under the new Neck. With resetZeroPos, reparented
        /// bones snap onto their new parent's position.
        /// </summary>
        private static void ProcessBone(
            bool isMixamo,
            Dictionary<string, Transform> boneDict,
            Dictionary<Transform, Transform> newBoneParentDict,
            List<Transform> processBones,
            Dictionary<string, Transform> sourceBoneDictionary,
            bool resetZeroPos

            )
        {
            // Maps part name to old bone; filled in the main loop and read by the later rule
            // passes.
            Dictionary<string, Transform> processBoneMap = new();


            // 特殊处理 Neck 和 Spine2 以确保它们的层次关系正确
            var specialBonesBefore = new Dictionary<string, Action<Transform>>
       {
           { "Neck", child => { /* 不变 */ } },
           { "Head", child => { if (sourceBoneDictionary.TryGetValue("Neck", out var parent)) { newBoneParentDict[child] = parent; child.SetParent(parent); } } },
           { "Spine1", child => { } },
           { "Spine2", child => {if (sourceBoneDictionary.TryGetValue("Spine1", out var parent)) { newBoneParentDict[child] = parent; child.SetParent(parent); } } },
       };




            // Captured by the specialBonesAfter and specialBonesLast lambdas: the first writes
            // each arm-to-Spine2 offset before positions are reset, and the second reads them
            // afterwards.
            Vector3 leftArmToSpine2 = Vector3.zero;
            Vector3 rightArmToSpine2 = Vector3.zero;


            var specialBonesAfter = new Dictionary<string, Action<Transform>>
       {
           { "Neck", child => { } },
           { "Spine1", child => {  } },
           { "Spine2", child => {
               if (processBoneMap.TryGetValue("LeftArm", out var leftArm))
               {
                 leftArmToSpine2 = child.position-leftArm.position;
               }

               if(processBoneMap.TryGetValue("RightArm",out  var rightArm))
               {
                    rightArmToSpine2 = child.position-rightArm.position;
               }
           } }
       };

            var specialBonesLast = new Dictionary<string, Action<Transform>>
          {
              { "Spine2", child => {
                    Vector3 leftArmPoint = Vector3.zero, rightArmPoint = Vector3.zero;
                  if (processBoneMap.TryGetValue("LeftArm", out var leftArm))
                  {
                      leftArmPoint = leftArm.position + leftArmToSpine2;
                  }

                  if(processBoneMap.TryGetValue("RightArm",out  var rightArm))
                  {
                      rightArmPoint=rightArm.position +rightArmToSpine2;
                  }
                  // Spine2 is placed midway between the two arm points, and an absent arm counts
                  // as Vector3.zero. For example, a left point of (−1, 1.4, 0) and a right point
                  // of (1, 1.4, 0) give (0, 1.4, 0).
                  child.position = Vector3.Lerp(leftArmPoint, rightArmPoint, 0.5f);
              } }
          };




            // 处理所有骨骼
            foreach (var part in boneNames)
            {
                if (boneDict.TryGetValue(part, out var child))
                {
                    processBoneMap[part] = child;

                    processBones.Add(child);

                    // isMixamo
                    if (isMixamo && specialBonesBefore.TryGetValue(part, out var rule))
                    {
                        rule?.Invoke(child);
                    }
                    else if (sourceBoneDictionary.TryGetValue(part, out var parent))
                    {
                        newBoneParentDict[child] = parent;
                        // SetParent keeps world placement here, so old bones hold their pose until
                        // resetZeroPos moves them.
                        child.SetParent(parent);
                    }

                }
            }

            // isMixamo
            if (isMixamo)
            {
                // Runs before resetZeroPos changes any local positions, so the stored offsets
                // reflect the imported pose.
                foreach (var (key, value) in specialBonesAfter)
                {
                    if (processBoneMap.TryGetValue(key, out var v))
                    {
                        value(v);

                    }

                }
            }



            if (resetZeroPos)
            {
                // Loops over every new-rig name but only touches names that also have a matched
                // old bone; zeroing localPosition puts the old bone exactly on its new parent. In
                // the isMixamo case Neck, Spine1 and Spine2 stay where they are.
                foreach (var (key, _) in sourceBoneDictionary)
                {
                    if (isMixamo && specialBonesAfter.ContainsKey(key))
                    {
                        continue;
                    }
                    if (processBoneMap.TryGetValue(key, out var bone))
                    {
                        bone.localPosition = Vector3.zero;
                    }

                }
                // Runs last so that Spine2 is placed relative to the arms' reset positions.
                if (isMixamo)
                {
                    foreach (var (key, value) in specialBonesLast)
                    {
                        if (processBoneMap.TryGetValue(key, out var bone))
                        {
                            value(bone);
                        }

                    }
                }


            }






        }






        /// <summary>
        /// Scales root uniformly so the Head's height in root's space equals config.HeadHeight,
        /// with the scale reset to one first so an earlier scale does not affect the measurement.
        /// Example: a HeadHeight of 1.6 and a measured head at y 160 give a scale of 0.01; with no
        /// Head, the measured value defaults to HeadHeight and the scale is 1.
        /// </summary>
        private void ModifyScale(GameObject root, Dictionary<string, Transform> boneDict)
        {

            float mixamoHeadPos = config.HeadHeight;
            root.transform.localScale = Vector3.one;

            if (boneDict.TryGetValue(boneNames[16], out var value))
            {
                mixamoHeadPos = root.transform.InverseTransformPoint(value.position).y;
            }


            float mixamoScale = config.HeadHeight / mixamoHeadPos;

            root.transform.localScale = Vector3.one * mixamoScale;

        }






    }
}
