/*
 * Loads image files from disk into engine textures and sprites; a missing file yields null rather
 * than an error.
 */
using System.IO;
using UnityEngine;

namespace ModFrameworkNs.Publish
{
    /// <summary>
    /// 模组文件夹里的图片：PNG 读成贴图，贴图做成居中的 Sprite
    /// </summary>
    internal static class ModImage
    {
        /// <summary>
        /// 读图片文件，文件不存在时返回 null
        /// </summary>
        public static Texture2D LoadTexture(string path)
        {
            if (!File.Exists(path))
            {
                return null;
            }

            // The 1x1 size is only a starting size; LoadImage replaces it with the image's own
            // size.
            var texture = new Texture2D(1, 1, TextureFormat.RGBA32, false);
            texture.LoadImage(File.ReadAllBytes(path));
            return texture;
        }

        public static Sprite CreateSprite(Texture2D texture)
        {
            // The sprite covers the whole texture, with its pivot at the center.
            return Sprite.Create(texture, new Rect(0, 0, texture.width, texture.height), new Vector2(0.5f, 0.5f));
        }

        /// <summary>
        /// 读图片文件为 Sprite，文件不存在时返回 null
        /// </summary>
        public static Sprite LoadSprite(string path)
        {
            var texture = LoadTexture(path);
            return texture == null ? null : CreateSprite(texture);
        }
    }
}
