/*
 * A localizable string stored as a key and a fallback value. GetText and GetFormartText go through
 * Framework.I18nMgr only when the key is set, is not IgnoreTranslation and the manager exists;
 * otherwise the stored value is used as is. Equality and hashing use both fields.
 */
using System;
using FrameworkNs;
using FrameworkNs.ConfigNs;
using FrameworkNs.UtilitiesNs;
using Zennerix;
using UnityEngine;

namespace ProjectSchoolNs
{
    [Serializable]
    [I18nText(isRoad:true)]
    public struct I18nText : IEquatable<I18nText>
    {
        /// <summary>
        /// Key stays null, so GetText always returns the value unchanged:
        /// NewRawValue("Hi").GetText() gives "Hi".
        /// </summary>
        public static I18nText NewRawValue(string value)
        {
            return new I18nText(null,value);
        }
        public static I18nText NewUniqueText( string value)
        {
            return new I18nText(Utilities.NewUniqueStringId(), value);
        }
        public bool IsEmpty => string.IsNullOrEmpty(Key) &&  string.IsNullOrEmpty(Value);
        /// <summary>
        /// True for text that never reaches the manager, e.g. Key "&lt;IGNORE&gt;" with Value "Hi".
        /// IsValid is the exact opposite of IsEmpty.
        /// </summary>
        public bool IsRawValue => (string.IsNullOrEmpty(Key) || Key == IgnoreTranslation) && !string.IsNullOrEmpty(Value);
        public bool IsValid => !string.IsNullOrEmpty(Key) || !string.IsNullOrEmpty(Value); 

        public I18nText(string key, string value)
        {
            Key = key;
            Value = value;
        }

        /// <summary>
        /// Uses one string as both key and fallback, so the fallback text equals the key.
        /// </summary>
        public I18nText(string kv)
        {
            Key = kv;
            Value = kv;
        }

        [UniqueId]
        public string Key;
        public string Value;

        public const string IgnoreTranslation = "<IGNORE>";
        public string GetText()
        {
            if (string.IsNullOrEmpty(Key) || Key == IgnoreTranslation) return Value;
            if (Framework.I18nMgr == null) return Value;
            return Framework.I18nMgr.GetText(Key, Value);
        }

        /// <summary>
        /// The fallback path formats Value directly, so Value must be a valid format string for the
        /// given arguments.
        /// </summary>
        public string GetFormartText(params object[] objects)
        {
            if (string.IsNullOrEmpty(Key) || Framework.I18nMgr == null || Key == IgnoreTranslation)
            {
                return string.Format(Value, objects);
            }
            return Framework.I18nMgr.GetFormartText(Key, Value, objects);
        }
        
        public bool Equals(I18nText other)
        {
            return Key == other.Key && Value == other.Value;
        }

        public override bool Equals(object obj)
        {
            return obj is I18nText other && Equals(other);
        }

        public override int GetHashCode()
        {
            return HashCode.Combine(Key, Value);
        }
    }
}
