// Stand-in for the Odin Inspector add-on: Sirenix.OdinInspector attributes (inspector-only markers, kept as plain attributes).
using System;

namespace Sirenix.OdinInspector
{
    public enum TitleAlignments { Left, Centered, Right, Split }

    [AttributeUsage(AttributeTargets.All, AllowMultiple = true)]
    public abstract class PropertyGroupAttribute : Attribute
    {
        public string GroupID;
        public float Order;

        public PropertyGroupAttribute(string groupId) : this(groupId, 0f) { }

        public PropertyGroupAttribute(string groupId, float order)
        {
            GroupID = groupId;
            Order = order;
        }

        /// <summary>Merges the settings of another use of the same group into this one.</summary>
        protected virtual void CombineValuesWith(PropertyGroupAttribute other) { }
    }

    /// <summary>
    /// Unlike Odin's FoldoutGroupAttribute, this one has no Expanded setting and does not override
    /// CombineValuesWith, so several uses of the same group merge no settings here.
    /// </summary>
    public class FoldoutGroupAttribute : PropertyGroupAttribute
    {
        public FoldoutGroupAttribute(string groupName, float order = 0f) : base(groupName, order) { }
    }

    [AttributeUsage(AttributeTargets.All, AllowMultiple = true)]
    public class LabelTextAttribute : Attribute
    {
        public string Text;
        public LabelTextAttribute(string text) { Text = text; }
    }

    [AttributeUsage(AttributeTargets.All, AllowMultiple = true)]
    public class ShowIfAttribute : Attribute
    {
        public string Condition;
        public object Value;
        public ShowIfAttribute(string condition) { Condition = condition; }
        public ShowIfAttribute(string condition, object optionalValue) { Condition = condition; Value = optionalValue; }
    }

    [AttributeUsage(AttributeTargets.Method)]
    public class ButtonAttribute : Attribute
    {
        public string Name;
        public ButtonAttribute() { }
        public ButtonAttribute(string name) { Name = name; }
    }

    [AttributeUsage(AttributeTargets.All)]
    public class ListDrawerSettingsAttribute : Attribute
    {
        public bool ShowFoldout = true;
        public bool ShowIndexLabels;
    }

    [AttributeUsage(AttributeTargets.All)]
    public class GUIColorAttribute : Attribute
    {
        public float R, G, B, A;
        public GUIColorAttribute(float r, float g, float b, float a = 1f) { R = r; G = g; B = b; A = a; }
    }

    [AttributeUsage(AttributeTargets.All)]
    public class TypeRegistryItemAttribute : Attribute
    {
        public string registryName;
        public string category;
    }

    [AttributeUsage(AttributeTargets.All)] public class ReadOnlyAttribute : Attribute { }
    [AttributeUsage(AttributeTargets.All)] public class HideLabelAttribute : Attribute { }
    [AttributeUsage(AttributeTargets.All)] public class HideInEditorModeAttribute : Attribute { }
    [AttributeUsage(AttributeTargets.All)] public class DisplayAsStringAttribute : Attribute { }
    [AttributeUsage(AttributeTargets.Class)] public class DontApplyToListElementsAttribute : Attribute { }

    public struct ValueDropdownItem<T>
    {
        public string Text;
        public T Value;
        public ValueDropdownItem(string text, T value) { Text = text; Value = value; }
        public override string ToString() => Text ?? Value?.ToString() ?? "";
    }
}
