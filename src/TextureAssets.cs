/*
 * Serializable pair of texture references: a base map and a specular map.
 */
using UnityEngine;

[System.Serializable]
public class TextureAssets
{
    public Texture2D baseMAP;
    public Texture2D SpecularMap;
}
