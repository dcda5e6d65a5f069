/*
 * Shows the read-only details of one mod: its name and description in a chosen language, version,
 * ID, author, website, icon, channels and tags. SetMod stores the mod and fills every widget. The
 * website and ID buttons registered in Awake read that stored mod later. Refresh repeats SetMod
 * with the stored mod, and RefreshTags rebuilds only the tag list from it.
 */
using FrameworkNs;
using FrameworkNs.PoolNs;
using FrameworkNs.UINs;
using ModFrameworkNs;
using ModFrameworkNs.Publish;
using ProjectSchoolNs.ModNs;
using System;
using System.Collections.Generic;
using TMPro;
using TriLibCore.Extensions;
using UnityEngine;
using UnityEngine.UI;

namespace ProjectSchoolNs.UINs.ModNs
{
    /// <summary>
    /// 模组详细信息面板
    /// </summary>
    public class ModDetailPanel : UIPanelBase
    {
        [SerializeField] private TMP_Text modName;
        [SerializeField] private TMP_Text modVersion;
        [SerializeField] private Button modIdBtn;
        [SerializeField] private TMP_Text modId;
        [SerializeField] private TMP_Text modDesc;
        [SerializeField] private TMP_Text modAuthor;
        [SerializeField] private GameObject modWebsideGo;
        [SerializeField] private Button modWebsideBtn;
        [SerializeField] private TMP_Text modWebsite;
        [SerializeField] private Image icon;
        [SerializeField] private GameObject channelGo;
        [SerializeField] private SimpleElementContainerPreset<ModChannelElementUI> channelPreset;
        [SerializeField] private GameObject tagEmptyGo;
        [SerializeField] private SimpleElementContainerPreset<SimpleContentUI> tagPreset;

        /// <summary>
        /// The mod currently shown. The button handlers and RefreshTags read it, so SetMod must run
        /// before they are used.
        /// </summary>
        public IMod? mod;

        protected override void Awake()
        {
            base.Awake();
            if (modWebsideBtn)
            {
                // The website opens only when a mod is set and its website is non-empty. Any
                // exception from Application.OpenURL is logged instead of being thrown.
                modWebsideBtn.onClick.AddListener(() =>
                {
                    if (mod is not null && !string.IsNullOrEmpty(mod.Metadata.Website))
                    {
                        try
                        {
                            Application.OpenURL(mod.Metadata.Website);
                        }
                        catch (Exception ex)
                        {
                            Debug.LogException(ex);
                        }
                    }
                });
            }

            if (modIdBtn)
            {
                // Copies the metadata UID to the system clipboard and shows a tip made of the
                // localized "复制" text followed by the UID. A missing mod makes the dereference
                // throw, and the catch below logs that exception.
                modIdBtn.onClick.AddListener(() =>
                {
                    try
                    {
                        var uid = mod!.Metadata.UID;
                        string content = uid.ToString();
                        GUIUtility.systemCopyBuffer = content;
                        Singleton<UIManager>.Instance.ShowTips(Framework.I18nMgr.GetText("复制", null) + content);
                    }
                    catch (Exception ex)
                    {
                        Debug.LogException(ex);
                    }
                });
            }
        }

        public virtual void SetMod(IMod mod)
        {
            this.mod = mod;

            // Picks the language for the name and description. It starts with the game's current
            // mod language, and if that name is empty it moves to the language mapped from
            // Language.Undefined.
            var modLanguageType = Singleton<ModManager>.Instance.GameContext.LocalizationContext.LanguageType;
            if (string.IsNullOrEmpty(mod.Metadata.GetName(modLanguageType)))
            {
                modLanguageType = ModLanguageUtil.ToModLanguageType(FrameworkNs.LocalizationNs.Language.Undefined);
                if (string.IsNullOrEmpty(mod.Metadata.GetName(modLanguageType)))
                {
                    foreach (ModLanguageType t in Enum.GetValues(typeof(ModLanguageType)))
                    {
                        if (string.IsNullOrEmpty(mod.Metadata.GetName(modLanguageType)))
                        {
                            modLanguageType = t;
                        }
                    }
                }
            }
            modName.text = mod.Metadata.GetName(modLanguageType);
            modDesc.text = mod.Metadata.GetDescription(modLanguageType);
            modVersion.text = mod.Metadata.Version;
            modId.text = mod.Location.UID.ToString();
            modAuthor.text = mod.Metadata.Author;
            modWebsite.text = mod.Metadata.Website;
            // The website row is shown only when the website string is non-empty.
            modWebsideGo.SetActive(!string.IsNullOrEmpty(mod.Metadata.Website));

            // Uses the mod's own icon when it has one, otherwise the default icon from the
            // ModManager config.
            icon.sprite =
                mod.Icon ??
                Singleton<ModManager>.Instance.Config.DefaultModIcon;

            if (channelGo != null)
            {
                var isEnable = false;
                // Channel elements are filled inside a using scope. Each TakeOne call supplies the
                // next visible element for one channel entry.
                using (var element = channelPreset.Container.InitVisibleElementByScope())
                {
                    // A local mod always gets an element with channel id 1, plus one element for
                    // each id in GenericMetadata.ChannelIds when that list is not null. Any other
                    // mod gets a single element for its Location.ChannelId.
                    if (mod is LocalMod localMod)
                    {
                        isEnable = true;
                        element.TakeOne().SetData((byte)1);
                        if (localMod.GenericMetadata.ChannelIds != null)
                        {
                            foreach (var channelId in localMod.GenericMetadata.ChannelIds)
                            {
                                element.TakeOne().SetData(channelId);
                                isEnable = true;
                            }
                        }
                    }
                    else
                    {
                        isEnable = true;
                        element.TakeOne().SetData(mod.Location.ChannelId);
                    }

                    if (channelGo)
                        channelGo.SetActive(isEnable);
                }
            }

            RefreshTags();
        }

        public void RefreshTags()
        {
            // Fills one tag element per tag. Each raw tag is turned into readable text through
            // TextTable.
            using (var element = tagPreset.Container.InitVisibleElementByScope())
            {
                // The tag list is borrowed from CollectionPool for the length of this scope.
                using (CollectionPool.GetCollectionScope(out List<string> tags))
                {
                    mod.GetTags(tags);
                    foreach (var tag in tags)
                    {
                        var readableText = TextTable.GetModAssetTypeOrDefault(tag);
                        element.TakeOne().SetData(readableText);
                    }

                    // The empty-tags indicator is shown only when the mod reports no tags.
                    if (tagEmptyGo)
                        tagEmptyGo.SetActive(tags.Count <= 0);
                }
            }
        }

        public void Refresh()
        {
            // Re-reads all fields from the stored mod, so the panel picks up changes made to that
            // mod since it was shown.
            SetMod(mod);
        }
    }
}
