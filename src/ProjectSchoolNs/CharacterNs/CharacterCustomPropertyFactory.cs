/*
 * Keeps a lazily built registry that maps each property type to one factory instance. The first
 * TryGetPropertyFactory call scans the assembly that holds AbstractCharacterPropertyFactory and
 * creates one instance of every concrete, non-generic subclass. Each instance is keyed by its own
 * PropertyType, and later calls only look up that dictionary.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace ProjectSchoolNs.CharacterNs
{
    /// <summary> 角色自定义属性 </summary>
    public static class CharacterCustomPropertyFactory
    {
        /// <summary>
        /// Null until the first lookup, then filled once and reused for every later call.
        /// </summary>
        static Dictionary<CharacterCustomPropertyType, AbstractCharacterPropertyFactory> factories;

        /// <summary>
        /// 获取人格属性
        /// </summary>
        public static bool TryGetPropertyFactory(CharacterCustomPropertyType type, out AbstractCharacterPropertyFactory propertyFactory)
        {
            InitPropertyFactories();
            if (factories.TryGetValue(type, out var found))
            {
                propertyFactory = found;
                return true;
            }
            else
            {
                propertyFactory = default;
                return false;
            }
        }

        /// <summary>
        /// 初始化人格属性
        /// </summary>
        static void InitPropertyFactories()
        {
            if (factories != null) return;
            factories = new Dictionary<CharacterCustomPropertyType, AbstractCharacterPropertyFactory>();

            var assembly = typeof(AbstractCharacterPropertyFactory).Assembly;
            var types = assembly.GetTypes();
            foreach (var type in types)
            {
                //如果不是抽象类，且是AbstractCharacterPropertyFactory的子类。
                if (!type.IsAbstract && !type.IsGenericType && type.IsSubclassOf(typeof(AbstractCharacterPropertyFactory)))
                {
                    try
                    {
                        // Needs a parameterless constructor. If creating the instance or reading
                        // PropertyType throws, the exception is logged and that type is skipped,
                        // so lookups for it just miss.
                        var instance = (AbstractCharacterPropertyFactory)Activator.CreateInstance(type);
                        // When two factories report the same PropertyType, the one met later in
                        // GetTypes replaces the earlier one.
                        factories[instance.PropertyType] = instance;
                    }
                    catch (Exception exception)
                    {
                        Debug.LogException(exception);
                    }
                }
            }
        }
    }
}
