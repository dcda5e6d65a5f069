/*
 * Base for panels that edit one asset of a mod through a creator object. SetData stores the mod,
 * the asset and the clone flag, fetches a creator of the panel's type from the factory and hands
 * it to the data-edit base. OnInit then resets that creator from the stored mod and asset, so
 * those fields must be set first. On confirm the creator saves, the mod manager is told that the
 * mod changed, and listeners get the saved asset before the panel pops.
 */
using System;
using FrameworkNs;
using ModFrameworkNs.Publish;
using ProjectSchoolNs.ModNs;
using ProjectSchoolNs.UINs.DataEditNs;
using ProjectSchoolNs.UINs.DataEditNs.WidgetNs;
using Sirenix.OdinInspector;
using UnityEngine;
using UnityEngine.UI;

namespace ProjectSchoolNs.UINs.ModNs
{
    public abstract class ModAssetEditPanelBase<TModAssetCreator> : DataEditPanelBase<TModAssetCreator>,
        IModAssetEditPanel where TModAssetCreator : IModAssetCreator, IModAssetBasicEditor
    {
        [SerializeField] protected InputFieldWidget assetNameWidget;
        [SerializeField] protected TextureSelectorWidget assetIconWidget;

        protected IMod mod;
        protected IModAsset modAsset;
        /// <summary>
        /// When true, OnInit assigns a new asset guid and runs the creator's clone hook if the
        /// creator supports cloning.
        /// </summary>
        private bool isClone;
        public event Action<IModAsset> OnEditedAsset;

        public void SetData(IMod mod, IModAsset modAsset,bool isClone)
        {
            this.mod = mod;
            this.modAsset = modAsset;
            this.isClone = isClone;
            if (!ModAssetCreatorFactory.TryGetModAssetCreator(out TModAssetCreator creator))
            {
                UnityEngine.Debug.LogError("Failed to get ModAssetCreator for " + typeof(TModAssetCreator));
                // Without a creator, SetData(creator) is skipped and the failure is only logged.
                return;
            }
            SetData(creator);
        }

        protected override void OnInit()
        {
            base.OnInit();
            data.Reset(mod, modAsset);
            
            // clone
            if (isClone && data is IModAssetCreatorCloneSupport modAssetCreatorCloneSupport)
            {
                data.NewAssetGuid();
                // A failing clone hook is logged, and editing goes on with the new guid already
                // set.
                try
                {
                    modAssetCreatorCloneSupport.OnClone();
                }
                catch (Exception e)
                {
                    UnityEngine.Debug.LogException(e);
                }
                
            }
            
            
            TakeDataHandle(assetNameWidget)?
                .ResetEdit((data, widget) => widget.SetData(data.AssetName))
                .HandleWidget(w =>
                {
                    w.OnValueChanged += newAssetName =>
                    {
                        data.AssetName = newAssetName;
                    };
                })
                .AddCompletedCheck();
            
            // The icon is Optional and, unlike the asset name, gets no AddCompletedCheck.
            TakeDataHandle(assetIconWidget)?
                .ResetEdit((data,widget)=>widget.SetData(data.IconPath, false))
                .Optional()
                .HandleWidget(w =>
                {
                    w.OnValueChanged += (widget,a) =>
                    {
                        data.IconPath = widget.CurrentPath;
                    };
                });
        }
        
        protected sealed override void OnConfirm()
        {
            base.OnConfirm();
            Save();
            Singleton<ModManager>.Instance.EditedModAsset(mod);
            InvokeConfirmEvent();
            
            OnEditedAsset?.Invoke(modAsset);
            
            PopState();
        }

        public void Save()
        {
            BeforeSaveModAsset();
            
            data.Save();
            // modAsset is replaced with the creator's saved asset, so OnEditedAsset in OnConfirm
            // passes the saved result.
            modAsset = data.ModAsset;
            
            AfterSaveModAsset();
        }

        protected virtual void BeforeSaveModAsset()
        {
            
        }

        protected virtual void AfterSaveModAsset()
        {
            
        }
    }
}
