using System.IO;
using FrameworkNs;
using ModFrameworkNs;
using ModFrameworkNs.Publish;
using ProjectSchoolNs.AssetNs;
using ProjectSchoolNs.DynamicAssetNs;
using UnityEngine;

namespace ProjectSchoolNs.UtilitiesNs
{
    public static class TextureUtility
    {
        public const string InternalSpritePathFlag = "InternalSprite:";

        public static Sprite LoadImageSprite(string imagePath, System.Func<Texture2D> Checker = null)
        {
            Texture2D tex2d = LoadImage(imagePath, Checker);
            return Sprite.Create(tex2d, new Rect(0, 0, tex2d.width, tex2d.height), new Vector2(0.5f, 0.5f));
        }
        
        public static Texture2D LoadImage(string imagePath, System.Func<Texture2D> Checker = null)
        {
            Texture2D tex2d = null;

            if (File.Exists(imagePath))
            {
                byte[] bytes = File.ReadAllBytes(imagePath);
                tex2d = new Texture2D(1,1,TextureFormat.RGBA32,false, false);
                tex2d.LoadImage(bytes);
            }
            else
            {
                tex2d = new Texture2D(1, 1);
            }

            #if !EditorProxy
            tex2d.filterMode = FilterMode.Point;
            #endif
            Singleton<DynamicAssetManager>.Instance.GlobalDynamicAssetProvider.Register(tex2d);
            return tex2d;
        }

        public static string ToSpritePathString(this Sprite sprite)
        {
            if (!sprite)
            {
                return null;
            }
            
            return InternalSpritePathFlag + sprite.name;
        }

        public static Sprite LoadSprite(string spritePath, out bool isInternal)
        {
            isInternal = false;
            if (string.IsNullOrEmpty(spritePath))
            {
                return null;
            }

            if (spritePath.StartsWith(InternalSpritePathFlag))
            {
                isInternal = true;
                return SpriteTable.GetSprite(spritePath.Substring(InternalSpritePathFlag.Length));
            }

            if (!File.Exists(spritePath))
            {
                return null;
            }

            var fileData = File.ReadAllBytes(spritePath);
            Texture2D tex2d = new Texture2D(2, 2);             // Create a texture. Size is not relevant.
            tex2d.LoadImage(fileData);            // This will auto-resize the texture dimensions.
            #if !EditorProxy
            tex2d.filterMode = FilterMode.Point;
            #endif
            Singleton<DynamicAssetManager>.Instance.GlobalDynamicAssetProvider.Register(tex2d);
            var sprite = Sprite.Create(tex2d, new Rect(0, 0, tex2d.width, tex2d.height), new Vector2(0.5f, 0.5f));
            Singleton<DynamicAssetManager>.Instance.GlobalDynamicAssetProvider.Register(sprite);
            return sprite;
        }

        public static Sprite LoadSpriteWithFolder(string spriteLocalPath, string folder, out bool isLocal)
        {
            return LoadSpriteWithFolder(spriteLocalPath, folder, null, out isLocal);
        }
        
        public static Sprite LoadSpriteWithFolder(string spriteLocalPath, string folder,int width, int height, out bool isLocal)
        {
            return LoadSpriteWithFolder(spriteLocalPath, folder, texture =>
            {
                if (texture.width == width && texture.height == height)
                {
                    return texture;
                }
                return ResizeTexture(texture, width, height, true);
            }, out isLocal);
        }
        
        public static Sprite LoadSpriteWithFolder(string spriteLocalPath, string folder, System.Func<Texture2D, Texture2D> texturePostProcess, out bool isLocal)
        {
            isLocal = false;
            if (string.IsNullOrEmpty(spriteLocalPath))
            {
                return null;
            }

            if (spriteLocalPath.StartsWith(InternalSpritePathFlag))
            {
                isLocal = true;
                return SpriteTable.GetSprite(spriteLocalPath.Substring(InternalSpritePathFlag.Length));
            }
            
            string spritePath = Path.Combine(folder, spriteLocalPath);
            if (!File.Exists(spritePath))
            {
                return null;
            }
            
            var fileData = File.ReadAllBytes(spritePath);
            Texture2D tex2d = new Texture2D(2, 2);             // Create a texture. Size is not relevant.
            tex2d.LoadImage(fileData);            // This will auto-resize the texture dimensions.
            #if !EditorProxy
            tex2d.filterMode = FilterMode.Point;
            #endif
            if (texturePostProcess != null)
            {
                tex2d = texturePostProcess(tex2d);
            }
            Singleton<DynamicAssetManager>.Instance.GlobalDynamicAssetProvider.Register(tex2d);
            var sprite = Sprite.Create(tex2d, new Rect(0, 0, tex2d.width, tex2d.height), new Vector2(0.5f, 0.5f));
            Singleton<DynamicAssetManager>.Instance.GlobalDynamicAssetProvider.Register(sprite);
            return sprite;
        }

        public static Texture2D ResizeTexture(Texture2D originalTexture, int width, int height, bool destoryOriginal)
        {
            RenderTexture renderTexture = new RenderTexture(width, height, 24);
            RenderTexture.active = renderTexture;
            Graphics.Blit(originalTexture, renderTexture);
            Texture2D resized = new Texture2D(width, height, originalTexture.format, false);
            resized.ReadPixels(new Rect(0, 0, width, height), 0, 0);
            resized.Apply();
            resized.filterMode = FilterMode.Point;
            RenderTexture.active = null;
            renderTexture.Release();
            UnityEngine.Object.DestroyImmediate(renderTexture, true);
            if (destoryOriginal)
            {
                UnityEngine.Object.DestroyImmediate(originalTexture, true);
            }
            return resized;
        }

        public static bool IsValidSpritePath(string spritePath)
        {
            if (string.IsNullOrEmpty(spritePath))
            {
                return false;
            }
            
            if (spritePath.StartsWith(InternalSpritePathFlag))
            {
                return SpriteTable.GetSprite(spritePath.Substring(InternalSpritePathFlag.Length)) != null;
            }
            
            return File.Exists(spritePath);
        }

        public static string TryCopySpriteToLocalByFileName(this ModAssetBase modAsset, string spritePath, out string localSpritePath)
        {
            localSpritePath = null;
            if (string.IsNullOrEmpty(spritePath))
            {
                return null;
            }

            if (spritePath.StartsWith(InternalSpritePathFlag))
            {
                Sprite sprite = SpriteTable.GetSprite(spritePath[InternalSpritePathFlag.Length..]);
                if (sprite)
                {
                    localSpritePath = spritePath;
                    return spritePath;
                }
            }
            
            return ModAssetCreatorHandleUtil.TryCopyFileToLocalByFileName(modAsset, spritePath, out localSpritePath);
        }

        public static string GetExistSpritePathOrEmpty(this ModAssetBase modAsset, string existSpritePath)
        {
            if (string.IsNullOrEmpty(existSpritePath))
            {
                return null;
            }
            
            if (existSpritePath.StartsWith(InternalSpritePathFlag))
            {
                Sprite sprite = SpriteTable.GetSprite(existSpritePath[InternalSpritePathFlag.Length..]);
                if (sprite)
                {
                    return existSpritePath;
                }
            }

            return ModAssetCreatorHandleUtil.GetExistFilePathOrEmpty(modAsset, existSpritePath);
        }
    }
}
