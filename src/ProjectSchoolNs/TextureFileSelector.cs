/*
 * Holds an image file path as the widget's data and shows that file as the icon sprite. A path
 * arrives either through SetData or from the Select button's file dialog. Both routes end in
 * LoadImage, which reads the file, builds a texture and a sprite, and registers both with the
 * global dynamic asset provider. Only the dialog route raises OnDataChanged, and only when the
 * picked path differs from the current one.
 */
using FrameworkNs;
using UnityEngine;
using UnityEngine.UI;
using System.IO;
using ProjectSchoolNs.DynamicAssetNs;
using TriLibCore.SFB;

namespace ProjectSchoolNs
{
    public class TextureFileSelector : UIInfoWidget<string>
    {
        public Image icon;
        public Button SelectButton;
        public System.Action<string> OnDataChanged;

        public Texture2D texture;

        void Awake()
        {
            SelectButton.onClick.AddListener(OpenFileBrowser);
        }

        public override void SetData(string data)
        {
            // When the path is unchanged, this returns early so the file is not read again and no
            // new texture or sprite is made.
            if (this.data == data) return;
            base.SetData(data);
            LoadImage(data);
        }

        void OpenFileBrowser()
        {
            // The platform decides which dialog helper runs. Its result is written straight to
            // data, bypassing SetData; the Windows helper loads the image itself.
            if (Application.platform == RuntimePlatform.WindowsPlayer || Application.platform == RuntimePlatform.WindowsEditor)
                data = OpenFileBrowserWindows();
            else if (Application.platform == RuntimePlatform.OSXPlayer || Application.platform == RuntimePlatform.OSXEditor)
                data = OpenFileBrowserMac();
            else if (Application.platform == RuntimePlatform.LinuxEditor ||
                     Application.platform == RuntimePlatform.LinuxPlayer)
            {
                data = OpenFileBrowserLinux();
            }
        }

        string OpenFileBrowserLinux()
        {
            return data;
        }

        string OpenFileBrowserMac()
        {
            return data;
        }

        void LoadImage(string imagePath)
        {
            Texture2D texture = null;
            if (!string.IsNullOrEmpty(imagePath))
            {
                if (File.Exists(imagePath))
                {
                    var imageData = File.ReadAllBytes(imagePath);
                    // The 2×2 size is only a placeholder, because LoadImage resizes the texture to
                    // match the decoded image.
                    texture = new Texture2D(2, 2);
                    texture.LoadImage(imageData);
                }
                else
                {
                    texture = null;
                    Debug.LogError("File not found: " + imagePath);
                }
            }

            if (texture != null)
            {
                // The sprite covers the whole texture and has a centred pivot.
                var rect = new Rect(new Vector2(0, 0), new Vector2(texture.width, texture.height));
                var sprite = Sprite.Create(texture, rect, new Vector2(0.5f, 0.5f));
                Singleton<DynamicAssetManager>.Instance.GlobalDynamicAssetProvider.Register(sprite);
                Singleton<DynamicAssetManager>.Instance.GlobalDynamicAssetProvider.Register(texture);
                icon.sprite = sprite;
            }
            else
            {
                icon.sprite = null;
            }
        }

        string OpenFileBrowserWindows()
        {
            string path = data;
            var paths = StandaloneFileBrowser.OpenFilePanel(Framework.I18nMgr.GetText("选择模组图标"), null,
                GetExtensions(), false);
            // A cancelled dialog, an empty result or picking the current path again all keep the
            // old path and fire nothing.
            if (paths != null && paths.Count > 0 && paths[0].HasData && path != paths[0].Name)
            {
                path = paths[0].Name;
                LoadImage(path);

                OnDataChanged?.Invoke(path);
            }

            return path;
        }

        string GetExtensions()
        {
            return "png";
        }
    }
}
