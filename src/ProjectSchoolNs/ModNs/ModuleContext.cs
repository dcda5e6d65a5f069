/*
 * Records, for each mod context, the game module types it registered, and raises an event for each
 * real addition or removal. GameModules holds live instances by type and loses a type's instance
 * when that type is unregistered. Invalid or duplicate registrations return silently without an
 * event.
 */
using System;
using System.Collections.Generic;
using ProjectSchoolModNs;
using ProjectSchoolModNs.Publish;

namespace ProjectSchoolNs.ModNs
{
    /// <summary>
    /// 模组登记的游戏模块类型；ModModule 按这里的类型创建模块实例并转发生命周期
    /// </summary>
    public class ModuleContext : M_IModuleContext
    {
        /// <summary>
        /// 每个模组登记的模块类型
        /// </summary>
        public readonly Dictionary<IModContext, List<Type>> ModuleTypes = new Dictionary<IModContext, List<Type>>();

        /// <summary>
        /// 当前存在的模块实例
        /// </summary>
        public readonly Dictionary<Type, M_IGameModule> GameModules = new Dictionary<Type, M_IGameModule>();

        public event Action<IModContext, Type> OnRegisterModule;

        public event Action<IModContext, Type> OnUnregisterModule;

        public void RegisterModule(IModContext modContext, Type moduleType)
        {
            // Null arguments and types that do not implement M_IGameModule are ignored.
            if (modContext == null || moduleType == null || !typeof(M_IGameModule).IsAssignableFrom(moduleType))
            {
                return;
            }

            if (!ModuleTypes.TryGetValue(modContext, out var types))
            {
                ModuleTypes[modContext] = types = new List<Type>();
            }

            // A repeat registration by the same mod does nothing and raises no second event.
            // Another mod may still list the same type in its own list.
            if (types.Contains(moduleType))
            {
                return;
            }

            types.Add(moduleType);
            OnRegisterModule?.Invoke(modContext, moduleType);
        }

        public void UnregisterModule(IModContext modContext, Type moduleType)
        {
            // Unknown contexts and types that context never registered return quietly.
            if (modContext == null || !ModuleTypes.TryGetValue(modContext, out var types) || !types.Remove(moduleType))
            {
                return;
            }

            // An empty list is removed, so ModuleTypes only holds contexts with at least one type.
            if (types.Count == 0)
            {
                ModuleTypes.Remove(modContext);
            }

            // GameModules is keyed by type alone, so this removes the instance even if another
            // context still lists the same type.
            GameModules.Remove(moduleType);
            OnUnregisterModule?.Invoke(modContext, moduleType);
        }
    }
}
