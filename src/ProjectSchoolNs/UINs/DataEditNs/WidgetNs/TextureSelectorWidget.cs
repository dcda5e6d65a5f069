/*
 * Lets the user choose an image file, shows it as a sprite and raises OnValueChanged with the new
 * path. SetData and the Windows file browser both go through LoadSprite, which releases the
 * previous sprite before loading the next. Sprites that TextureUtility reports as internal are
 * never destroyed here; others are destroyed together with their asset. Validation rests on
 * TextureUtility's path check, not on whether loading produced a sprite.
 */
using System.IO;
using ProjectSchoolNs.UtilitiesNs;
using UnityEngine;
using System;
using UnityEngine.UI;
using TMPro;
using FrameworkNs;

namespace ProjectSchoolNs.UINs.DataEditNs.WidgetNs
{
    public class TextureSelectorWidget : BaseWidget
    {
        public event Action<TextureSelectorWidget, string> OnValueChanged;

        [SerializeField]
        private Image img;

        [SerializeField]
        private Button selectBtn;
        [SerializeField]
        private GameObject emptyGo;
        [SerializeField]
        private GameObject contentGo;

        /// <summary>
        /// 是否内部图像
        /// </summary>
        private bool isInternal;
        /// <summary>
        /// 当前精灵
        /// </summary>
        private Sprite sprite;

        private string currentPath;

        public string CurrentPath => currentPath;

        public bool IsValidPath => TextureUtility.IsValidSpritePath(currentPath);

        protected override void Awake()
        {
            base.Awake();
            if (selectBtn)
            {
                selectBtn.onClick.AddListener(OnClickSelect);
            }
        }

        /// <summary>
        /// 设置数据
        /// </summary>
        /// <param name="spritePath"></param>
        public void SetData(string spritePath, bool notify = false)
        {
            // Reloads the sprite even when the path matches the current one; the event is raised
            // only when notify is true.
            currentPath = spritePath;
            LoadSprite(currentPath);
            UpdateState(true);
            if (notify)
            {
                OnValueChanged?.Invoke(this, currentPath);
            }
        }

        protected override bool IsValid(out bool hasBeenConfigured)
        {
            // Configured means a path is set; validity comes from
            // TextureUtility.IsValidSpritePath, so a configured path can still be invalid.
            hasBeenConfigured = !string.IsNullOrEmpty(currentPath);
            return TextureUtility.IsValidSpritePath(currentPath);
        }

        private void OnClickSelect()
        {
            if (Application.platform == RuntimePlatform.WindowsEditor
                || Application.platform == RuntimePlatform.WindowsPlayer)
            {
                OpenFileBrowserWindows();
            }
        }

        /// <summary>
        /// 默认销毁时释放资源
        /// </summary>
        private void OnDestroy()
        {
            if (sprite != null)
            {
                if (!isInternal)
                {
                    // The true argument allows destroying an asset; internal sprites are skipped
                    // and only the reference is dropped.
                    GameObject.DestroyImmediate(sprite, true);
                }
                this.sprite = null;
            }
        }

        /// <summary>
        /// 加载图像
        /// </summary>
        /// <param name="imagePath"></param>
        private void LoadSprite(string imagePath)
        {
            // The old sprite has to be released before the call below, because that call
            // overwrites isInternal for the new sprite.
            if (sprite != null)
            {
                if (!isInternal)
                {
                    GameObject.DestroyImmediate(sprite, true);
                }
                this.sprite = null;
            }
            sprite = TextureUtility.LoadSprite(imagePath, out isInternal);
            img.sprite = this.sprite;
            if (emptyGo)
            {
                // A Unity object converts to false when it is null or destroyed, so a failed load
                // shows the empty panel.
                emptyGo.SetActive(!this.sprite);
            }
            if (contentGo)
            {
                contentGo.SetActive(this.sprite);
            }
        }

        /// <summary>
        /// 打开文件浏览器
        /// </summary>
        private void OpenFileBrowserWindows()
        {
            string title = Framework.I18nMgr.GetText("选择图标");
            string directory = string.IsNullOrEmpty(currentPath) ? "" : Path.GetDirectoryName(currentPath);
            var paths = TriLibCore.SFB.StandaloneFileBrowser.OpenFilePanel(title, directory,
                new TriLibCore.SFB.ExtensionFilter[] { new(default, "png", "jpg", "exr", "tag") }, false);
            if (paths == null || paths.Count <= 0 || !paths[0].HasData)
            {
                UpdateState(true);
                return;
            }
            var newPath = paths[0].Name;
            // For the same path, nothing reloads and no event is raised.
            if (currentPath == newPath)
            {
                UpdateState(true);
                return;
            }
            currentPath = newPath;

            // The sprite is loaded before the event, so listeners see the updated image.
            LoadSprite(currentPath);

            OnValueChanged?.Invoke(this, currentPath);
            UpdateState(true);
        }
    }
}
