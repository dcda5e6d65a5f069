/*
 * Builds the editor panel for a character part mod asset. Three widgets (model, base texture, mask
 * texture) and a complete-character toggle are bound to the creator's data through data handles. A
 * list of part config sub panels is kept in step with data.PartConfigs and with the base class's
 * editSubPanels. The model widget's load state gates the sub panels: they are interactable only
 * once a model has loaded, and each one gets that model's mesh names. Turning on
 * complete-character mode limits the asset to a single part config, and the add button follows
 * that rule.
 */
using System.Collections.Generic;
using System.IO;
using ProjectSchoolNs.CharacterNs;
using ProjectSchoolNs.UINs.DataEditNs.WidgetNs;
using UnityEngine;

namespace ProjectSchoolNs.UINs.ModNs
{
    /// <summary>
    /// Edits a CharacterPartModAsset.Creator, reaching it through the base class's data field.
    /// </summary>
    public class CharacterPartModAssetCreatorPanel : ModAssetEditPanelBase<CharacterPartModAsset.Creator>
    {
        [SerializeField]
        private ModelWidget modelWidget;
        [SerializeField]
        private TextureSelectorWidget basicTextureWidget;
        [SerializeField]
        private TextureSelectorWidget maskTextureWidget;
        [SerializeField]
        private ToggleWidget isCompleteCharacterWidget;
        /// <summary>
        /// Wraps the part config area; RefreshModelDisplay makes it interactable only while the
        /// model widget reports Loaded.
        /// </summary>
        [SerializeField]
        private CanvasGroup canvasGroup;
        [SerializeField]
        private Transform partListRoot;
        [SerializeField]
        private CharacterPartConfigEditSubPanel partConfigEditPrefab;
        
        /// <summary>
        /// Sub panels in the same order as data.PartConfigs and as their entries in editSubPanels;
        /// UpdatePartConfigs removes from both lists by the same index, so the orders must stay
        /// aligned.
        /// </summary>
        private List<CharacterPartConfigEditSubPanel> partConfigEditSubPanels =
            new List<CharacterPartConfigEditSubPanel>();
        [SerializeField]
        private UnityEngine.UI.Button addBtn;
        [SerializeField]
        private UnityEngine.UI.Button templateBtn;

        protected override void Awake()
        {
            base.Awake();
            // The buttons are optional in the prefab.
            if (addBtn)
                addBtn.onClick.AddListener(OnClickAdd);
            if (templateBtn)
                templateBtn.onClick.AddListener(InitFromTemplate);
        }

        protected override void OnInit()
        {
            base.OnInit();
            {
                // The model path is the only binding here without Optional(), so it is the one
                // field that must be filled for the completed check to pass.
                var moduleHandle = TakeDataHandle(modelWidget);
                if (moduleHandle.HasValue)
                {
                    var h = moduleHandle.Value;
                    var handle = h.ResetEdit((data,widget) =>
                        {
                            widget.SetData(data.ModuleFilePath, ModelWidget.Filter.SkinMesh, false);
                        })
                        .HandleWidget(w =>
                        {
                            // A change in load state, not just in value, reruns
                            // RefreshModelDisplay so the part list unlocks once the mesh names are
                            // ready.
                            w.OnLoadStateChanged += RefreshModelDisplay;
                            w.OnValueChanged += value =>
                            {
                                data.ModuleFilePath = value;
                            };
                        });

                    handle.AddCompletedCheck();
                }
            }

            {
                var textureHandle = TakeDataHandle(basicTextureWidget);
                if (textureHandle.HasValue)
                {
                    var h = textureHandle.Value;
                    var handle = h.ResetEdit((data,widget) =>
                        {
                            widget.SetData(data.BaseTexturePath, false);
                        })
                        .HandleWidget(w =>
                        {
                            w.OnValueChanged += (_,value) =>
                            {
                                data.BaseTexturePath = value;
                            };
                        }).Optional();

                    handle.AddCompletedCheck();
                }
            }
            
            {
                var textureHandle = TakeDataHandle(maskTextureWidget);
                if (textureHandle.HasValue)
                {
                    var h = textureHandle.Value;
                    var handle = h.ResetEdit((data,widget) =>
                        {
                            widget.SetData(data.MaskTexturePath, false);
                        })
                        .HandleWidget(w =>
                        {
                            w.OnValueChanged += (_,value) =>
                            {
                                data.MaskTexturePath = value;
                            };
                        }).Optional();

                    handle.AddCompletedCheck();
                }
            }

            {
                var switchHandle = TakeDataHandle(isCompleteCharacterWidget);
                // This is the last binding, so returning early when the toggle has no handle skips
                // nothing else.
                if (!switchHandle.HasValue)
                {
                    return;
                }

                var h = switchHandle.Value;
                var handle = h.ResetEdit((data,widget) =>
                    {
                        widget.SetData(data.SerializeData.IsCompleteCharacter);
                    })
                    .Optional()
                    .HandleWidget(w =>
                    {
                        w.OnValueChanged += value =>
                        {
                            data.SerializeData.IsCompleteCharacter = value;
                            // Applies the new mode at once by trimming extra parts and updating
                            // each sub panel's complete flag.
                            UpdatePartConfigs();
                        };
                    });

                handle.AddCompletedCheck();
            }
        }

        /// <summary>
        /// Resets the asset to a four-part example character: it loads the example model, textures
        /// and icon from StreamingAssets, destroys all current sub panels and configs, and then
        /// adds hair, upper, lower and shoe parts.
        /// </summary>
        private void InitFromTemplate()
        {
            void NewPart(string name, string moduleName, PartMask partMask)
            {
                // Each NewPart call appends one config to data and one sub panel to both lists, so
                // the three collections grow in step.
                var config = data.NewPartConfig();

                config.AdaptiveSex = AdaptiveSex.Both;
                config.Name = new I18nText("", name);
                config.ModuleName = moduleName;
                config.PartMask = partMask;
                config.IconPath = Path.Combine(Application.streamingAssetsPath,
                    $"ModTemplate/ExampleCharacter/ExampleCharacter_Icon.png");
                // Only the upper part gets a portrait image; the others have just an icon.
                if (partMask == PartMask.upper)
                {
                    config.PortraitPath = Path.Combine(Application.streamingAssetsPath,
                        $"ModTemplate/ExampleCharacter/ExampleCharacter_Portrait.png");
                }
                config.UnlockOnStart = true;

                var sub = Instantiate(partConfigEditPrefab, partListRoot, false);
                partConfigEditSubPanels.Add(sub);
                sub.gameObject.SetActive(true);
                sub.OnRemove += RemovePartConfig;
                sub.SetIsCompleteCharacter(data.SerializeData.IsCompleteCharacter, false);
                sub.Init(this);
                sub.SetModuleNames(modelWidget.ModelNames);
                sub.SetData(config);
                editSubPanels.Add(sub);
            }

            // Template parts need more than one config, so complete-character mode is switched off
            // in both the data and the toggle before the parts are added.
            data.SerializeData.IsCompleteCharacter = false;
            isCompleteCharacterWidget.SetData(false);

            data.SerializeData.IsCompleteCharacter = false;
            modelWidget.SetData(Path.Combine(Application.streamingAssetsPath,
                    $"ModTemplate/ExampleCharacter/ExampleCharacter.fbx"),
                ModelWidget.Filter.SkinMesh, true);
            basicTextureWidget.SetData(Path.Combine(Application.streamingAssetsPath,
                $"ModTemplate/ExampleCharacter/ExampleCharacter_BaseTex.png"), true);
            maskTextureWidget.SetData(Path.Combine(Application.streamingAssetsPath,
                $"ModTemplate/ExampleCharacter/ExampleCharacter_SkinMask.png"), true);

            if (assetIconWidget)
                assetIconWidget.SetData(Path.Combine(Application.streamingAssetsPath,
                    $"ModTemplate/ExampleCharacter/ExampleCharacter_Icon.png"), true);

            // Clears before rebuilding so editSubPanels never refers to a destroyed sub panel.
            editSubPanels.Clear();
            foreach (var subPanel in partConfigEditSubPanels)
            {
                Destroy(subPanel.gameObject);
            }
            partConfigEditSubPanels.Clear();
            data.PartConfigs.Clear();

            NewPart("发型", "TestCharacterPart_Hair", PartMask.Hair);

            NewPart("上身", "TestCharacterPart_f_Upper", PartMask.upper);
            NewPart("下身", "TestCharacterPart_f_Lower", PartMask.lower);
            NewPart("鞋子", "TestCharacterPart_Shoe", PartMask.shoe);

            // The model may already be loaded, so the display is refreshed to push its mesh names
            // to the new sub panels.
            RefreshModelDisplay();
            UpdateCanConfirm();
        }

        /// <summary>
        /// Called after the toggle changes. When more than one sub panel exists, it keeps only the
        /// first config and the first sub panel. It then sends the toggle state to each remaining
        /// sub panel, updates the add button and rechecks whether the edit can be confirmed.
        /// </summary>
        private void UpdatePartConfigs()
        {
            if (partConfigEditSubPanels.Count > 1)
            {
                // Removes every config after the first: with four configs, RemoveRange(1, 3)
                // leaves one.
                data.PartConfigs.RemoveRange(1, data.PartConfigs.Count - 1);
                for (var i = 1; i < partConfigEditSubPanels.Count; i++)
                {
                    var sub = partConfigEditSubPanels[i];

                    editSubPanels.RemoveAt(i);
                    partConfigEditSubPanels.RemoveAt(i);
                    // Steps back so that index 1 is read again after the list shifts; with four
                    // sub panels, index 1 is removed three times, leaving one.
                    i--;

                    Destroy(sub.gameObject);
                }
            }

            foreach (var t in partConfigEditSubPanels)
            {
                t.SetIsCompleteCharacter(isCompleteCharacterWidget.IsOn, true);
            }

            if (addBtn)
                addBtn.interactable = !data.SerializeData.IsCompleteCharacter || partConfigEditSubPanels.Count == 0;
            UpdateCanConfirm();
        }

        /// <summary>
        /// Reads the model widget's current load state. Empty, Loading and Error all lock the part
        /// area.
        /// </summary>
        private void RefreshModelDisplay()
        {
            var state = modelWidget.ModelState;
            switch (state)
            {
                case ModelWidget.LoadState.Empty:
                {
                    canvasGroup.interactable = false;
                }
                    break;
                case ModelWidget.LoadState.Loading:
                {
                    canvasGroup.interactable = false;
                }
                    break;
                case ModelWidget.LoadState.Loaded:
                {
                    canvasGroup.interactable = true;
                    // Each sub panel gets the loaded model's names and then refreshes its module
                    // name, so its module choice matches the new model.
                    foreach (var pe in partConfigEditSubPanels)
                    {
                        pe.SetModuleNames(modelWidget.ModelNames);
                        pe.RefreshModuelName();
                    }
                }
                    break;
                case ModelWidget.LoadState.Error:
                {
                    canvasGroup.interactable = false;
                }
                    break;
            }
        }
        
        /// <summary>
        /// Appends an empty config and its sub panel, keeping data.PartConfigs,
        /// partConfigEditSubPanels and editSubPanels in the same order.
        /// </summary>
        private void OnClickAdd()
        {
            var config = data.NewPartConfig();

            var sub = Instantiate(partConfigEditPrefab, partListRoot, false);
            partConfigEditSubPanels.Add(sub);
            sub.gameObject.SetActive(true);
            sub.OnRemove += RemovePartConfig;
            sub.Init(this);
            sub.SetModuleNames(modelWidget.ModelNames);
            sub.SetIsCompleteCharacter(data.SerializeData.IsCompleteCharacter,false);
            sub.SetData(config);
            editSubPanels.Add(sub);
            
            // In complete-character mode this disables the button right after the first part is
            // added, because the count is no longer zero.
            addBtn.interactable = !data.SerializeData.IsCompleteCharacter || partConfigEditSubPanels.Count == 0;
            UpdateCanConfirm();
        }

        /// <summary>
        /// Handler for a sub panel's OnRemove event, which passes the sub panel and its config.
        /// Both are removed from every list, so the remaining entries keep their relative order.
        /// </summary>
        private void RemovePartConfig(CharacterPartConfigEditSubPanel configEdit, CharacterPartModData.PartConfig obj)
        {
            editSubPanels.Remove(configEdit);
            partConfigEditSubPanels.Remove(configEdit);
            Destroy(configEdit.gameObject);

            data.PartConfigs.Remove(obj);
            if (addBtn)
                addBtn.interactable = !data.SerializeData.IsCompleteCharacter || partConfigEditSubPanels.Count == 0;
            UpdateCanConfirm();
        }
        /// <summary>
        /// After the base reset reloads data, a complete character keeps only its first config. The
        /// sub panels are then rebuilt from the data, and the model display is refreshed.
        /// </summary>
        protected override void OnResetEdit()
        {
            base.OnResetEdit();
            if (data.SerializeData.IsCompleteCharacter && data.PartConfigs.Count > 1)
            {
                data.PartConfigs.RemoveRange(1, data.PartConfigs.Count - 1);
            }
            RefreshPartEditPanel();
            RefreshModelDisplay();
        }
        /// <summary>
        /// Destroys every sub panel and creates a new one for each config in data order, so list
        /// indices match config indices again.
        /// </summary>
        private void RefreshPartEditPanel()
        {
            editSubPanels.Clear();
            foreach (var configEditSubPanel in partConfigEditSubPanels)
            {
                Destroy(configEditSubPanel.gameObject);
            }
            partConfigEditSubPanels.Clear();

            foreach (var partConfig in data.PartConfigs)
            {
                var sub = Instantiate(partConfigEditPrefab, partListRoot, false);
                partConfigEditSubPanels.Add(sub);
                sub.gameObject.SetActive(true);
                sub.OnRemove += RemovePartConfig;
                sub.SetIsCompleteCharacter(data.SerializeData.IsCompleteCharacter,false);
                sub.Init(this);
                sub.SetModuleNames(modelWidget.ModelNames);
                sub.SetData(partConfig);
                editSubPanels.Add(sub);
            }
        }
    }
}
