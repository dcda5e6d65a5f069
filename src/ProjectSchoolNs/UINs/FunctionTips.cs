/*
 * Holds one serializable key hint, made of a localized description, up to two key icons and a
 * priority. It exposes these through explicit IFunctionTips members, which the tips panel sorts
 * and its elements display. Each constructor that takes a plain string wraps it with
 * I18nText.NewRawValue. Any field a constructor leaves out keeps its default: null icons and
 * priority 0.
 */
using System;
using UnityEngine;

namespace ProjectSchoolNs.UINs
{
    [Serializable, I18nText]
    public class FunctionTips : IFunctionTips
    {
        /// <summary>
        /// Read through IFunctionTips.Desc by calling GetText each time, so the text is resolved on
        /// every refresh and not when the object is built.
        /// </summary>
        public I18nText DescI18n;
        public Sprite Key1Icon;
        public Sprite Key2Icon;
        /// <summary>
        /// Higher values sort earlier in the panel; the default 0 places these tips after any with
        /// a positive priority.
        /// </summary>
        public int Priority;

        string IFunctionTips.Desc => DescI18n.GetText();
        Sprite IFunctionTips.Key1Icon => Key1Icon;
        Sprite IFunctionTips.Key2Icon => Key2Icon;
        int IFunctionTips.Priority => Priority;

        public FunctionTips()
        {
        }

        public FunctionTips(string desc)
        {
            DescI18n = I18nText.NewRawValue(desc);
        }

        public FunctionTips(string desc, Sprite key1Icon)
        {
            DescI18n = I18nText.NewRawValue(desc);
            Key1Icon = key1Icon;
        }

        public FunctionTips(string desc, Sprite key1Icon, int priority)
        {
            DescI18n = I18nText.NewRawValue(desc);
            Key1Icon = key1Icon;
            Priority = priority;
        }

        public FunctionTips(string desc, Sprite key1Icon, Sprite key2Icon, int priority)
        {
            DescI18n = I18nText.NewRawValue(desc);
            Key1Icon = key1Icon;
            Key2Icon = key2Icon;
            Priority = priority;
        }

        public FunctionTips(I18nText descI18N)
        {
            DescI18n = descI18N;
        }

        public FunctionTips(I18nText descI18N, Sprite key1Icon)
        {
            DescI18n = descI18N;
            Key1Icon = key1Icon;
        }

        public FunctionTips(I18nText descI18N, Sprite key1Icon, int priority)
        {
            DescI18n = descI18N;
            Key1Icon = key1Icon;
            Priority = priority;
        }

        public FunctionTips(I18nText descI18N, Sprite key1Icon, Sprite key2Icon, int priority)
        {
            DescI18n = descI18N;
            Key1Icon = key1Icon;
            Key2Icon = key2Icon;
            Priority = priority;
        }
    }
}
