/*
 * Serializable pair of a string name and a Unity Sprite.
 */
using System;
using UnityEngine;

namespace ProjectSchoolNs.AssetNs
{
    [Serializable]
    public struct SpriteItem
    {
        public string Name;
        public Sprite Sprite;
    }
}
