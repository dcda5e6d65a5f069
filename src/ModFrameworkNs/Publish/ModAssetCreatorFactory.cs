/*
 * Keeps a process-wide registry of asset creators built by reflection. RegisterAssembly creates
 * each eligible creator once and indexes it three ways: by its asset type string, by the creator's
 * own class, and from the asset class it produces to that type string. Lookups only read these
 * static dictionaries, so an assembly must be registered before its creators or asset types can be
 * found.
 */
using System;
using System.Collections.Generic;
using System.Reflection;

namespace ModFrameworkNs.Publish
{
    /// <summary>
    /// 按资产类型找到创建器：RegisterAssembly 登记程序集中所有可创建的创建器
    /// </summary>
    public static class ModAssetCreatorFactory
    {
        /// <summary>
        /// Registering again with the same AssetType replaces the earlier entry, so the last
        /// creator registered for a type string wins.
        /// </summary>
        private static readonly Dictionary<string, IModAssetCreator> creatorsByType = new Dictionary<string, IModAssetCreator>();
        private static readonly Dictionary<Type, IModAssetCreator> creatorsByClass = new Dictionary<Type, IModAssetCreator>();
        private static readonly Dictionary<Type, string> assetTypesByAssetClass = new Dictionary<Type, string>();

        public static void RegisterAssembly(Assembly assembly)
        {
            foreach (var type in assembly.GetTypes())
            {
                // GetConstructor with EmptyTypes finds only public parameterless constructors, so
                // creators without one are skipped without error.
                if (type.IsAbstract || type.IsGenericTypeDefinition || !typeof(IModAssetCreator).IsAssignableFrom(type) ||
                    type.GetConstructor(Type.EmptyTypes) == null)
                {
                    continue;
                }

                var creator = (IModAssetCreator)Activator.CreateInstance(type);
                creatorsByClass[type] = creator;
                // A creator with no AssetType still lands in creatorsByClass, but it cannot be
                // found by type string or by asset class.
                if (!string.IsNullOrEmpty(creator.AssetType))
                {
                    creatorsByType[creator.AssetType] = creator;
                    assetTypesByAssetClass[creator.ModAssetClass] = creator.AssetType;
                }
            }
        }

        public static bool TryGetModAssetCreator(string assetType, out IModAssetCreator creator)
        {
            creator = null;
            return assetType != null && creatorsByType.TryGetValue(assetType, out creator);
        }

        public static bool TryGetModAssetCreator<TCreator>(out TCreator creator)
        {
            // The key is the exact creator class, so asking for a base class or an interface finds
            // nothing.
            if (creatorsByClass.TryGetValue(typeof(TCreator), out var value) && value is TCreator typed)
            {
                creator = typed;
                return true;
            }

            creator = default;
            return false;
        }

        /// <summary>
        /// 资产类对应的资产类型字符串
        /// </summary>
        public static bool TryGetAssetType(Type modAssetClass, out string assetType)
        {
            return assetTypesByAssetClass.TryGetValue(modAssetClass, out assetType);
        }
    }
}
