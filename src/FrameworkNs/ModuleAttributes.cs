using System;

namespace FrameworkNs
{
    /// <summary>
    /// The module is loaded after the given modules and unloaded before them.
    /// </summary>
    [AttributeUsage(AttributeTargets.Class, AllowMultiple = true)]
    public class AfterAttribute : Attribute
    {
        public Type[] Types { get; }

        public AfterAttribute(params Type[] types)
        {
            Types = types ?? Array.Empty<Type>();
        }
    }

    /// <summary>
    /// The module is loaded after every module that does not carry this attribute, and unloaded
    /// before them.
    /// </summary>
    [AttributeUsage(AttributeTargets.Class)]
    public class AfterAllAttribute : Attribute
    {
    }

    /// <summary>
    /// The module is loaded before the given modules and unloaded after them.
    /// </summary>
    [AttributeUsage(AttributeTargets.Class, AllowMultiple = true)]
    public class BeforeAttribute : Attribute
    {
        public Type[] Types { get; }

        public BeforeAttribute(params Type[] types)
        {
            Types = types ?? Array.Empty<Type>();
        }
    }

    /// <summary>
    /// The module scenes a module lives in. -1 keeps the module in every scene; a module without
    /// the attribute lives in scene 0, the game world.
    /// </summary>
    [AttributeUsage(AttributeTargets.Class)]
    public class ModuleSceneAttribute : Attribute
    {
        public const int AnyScene = -1;
        public const int DefaultScene = 0;

        public int[] Scenes { get; }

        public ModuleSceneAttribute(params int[] scenes)
        {
            Scenes = scenes ?? Array.Empty<int>();
        }

        public bool Contains(int scene)
        {
            return Array.IndexOf(Scenes, AnyScene) >= 0 || Array.IndexOf(Scenes, scene) >= 0;
        }
    }

    /// <summary>
    /// Marks a sub-module class with the module that owns it; the owner adds it to its collection.
    /// </summary>
    [AttributeUsage(AttributeTargets.Class)]
    public class SubModuleOfAttribute : Attribute
    {
        public Type OwnerType { get; }

        public SubModuleOfAttribute(Type ownerType)
        {
            OwnerType = ownerType;
        }
    }
}
