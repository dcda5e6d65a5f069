/*
 * Registry that maps property types to factories and names to config blocks; the Before attribute
 * orders it ahead of the character and organization modules. OnLoad rebuilds the name dictionary
 * from the config asset, assigns each first-list block a small priority offset by its order, and
 * then builds the factories. Factory types are found once by reflection and cached statically.
 * Factory instances are created per build and keyed by property type, alongside a product-type map
 * and a list of animation-capable types. Each public lookup initializes the factories on demand
 * before reading them.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using FrameworkNs;
using Zennerix.CharacterSystem;
using ProjectSchoolNs.OrganizationalNs;
using ProjectSchoolNs.CharacterNs;
using ProjectSchoolNs.TagBuffNs;
using UnityEngine;

namespace ProjectSchoolNs
{
    [Before(new []{typeof(CharacterModule),typeof(OrganizationModule)})]
    public class CharacterPropertyModule : Module<CharacterPropertyModule>
    {
        // Keyed by ConfigName; entries with an empty name are skipped.
        public Dictionary<string, ICustomPropertyConfigBlock> CustomPropertyConfigDic = new Dictionary<string, ICustomPropertyConfigBlock>();
        // Static, so the assembly scan runs at most once even when OnLoad rebuilds the instances.
        private static List<Type> propertyFactoryList;

        // Null means not yet built; OnLoad sets it to null to force a rebuild with new factory
        // instances.
        private Dictionary<CharacterCustomPropertyType, AbstractCharacterPropertyFactory> propertyFactoryDict;
        public CharacterCustomPropertyConfig CharacterCustomPropertyConfig;

        // Maps a property's concrete class to its type. OnLoad does not clear it; a rebuild
        // overwrites matching keys.
        private Dictionary<Type,CharacterCustomPropertyType> typeMapper = new Dictionary<Type, CharacterCustomPropertyType>();
        // Integer property types whose product class implements ICustomCharacterAnimation,
        // appended while factories are created.
        public List<int> CustomAnimationTypes = new List<int>();

        private static void InitFactoryList()
        {
            if (propertyFactoryList != null)
            {
                return;
            }
            propertyFactoryList = new List<Type>();
            var types = typeof(AbstractCharacterPropertyFactory).Assembly.GetTypes();
            foreach (var item in types)
            {
                // Accepts only concrete, non-generic subclasses from the base factory's assembly,
                // which excludes intermediate bases such as FloatPropertyFactory.
                if (!item.IsAbstract && !item.IsGenericType && item.IsSubclassOf(typeof(AbstractCharacterPropertyFactory)))
                {
                    propertyFactoryList.Add(item);
                }
            }
        }

        private void InitPropertyFactories()
        {
            if (propertyFactoryDict != null)
            {
                return;
            }
            InitFactoryList();
            propertyFactoryDict = new Dictionary<CharacterCustomPropertyType, AbstractCharacterPropertyFactory>();
            foreach (var item in propertyFactoryList)
            {
                // A factory that throws during construction or Init is logged and skipped while
                // the loop goes on; mappings already written for it remain.
                try
                {
                    AbstractCharacterPropertyFactory factory = (AbstractCharacterPropertyFactory)Activator.CreateInstance(item);
                    // When two factories report the same PropertyType, the one created later
                    // replaces the earlier one.
                    propertyFactoryDict[factory.PropertyType] = factory;
                    typeMapper[factory.ProductType] = factory.PropertyType;
                    if (typeof(ICustomCharacterAnimation).IsAssignableFrom(factory.ProductType))
                    {
                        CustomAnimationTypes.Add((int)factory.PropertyType);
                    }
                    // Init runs after the factory is registered, and in OnLoad after the config
                    // dictionary has been filled.
                    factory.Init();
                }
                catch (Exception e)
                {
                    Debug.LogException(e);
                }
            }
        }

        protected override void OnLoad()
        {
            base.OnLoad();
            
            propertyFactoryDict = null;
            
            CustomPropertyConfigDic.Clear();
                CharacterCustomPropertyConfig =  GetConfig<CharacterCustomPropertyConfig>();
                // Second-list blocks are added after first-list blocks, so on a shared name the
                // second-list block wins.
                foreach (var item in CharacterCustomPropertyConfig.ConfigBlocks1)
                {
                    if (!string.IsNullOrEmpty(item.ConfigName))
                    {
                        CustomPropertyConfigDic[item.ConfigName] = item;
                    }
                }
                
                foreach (var item in CharacterCustomPropertyConfig.ConfigBlocks2)
                {
                    if (!string.IsNullOrEmpty(item.ConfigName))
                    {
                        CustomPropertyConfigDic[item.ConfigName] = item;
                    }
                }
                
                // Sorted by order, the first block gets 0, the second −0.001 and the third −0.002.
                // OrderBy is stable, so ties keep list order. Config properties add this offset to
                // their behaviour priority.
                int order = 0;
                foreach (var configBlock in CharacterCustomPropertyConfig.ConfigBlocks1.OrderBy(c => c.order))
                {
                    configBlock.deltaPriority = -(order * 0.001f);
                    order++;
                }
                
              
                InitPropertyFactories();
        }
        
        // An unknown type logs an error and returns null.
        public ICharacterCustomProperty CreateProperty(CharacterCustomPropertyType characterCustomPropertyType)
        {
            InitPropertyFactories();
            if (!propertyFactoryDict.TryGetValue(characterCustomPropertyType, out var factory))
            {
                Debug.LogError($"无效属性 {characterCustomPropertyType}");
                return null;
            }
            return factory.CreateNewProperty();
        }
        
        // Returns null without logging when the class is unmapped or its type has no factory.
        public ICharacterCustomProperty CreateProperty(Type productType)
        {
            InitPropertyFactories();
            if (!typeMapper.TryGetValue(productType, out var type))
            {
                return null;
            }

            if (!propertyFactoryDict.TryGetValue(type, out var factory))
            {
                return null;
            }
            return factory.CreateNewProperty();
        }
        
        public bool TryGetPropertyFactory(CharacterCustomPropertyType type, out AbstractCharacterPropertyFactory propertyFactory)
        {
            InitPropertyFactories();
            if (!propertyFactoryDict.TryGetValue(type, out propertyFactory))
            {
                // The out value is set to null explicitly on a miss.
                propertyFactory = null;
                return false;
            }
            return true;
        }

        public bool TryGetPropertyTypeFromProductType(Type productType, out CharacterCustomPropertyType propertyType)
        {
            InitPropertyFactories();
            return this.typeMapper.TryGetValue(productType, out propertyType);
        }
    }
}
