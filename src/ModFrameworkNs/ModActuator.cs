/*
 * Drives one mod's lifetime. Setup asks ModFunctionFactory for all of the mod's functions and
 * calls Init on each with one shared ModFunctionContext. Shutdown disposes them in reverse order
 * and empties the list. IsSetup guards both calls, so a repeated call does nothing and Shutdown
 * before Setup is ignored.
 */
using System;
using System.Collections.Generic;
using ModFrameworkNs.Publish;
using UnityEngine;

namespace ModFrameworkNs
{
    /// <summary>
    /// 运行一个模组：启动时由各功能工厂创建它的功能并逐个初始化，停止时逐个释放
    /// </summary>
    public class ModActuator
    {
        private readonly List<IModFunction> functions = new List<IModFunction>();

        public IMod Mod { get; }

        public IModRunnerContext RunnerContext { get; }

        public bool IsSetup { get; private set; }

        public IReadOnlyList<IModFunction> Functions => functions;

        public ModActuator(IMod mod, IModRunnerContext runnerContext)
        {
            Mod = mod;
            RunnerContext = runnerContext;
        }

        public void Setup()
        {
            if (IsSetup)
            {
                return;
            }

            IsSetup = true;
            functions.Clear();
            ModFunctionFactory.CreateAllFunctions(Mod, functions);
            var context = new ModFunctionContext(Mod, RunnerContext);
            foreach (var function in functions)
            {
                // A function whose Init throws is only logged and stays in the list, so it is
                // still disposed at Shutdown.
                try
                {
                    function.Init(context);
                }
                catch (Exception e)
                {
                    LogError(e.ToString());
                }
            }
        }

        public void Shutdown()
        {
            if (!IsSetup)
            {
                return;
            }

            IsSetup = false;
            // Disposes in reverse of creation order; a failing Dispose is logged and the remaining
            // functions are still released.
            for (int i = functions.Count - 1; i >= 0; i--)
            {
                try
                {
                    functions[i].Dispose();
                }
                catch (Exception e)
                {
                    LogError(e.ToString());
                }
            }

            functions.Clear();
        }

        public virtual void Log(string message)
        {
            Debug.Log(message);
        }

        public virtual void LogWarning(string message)
        {
            Debug.LogWarning(message);
        }

        /// <summary>
        /// Errors caught in Setup and Shutdown go through this method, so an override receives them
        /// too.
        /// </summary>
        public virtual void LogError(string message)
        {
            Debug.LogError(message);
        }
    }
}
