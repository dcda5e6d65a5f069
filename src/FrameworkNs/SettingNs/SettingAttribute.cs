using System;

namespace FrameworkNs.SettingNs
{
    /// <summary>
    /// Names the file an ISetting is saved in (the type's name when absent). A global setting is
    /// kept once for the machine rather than per user.
    /// </summary>
    [AttributeUsage(AttributeTargets.Class)]
    public class SettingAttribute : Attribute
    {
        public string Name { get; }

        public bool Global { get; }

        public SettingAttribute(string name, bool global = false)
        {
            Name = name;
            Global = global;
        }
    }
}
