/*
 * Serialized input settings: groups of per-action entries (action type, localized name, bound
 * action names, display overrides and an optional bind filter), plus two filter kinds that
 * validate a binding path by writing into a shared Result.
 */
using System;
using FrameworkNs;
using FrameworkNs.ConfigNs;
using UnityEngine;

namespace ProjectSchoolNs.InputNs
{
    /// <summary>
    /// 输入配置
    /// </summary>
    [CreateAssetMenu(menuName = "DataTable/System/InputConfig", fileName = "InputConfig")]
    public class InputConfig : ScriptableObject, IConfig, IBeforeBuildConfig
    {
        /// <summary>
        /// InputManager.InitInputConfig flattens these groups into one dictionary keyed by
        /// ActionType; a repeated ActionType is logged as an error and the later entry wins.
        /// </summary>
        public InputActionConfigGroup[] InputActionConfigGroups;
    }

    /// <summary>
    /// 输入动作配置组
    /// </summary>
    [Serializable]
    [I18nText]
    public class InputActionConfigGroup
    {
        /// <summary>
        /// 国际化名称
        /// </summary>
        public I18nText NameI18n;
        
        public InputActionConfig[] InputActionConfigs;
    }
    
    [Serializable]
    [I18nText]
    public class InputActionConfig
    {
        /// <summary>
        /// 动作类型
        /// </summary>
        public ActionType ActionType;
        
        /// <summary>
        /// 国际化名称
        /// </summary>
        public I18nText NameI18n;
        
        /// <summary>
        /// 是否在设置中隐藏
        /// </summary>
        public bool HideInSetting;
        
        /// <summary>
        /// 是否允许重绑定
        /// </summary>
        public bool AllowRebind;


        /// <summary>
        /// 动作绑定
        /// </summary>
        [InputActionNameSelector]
        public string[] ActionNames;

        /// <summary>
        /// 输入按键。
        /// 如果设置该属性，那么会使用这个动作转换得到的Emoji进行替换；反之则使用默认方式替代。
        /// </summary>
        [InputKeySelector]
        public string InputKeyOverride;

        /// <summary>
        /// Emoji文本（输入图标）
        /// 如果设置该属性，则转换的时候会直接使用该属性转换，忽略 <see cref="InputKeyOverride"/> 和
        /// <see cref="ActionNames"/> 对 Emoji 文本的替换
        /// </summary>
        public string EmojiString;
        
        /// <summary>
        /// 输入动作绑定过滤器
        /// </summary>
        [SerializeReference] 
        public IInputActionBindFilter BindFilter;
    }

    /// <summary>
    /// 动作绑定过滤器组
    /// </summary>
    [Serializable]
    public class InputActionBindFilterGroup : IInputActionBindFilter
    {
        /// <summary>
        /// 过滤器组
        /// </summary>
        [SerializeReference] public IInputActionBindFilter[] BindFilters;

        /// <inheritdoc />
        public void CheckIsValid(string path, Result result)
        {
            // A null or empty filter list leaves result untouched, so the caller's initial
            // IsSucceed value stands.
            if (BindFilters is not { Length: > 0 })
            {
                return;
            }

            for (int i = 0; i < BindFilters.Length; i++)
            {
                BindFilters[i].CheckIsValid(path, result);
                // Stops at the first failing filter, so later filters never overwrite a failure;
                // with filters A (pass) and B (fail), result ends failed from B.
                if (!result.IsSucceed)
                {
                    return;
                }
            }
        }
    }

    /// <summary>
    /// 通过正则表达式进行校验的动作绑定过滤器
    /// </summary>
    [Serializable]
    public class InputActionBindPatternFilter : IInputActionBindFilter
    {
        /// <summary>
        /// 默认正则表达式
        /// </summary>
        public const string DefaultPattern = @"^[a-zA-Z0-9!@#$%^&*()_+=\[\]{};':\""<>,.?/|\\-]+$";

        /// <summary>
        /// 当前使用的正则表达式
        /// </summary>
        public string Pattern = DefaultPattern;

        /// <inheritdoc />
        public void CheckIsValid(string path, Result result)
        {
            // Overwrites IsSucceed rather than combining it with the earlier value; the default
            // pattern needs one or more ASCII letters, digits or listed symbols, so an empty path
            // or one containing a space fails.
            result.IsSucceed = System.Text.RegularExpressions.Regex.IsMatch(path, Pattern);
        }
    }
}
