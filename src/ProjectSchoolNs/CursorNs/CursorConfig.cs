/*
 * Maps each cursor state to a texture and hotspot, with alternative textures chosen by how many
 * whole times the screen height fits the reference height.
 */
using System;
using FrameworkNs.ConfigNs;
using UnityEngine;

namespace ProjectSchoolNs.CursorNs
{
    [CreateAssetMenu(menuName = "DataTable/Cursor/" + nameof(CursorConfig))]
    public class CursorConfig : ScriptableObject, IConfig
    {
        public CursorStateConfig[] CursorStateConfigs;

        public int BasicResolutionHeight = 1080;
    }

    [Serializable]
    public class CursorStateConfig
    {
        public CursorState State;
        public Texture2D CursorTex;
        public Vector2 Hotspot;
        public CursorTexScaleItem[] CursorTexs;
    }
}
