/*
 * Keeps a static list holding one instance of each concrete ModFunctionFactory subclass found in
 * registered assemblies. CreateAllFunctions asks every factory, in registration order, to add the
 * functions it offers for a mod into one shared collection.
 */
using System;
using System.Collections.Generic;
using System.Reflection;

namespace ModFrameworkNs.Publish
{
    /// <summary>
    /// 按模组内容决定提供哪些功能；RegisterAssembly 登记程序集中的全部工厂
    /// </summary>
    public abstract class ModFunctionFactory
    {
        private static readonly List<ModFunctionFactory> factories = new List<ModFunctionFactory>();

        public abstract void CreateFunctions(IMod mod, ICollection<IModFunction> functions);

        public static void RegisterAssembly(Assembly assembly)
        {
            foreach (var type in assembly.GetTypes())
            {
                // Skipping classes already registered makes registering the same assembly twice
                // harmless.
                if (type.IsAbstract || type.IsGenericTypeDefinition || !typeof(ModFunctionFactory).IsAssignableFrom(type) ||
                    factories.Exists(t => t.GetType() == type))
                {
                    continue;
                }

                // Passing true lets a non-public parameterless constructor be used.
                factories.Add((ModFunctionFactory)Activator.CreateInstance(type, true));
            }
        }

        /// <summary>
        /// 全部工厂为这个模组创建的功能
        /// </summary>
        public static void CreateAllFunctions(IMod mod, ICollection<IModFunction> functions)
        {
            foreach (var factory in factories)
            {
                factory.CreateFunctions(mod, functions);
            }
        }
    }
}
