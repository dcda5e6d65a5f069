/*
 * Attribute that marks any code element with a Type and an optional keyword string, allowing at
 * most one per element.
 */
using System;
using UnityEngine;

namespace Zennerix
{
    [AttributeUsage(AttributeTargets.All, AllowMultiple = false)]
    public class UIPrefabAssetAttribute : Attribute
    {
        public Type type;
        public string KeyWord;

        public UIPrefabAssetAttribute(Type t, string KeyWord = null, bool ShowPreview = false)
        {
            type = t;
            this.KeyWord = KeyWord;
        }
    }
}
