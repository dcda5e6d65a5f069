/*
 * Lets the user pick a 3D model file, loads it through a loader obtained from the ModelLoadManager
 * singleton, and exposes the loaded object along with a list of node names chosen by the Filter. A
 * path arrives either from SetData or from the Windows file browser, which both buttons open.
 * Either way, any previous loader is disposed, and LoadModel subscribes to the new loader's
 * completion and failure callbacks. Those callbacks move the LoadState to Loaded or Error, refresh
 * which child objects are shown, re-run validation and raise OnLoadStateChanged. OnValueChanged
 * carries the new path when the user picks a different file, or when SetData is called with notify
 * set.
 */
using System;
using System.Collections.Generic;
using System.IO;
using FrameworkNs;
using ProjectSchoolNs.ModNs.ModelNs;
using TMPro;
using UnityEngine;
using UnityEngine.UI;


namespace ProjectSchoolNs.UINs.DataEditNs.WidgetNs
{
    public class ModelWidget : BaseWidget
    {
        /// <summary>
        /// Chooses which components OnLoadCompleted collects names from: every Transform, only
        /// SkinnedMeshRenderers, or only MeshRenderers.
        /// </summary>
        public enum Filter
        {
            Transform,
            SkinMesh,
            Mesh,
        }

        /// <summary>
        /// Drives both RefreshDisplay and IsValid; only Loaded counts as valid.
        /// </summary>
        public enum LoadState
        {
            Empty,
            Loading,
            Loaded,
            Error
        }

        public event Action OnLoadStateChanged;
        public event Action<string> OnValueChanged;

        [SerializeField]
        private GameObject emptyGo;
        [SerializeField]
        private GameObject loadGo;
        [SerializeField]
        private GameObject contentGo;
        [SerializeField]
        private GameObject errorGo;
        [SerializeField]
        private TMP_Text modelNameTxt;
        [SerializeField]
        private Button selectBtn;
        [SerializeField]
        private Button repleceBtn;
        private IModelLoader modelLoader;
        /// <summary>
        /// Created once and afterwards only cleared, so the list returned by ModelNames stays the
        /// same instance across loads; it keeps duplicates when several nodes share a name.
        /// </summary>
        List<string> modelNames = new List<string>();
        private string modelPath;
        private LoadState state;
        public LoadState ModelState => state;
        private GameObject go;
        private Filter filter;
        public GameObject Go => go;

        /// <summary>
        /// 路径
        /// </summary>
        public string ModelPath => modelPath;

        /// <summary>
        /// 节点名字列表
        /// </summary>
        public List<string> ModelNames => modelNames;


        protected override void Awake()
        {
            base.Awake();
            if (selectBtn)
            {
                selectBtn.onClick.AddListener(OpenSelectList);
            }
            if (repleceBtn)
            {
                repleceBtn.onClick.AddListener(OpenSelectList);
            }
        }

        #region Display

        /// <summary>
        /// Each panel is optional and is toggled from state alone; contentGo stays on during
        /// Loading and Error too, so in state Error both contentGo and errorGo are active while
        /// emptyGo and loadGo are hidden.
        /// </summary>
        private void RefreshDisplay()
        {
            if (emptyGo)
            {
                emptyGo.SetActive(state == LoadState.Empty);
            }
            if (loadGo)
            {
                loadGo.SetActive(state == LoadState.Loading);
            }
            if (contentGo)
            {
                contentGo.SetActive(
                    state == LoadState.Loaded
                    || state == LoadState.Error
                    || state == LoadState.Loading);
            }
            if (errorGo)
            {
                errorGo.SetActive(
                    state == LoadState.Error);
            }
        }

        #endregion

        /// <summary>
        /// The old loader is disposed and the name list cleared before anything else. A null, empty
        /// or non-existent path ends in state Empty and starts no load. OnValueChanged fires only
        /// when notify is true, so saved data can be filled in silently.
        /// </summary>
        public void SetData(string modelPath, Filter filter, bool notify = false)
        {
            this.filter = filter;
            this.modelPath = modelPath;
            modelLoader?.Dispose();
            modelLoader = null;
            modelNames.Clear();
            if (string.IsNullOrEmpty(this.modelPath) || !File.Exists(modelPath))
            {
                state = LoadState.Empty;
                this.RefreshDisplay();
            }
            else
            {
                this.LoadModel();
            }

            UpdateState(true);
            if (notify)
            {
                OnValueChanged?.Invoke(modelPath);
            }
        }

        /// <summary>
        /// 加载模型
        /// </summary>
        private void LoadModel()
        {
            state = LoadState.Loading;
            this.RefreshDisplay();
            // The file name is written before loading finishes, and it is visible because
            // contentGo stays active during Loading.
            modelNameTxt.text = Path.GetFileName(modelPath);
            ModelLoadManager modelLoadManager = Singleton<ModelLoadManager>.Instance;
            modelLoader = modelLoadManager.CreateModelLoader("CharacterPart");
            // Handlers are attached before LoadModel is called, so a result reported during that
            // call still reaches this widget.
            modelLoader.OnLoadCompleted += OnLoadCompleted;
            modelLoader.OnLoadFaild += OnLoadFaild;
            modelLoader.LoadModel(modelPath, null);
        }

        /// <summary>
        /// 加载失败
        /// </summary>
        private void OnLoadFaild()
        {
            // The name list stays empty after a failure, and IsValid now reports false because
            // state is not Loaded.
            state = LoadState.Error;
            this.RefreshDisplay();
            UpdateState(true);
            OnLoadStateChanged?.Invoke();
        }

        private void OnLoadCompleted(GameObject obj)
        {
            modelNames.Clear();
            // The loaded object is hidden; the true argument in the searches below includes
            // inactive children, and without it nothing under this now inactive root would be
            // found.
            obj.SetActive(false);
            switch (filter)
            {
                case Filter.Transform:
                    // Includes the root's own Transform, so a model with root R and one child C
                    // gives [R, C].
                    foreach (var trans in obj.GetComponentsInChildren<Transform>(true))
                    {
                        modelNames.Add(trans.name);
                    }
                    break;
                case Filter.SkinMesh:
                    foreach (var skinnedMesh in obj.GetComponentsInChildren<SkinnedMeshRenderer>(true))
                    {
                        modelNames.Add(skinnedMesh.name);
                    }
                    break;
                case Filter.Mesh:
                    foreach (var meshRenderer in obj.GetComponentsInChildren<MeshRenderer>(true))
                    {
                        modelNames.Add(meshRenderer.name);
                    }
                    break;
                default:
                    break;
            }
            // The object is stored and the names filled before the state change and event, so
            // OnLoadStateChanged listeners already see ModelNames and Go updated.
            go = obj;
            state = LoadState.Loaded;
            this.RefreshDisplay();
            UpdateState(true);
            OnLoadStateChanged?.Invoke();
        }

        /// <summary>
        /// Only the Windows editor and player open a dialog; on other platforms both buttons do
        /// nothing.
        /// </summary>
        private void OpenSelectList()
        {
            if (Application.platform == RuntimePlatform.WindowsEditor
                || Application.platform == RuntimePlatform.WindowsPlayer)
            {
                OpenFileBrowserWindows();
            }
        }

        /// <summary>
        /// 校验
        /// </summary>
        /// <param name="hasBeenConfigured"></param>
        /// <returns></returns>
        protected override bool IsValid(out bool hasBeenConfigured)
        {
            // Configured means a path is set; validity also needs the file to still exist and the
            // load to have finished, so Loading and Error both fail.
            hasBeenConfigured = !string.IsNullOrEmpty(modelPath);
            return hasBeenConfigured && File.Exists(modelPath) && state == LoadState.Loaded;
        }

        /// <summary>
        /// 打开文件浏览器
        /// </summary>
        private void OpenFileBrowserWindows()
        {
            string title = Framework.I18nMgr.GetText("选择模型文件");
            // Starts the dialog in the current file's folder, or passes an empty directory when no
            // path is set.
            string directory = string.IsNullOrEmpty(modelPath) ? "" : Path.GetDirectoryName(modelPath);
            var paths = TriLibCore.SFB.StandaloneFileBrowser.OpenFilePanel(title, directory, new TriLibCore.SFB.ExtensionFilter[]
            {

                new TriLibCore.SFB.ExtensionFilter("", "fbx","gltf","glb","obj","stl","ply","3mf", "dae")
            }, false);
            // Cancelling or an empty selection keeps the current model and only re-runs
            // validation.
            if (paths == null || paths.Count <= 0 || !paths[0].HasData)
            {
                UpdateState(true);
                return;
            }
            string newPath = paths[0].Name;
            // Choosing the same file again neither reloads nor raises events.
            if (modelPath == newPath)
            {
                UpdateState(true);
                return;
            }

            modelPath = newPath;
            modelLoader?.Dispose();
            modelLoader = null;
            state = LoadState.Loading;
            LoadModel();

            // These events fire right after the load starts, so listeners see state Loading; the
            // later completion or failure raises OnLoadStateChanged again.
            OnValueChanged?.Invoke(modelPath);
            OnLoadStateChanged?.Invoke();
            UpdateState(true);
        }

        private void OnDestroy()
        {
            // Releases the active loader, if any.
            modelLoader?.Dispose();
            modelLoader = null;
        }
    }
}
