/*
 * Builds a Furniture from a mod's saved data and loads its 3D model, swapping in a textured prefab
 * when the load callback arrives. ReadFromSerializeData either clones a config template or creates
 * a blank furniture, applies the override values and loads the icon and textures. LoadModel gives
 * template-based furniture a hidden placeholder prefab right away, then requests the mod's model
 * file. SetPrefab, the callback, applies one material to the model, attaches copies under the
 * placeholder and under instances spawned from it in the meantime, and then raises
 * OnAfterProcessPrefab. Creator assigns ids and copies source files into the mod's folder when
 * saving.
 */
using System;
using System.Collections.Generic;
using FrameworkNs;
using FrameworkNs.UtilitiesNs;
using ModFrameworkNs.Publish;
using ProjectSchoolNs.DynamicAssetNs;
using ProjectSchoolNs.ModNs.ModelNs;
using ProjectSchoolNs.SchoolNs;
using ProjectSchoolNs.UtilitiesNs;
using TriLibCore;
using UnityEngine;
using Utilities = FrameworkNs.UtilitiesNs.Utilities;

namespace ProjectSchoolNs.WorldNs.FurnitureNs
{
    public class FurnitureModAsset : ModAssetBase<Furniture, FurnitureModData, ModAssetBasicMetadata>
    {
        /// <summary>
        /// 实体类型字符串常量。
        /// </summary>
        public const string TypeString = "Furniture";

        /// <summary>
        /// 模型类型字符串常量。
        /// </summary>
        public const string ModelTypeConst = nameof(Furniture);

        /// <summary>
        /// 实体JSON文件路径常量。
        /// </summary>
        public const string DataPathConst = nameof(Furniture) + ".json";

        /// <summary>
        /// 基础贴图路径常量。
        /// </summary>
        public const string BaseTexturePathConst = "BaseTexture.png";

        /// <summary>
        /// 光滑度贴图路径常量。
        /// </summary>
        public const string SmoothTexturePathConst = "SmoothTexture.png";

        /// <summary>
        /// 模型载入完成回调。
        /// </summary>
        public event Action<FurnitureModAsset> OnAfterProcessPrefab;

        /// <summary>
        /// 贴图资源缓存。
        /// </summary>
        public TextureAssets TextureAssets;

        /// <summary>
        /// 实体JSON文件路径。
        /// </summary>
        public override string DataPath => DataPathConst;

        /// <summary>
        /// 载入3D模型。
        /// </summary>
        public void LoadModel()
        {
            // Data.prefab is set here only for furniture cloned from a template that has a prefab.
            // Blank furniture goes straight to the model request.
            if (Data.prefab != null)
            {
                // rootObject is static and shared by every furniture mod asset. It is created
                // once, kept inactive so the copies under it neither show nor run Start, and kept
                // across scene loads.
                if (!rootObject)
                {
                    rootObject = new GameObject("FurniturePrefabs");
                    rootObject.SetActive(false);
                    GameObject.DontDestroyOnLoad(rootObject);
                }

                // The proxy is a separate scene object through which ConvertMono instances reach
                // this asset. SetPrefab destroys it once the model is applied.
                proxyMono = new GameObject($"{Data.prefab.name}_LoadingProxy").AddComponent<ProxyMono>();
                proxyMono.Owner = this;
                NewPrefab = GameObject.Instantiate(Data.prefab, Vector3.zero, Quaternion.identity, rootObject.transform);
                // Objects instantiated from the placeholder carry a copy of this ConvertMono.
                // Active ones register themselves in Start so that SetPrefab can add the model to
                // them later.
                NewPrefab.AddComponent<ConvertMono>().Proxy = proxyMono;
                // Disables the template's own renderers; the loaded model, later nested as a
                // child, provides the visuals.
                foreach (var renderer in NewPrefab.GetComponentsInChildren<Renderer>())
                {
                    renderer.enabled = false;
                }

                // Placements made before the model arrives use the placeholder copy.
                Data.prefab = NewPrefab;
            }

            // SetPrefab receives the loaded object for the file named by
            // SerializeData.ModuleFileName inside the mod folder.
            Singleton<ModelLoadManager>.Instance.LoadModel(ModelTypeConst, GetFilePath(SerializeData.ModuleFileName), SetPrefab);
        }

        public GameObject NewPrefab;

        /// <summary>
        /// 销毁3D模型。
        /// </summary>
        public void DestroyModel()
        {
            if (NewPrefab)
            {
                GameObject.Destroy(NewPrefab);
                NewPrefab = null;
            }
        }

        protected override void OnDispose()
        {
            base.OnDispose();
            // Disposing also removes the placeholder copy.
            DestroyModel();
        }

        private static GameObject rootObject;


        private void SetPrefab(GameObject prefab)
        {
            // Uses Unity's object test, so the callback is ignored once Data has been destroyed,
            // for example by DestroyData during a reload.
            if (!Data)
            {
                return;
            }

            prefab.AddComponent<BoxCollider>();
            // Each load creates a new material from the config template. The base texture goes to
            // _MainTex, and the map loaded from SmoothTexture.png goes to _MainTex_s.
            var material = new Material(Framework.ConfigMgr.GetConfig<FurnitureSubModuleConfig>().materialTemplete);
            material.SetTexture("_MainTex", TextureAssets.baseMAP);
            material.SetTexture("_MainTex_s", TextureAssets.SpecularMap);
            foreach (var r in prefab.GetComponentsInChildren<Renderer>(true))
            {
                r.sharedMaterial = material;
            }

            // With a placeholder, a copy of the model is nested under it with its transform reset,
            // and the placeholder's ConvertMono is removed so that later clones no longer carry
            // one. Without a placeholder, the loaded model itself becomes Data.prefab.
            if (NewPrefab)
            {
                var clonentPrefab = GameObject.Instantiate(prefab, NewPrefab.transform).transform;
                Extensions.ResetTRS(clonentPrefab);
                var monoConvert = NewPrefab.GetComponent<ConvertMono>();
                if (monoConvert != null)
                {
                    UnityEngine.Object.Destroy(monoConvert);
                }
            }
            else
            {
                Data.prefab = prefab;
            }

            if (convertMonos != null)
            {
                // Instances that registered before the load finished each get their own copy of
                // the model. Every ConvertMono is then destroyed, including those whose object is
                // already gone.
                foreach (var convertMono in convertMonos)
                {
                    if (convertMono)
                    {
                        var clonentPrefab = GameObject.Instantiate(prefab, convertMono.gameObject.transform).transform;
                        Extensions.ResetTRS(clonentPrefab);
                    }

                    UnityEngine.Object.Destroy(convertMono);
                }

                // Clearing the list means each registered instance is filled at most once.
                convertMonos = null;
            }

            if (proxyMono)
            {
                UnityEngine.Object.Destroy(proxyMono.gameObject);
                proxyMono = null;
            }

            //注册到动态资源
            Singleton<DynamicAssetManager>.Instance.GlobalDynamicAssetProvider.Register(material);
            // Raised only after a callback that ran while Data was still alive.
            OnAfterProcessPrefab?.Invoke(this);
        }

        private ProxyMono proxyMono;
        private List<ConvertMono> convertMonos;

        private class ProxyMono : MonoBehaviour
        {
            public FurnitureModAsset Owner { get; set; }
        }

        private class ConvertMono : MonoBehaviour
        {
            public ProxyMono Proxy;

            private void Start()
            {
                // Unity's overloaded comparison treats a destroyed proxy as null, so instances
                // created after the model was applied do not register.
                if (Proxy != null && Proxy.Owner != null)
                {
                    Proxy.Owner.convertMonos ??= new List<ConvertMono>();
                    Proxy.Owner.convertMonos.Add(this);
                }
            }
        }

        protected override Furniture ReadFromSerializeData(FurnitureModData serializeData)
        {
            Furniture furniture = null;
            // A non-zero TemplateId clones the config furniture with that id; only the config
            // index is searched, not mod furniture. An unknown template id logs an error and
            // yields null.
            if (serializeData.TemplateId != 0)
            {
                if (Singleton<FurnitureAssetTable>.Instance.IdIndex.TryGet(serializeData.TemplateId, out var template))
                {
                    furniture = GameObject.Instantiate(template);
                }
            }
            else
            {
                furniture = ScriptableObject.CreateInstance<Furniture>();
            }

            if (furniture == null)
            {
                Debug.LogError("家具信息构造失败");
                return null;
            }

            var overrideConfig = serializeData.Override;
            // The override values always replace the template's values, including the name and
            // level, and the icon is loaded from Icon.png in the mod folder.
            furniture.Id = serializeData.Id;
            furniture.FurnitureNameI18n = overrideConfig.FurnitureNameI18n;
            furniture.CommentsI18n = overrideConfig.CommentsI18n;
            furniture.Level = overrideConfig.Level;
            furniture.AugmentBright = overrideConfig.AugmentBright;
            furniture.augmenttTmperature = overrideConfig.AugmentTmperature;
            furniture.organizationProperty.Beautiful = overrideConfig.Beautiful;
            furniture.organizationProperty.LevelPoints = overrideConfig.LevelPoints;
            furniture.BuyPrice = overrideConfig.BuyPrice;
            furniture.MaxHp = overrideConfig.MaxHp;
            furniture.icon = TextureUtility.LoadImageSprite(GetFilePath("Icon.png"));
            // SetPrefab reads these textures, so they are filled in here while Data is being
            // built.
            TextureAssets = new TextureAssets
            {
                baseMAP = TextureUtility.LoadImage(GetFilePath(BaseTexturePathConst)),
                SpecularMap = TextureUtility.LoadImage(GetFilePath(SmoothTexturePathConst))
            };
            return furniture;
        }

        public class Creator : ModAssetCreatorTSM<FurnitureModAsset>
        {
            public override string AssetType => TypeString;
            public string BaseTexturePath { get; set; }
            public string SmoothTexturePath { get; set; }
            public string ModelFilePath { get; set; }

            protected override void OnReset()
            {
                base.OnReset();
                if (SerializeData == null)
                {
                    SerializeData = new FurnitureModData();
                }

                // A fresh unique id is assigned only when the data has none.
                if (SerializeData.Id == 0)
                {
                    SerializeData.Id = Utilities.NewUniqueLongId();
                }

                // Each path takes whatever GetExistFilePathOrEmpty returns for its fixed file name
                // or for the saved model file name.
                BaseTexturePath = GetExistFilePathOrEmpty(BaseTexturePathConst);
                SmoothTexturePath = GetExistFilePathOrEmpty(SmoothTexturePathConst);
                ModelFilePath = GetExistFilePathOrEmpty(SerializeData.ModuleFileName);
            }

            protected override void OnSave()
            {
                BaseTexturePath = TryCopyFileToLocal(BaseTexturePath, BaseTexturePathConst);
                SmoothTexturePath = TryCopyFileToLocal(SmoothTexturePath, SmoothTexturePathConst);
                // Copies the files before the base save, so a ModuleFileName changed through ref
                // is the one that gets saved.
                ModelFilePath = TryCopyFileToLocalByFileName(ModelFilePath, ref SerializeData.ModuleFileName);
                base.OnSave();
            }

            protected override void OnClone()
            {
                if (SerializeData != null)
                {
                    // A clone gets a new id; otherwise it would share its source's key in
                    // FurnitureModAssetDict, and one would replace the other.
                    SerializeData.Id = Utilities.NewUniqueLongId();
                }
            }
        }
    }
}
