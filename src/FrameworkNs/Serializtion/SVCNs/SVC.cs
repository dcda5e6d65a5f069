/*
 * Keeps named values of four types in a flat list of name, type and text entries. Writes go
 * through Format, which converts the value to the stored type before rendering it. Reads go
 * through Parse, which turns the text back into the requested type and falls back to false, 0, 0f
 * or an empty string when it does not parse. Lookups scan the list and take the first entry with
 * exactly that name.
 */
using System;
using System.Collections.Generic;
using System.Globalization;

namespace FrameworkNs.Serializtion.SVCNs
{
    /// <summary>
    /// A serializable container of named values (strings, bools, ints and floats). Each value is
    /// kept with its type as invariant text, so the engine's serializer can store it.
    /// </summary>
    [Serializable]
    public class SVC
    {
        public enum ValueType
        {
            String,
            Bool,
            Int,
            Float,
        }

        [Serializable]
        public class Entry
        {
            public string Name;
            public ValueType Type;
            public string Value;
        }

        public List<Entry> entries = new List<Entry>();

        private Entry Find(string name)
        {
            return entries.Find(e => e.Name == name);
        }

        /// <summary>
        /// Any other type, such as double or long, throws here, so the generic SetValue and
        /// GetValue accept only bool, int, float and string.
        /// </summary>
        public static ValueType GetValueType(Type type)
        {
            if (type == typeof(bool)) return ValueType.Bool;
            if (type == typeof(int)) return ValueType.Int;
            if (type == typeof(float)) return ValueType.Float;
            if (type == typeof(string)) return ValueType.String;
            throw new ArgumentException("SVC cannot hold " + type);
        }

        /// <summary>
        /// Parses as the requested type, not the type stored in the entry. Text written as Int 3
        /// reads back as Float 3, while text written as Bool reads back as Int 0.
        /// </summary>
        internal static object Parse(ValueType type, string text)
        {
            switch (type)
            {
                case ValueType.Bool:
                    return bool.TryParse(text, out var b) && b;
                case ValueType.Int:
                    return int.TryParse(text, NumberStyles.Integer, CultureInfo.InvariantCulture, out var i) ? i : 0;
                case ValueType.Float:
                    return float.TryParse(text, NumberStyles.Float, CultureInfo.InvariantCulture, out var f) ? f : 0f;
                default:
                    return text ?? string.Empty;
            }
        }

        private static string Format(ValueType type, object value)
        {
            // A null value is kept as null text, which Parse later reads as false, 0, 0f or an
            // empty string.
            if (value == null)
            {
                return null;
            }
            // ChangeType makes the text match the entry's type, so an int 2 set as Float is stored
            // as "2" and 1.5f as "1.5" whatever the current culture is; a value that cannot be
            // converted, such as "abc" as Int, throws here.
            var converted = Convert.ChangeType(value, type switch
            {
                ValueType.Bool => typeof(bool),
                ValueType.Int => typeof(int),
                ValueType.Float => typeof(float),
                _ => typeof(string),
            }, CultureInfo.InvariantCulture);
            return Convert.ToString(converted, CultureInfo.InvariantCulture);
        }

        /// <summary>
        /// Stores the value under the name as the given type, replacing what was there.
        /// </summary>
        public void SetValue(string name, ValueType type, object value)
        {
            // Null or empty names are ignored without notice, so no entry is ever written with
            // them.
            if (string.IsNullOrEmpty(name))
            {
                return;
            }
            var entry = Find(name);
            if (entry == null)
            {
                entry = new Entry { Name = name };
                entries.Add(entry);
            }
            entry.Type = type;
            entry.Value = Format(type, value);
        }

        public void SetValue<T>(string name, T value)
        {
            SetValue(name, GetValueType(typeof(T)), value);
        }

        /// <summary>
        /// The value under the name read as the given type, or defaultValue when there is none.
        /// </summary>
        public object GetValue(string name, ValueType type, object defaultValue)
        {
            var entry = Find(name);
            return entry == null ? defaultValue : Parse(type, entry.Value);
        }

        public T GetValue<T>(string name, T defaultValue)
        {
            return (T)GetValue(name, GetValueType(typeof(T)), defaultValue);
        }

        public SVC GenericClone()
        {
            var clone = new SVC();
            foreach (var entry in entries)
            {
                clone.entries.Add(new Entry { Name = entry.Name, Type = entry.Type, Value = entry.Value });
            }
            return clone;
        }
    }
}
