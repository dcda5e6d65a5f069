/*
 * Lets a mod hang its own game module into the game by registering the module's type under the
 * mod's context. The module then receives the mod's context in OnCreate.
 */
using System;

namespace ProjectSchoolModNs.Publish
{
    /// <summary>
    /// 让模组把自己的游戏模块（M_IGameModule 的实现类）挂进游戏
    /// </summary>
    public interface M_IModuleContext
    {
        /// <summary>
        /// A Type is passed rather than an instance.
        /// </summary>
        void RegisterModule(IModContext modContext, Type moduleType);

        void UnregisterModule(IModContext modContext, Type moduleType);
    }

    /// <summary>
    /// 模组的游戏模块，随游戏模块的生命周期调用
    /// </summary>
    public interface M_IGameModule
    {
        void OnCreate(IModContext modContext);
        void OnLoad();
        void OnStart();
        void OnStop();
        void OnUnload();
        void OnDispose();
    }
}
