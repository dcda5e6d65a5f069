/*
 * Defines a ScriptableObject asset that holds scene icon data: an atlas texture, icon elements
 * indexed both by Guid and by name, icon groups, and styles indexed by Guid. Each style pairs
 * enter and exit durations and FMOD event paths with per-channel animation curves. Two empty
 * attributes act only as markers to be placed on fields. An element can be obtained from a Guid by
 * implicit conversion, and that lookup always goes through the single instance exposed by
 * globalTable, not through whichever asset object owns the element.
 */
using System;
using System.Collections.Generic;
using Zennerix;
using Sirenix.OdinInspector;
using UnityEngine;


/// <summary>
/// 在不同场景图标配置类上添加。标记参数为成品所需字段
/// </summary>
public class SceneIconElementSelecter : Attribute
{
}

/// <summary>
/// 在不同场景图标配置类上添加。标记参数为样式所需字段
/// </summary>
public class SceneIconStyleSelecter : Attribute
{
}

[CreateAssetMenu(fileName = "SceneIconConfig", menuName = "DataTable/System/SceneIconConfig")]
public class SceneIconConfig : SerializedScriptableObject, FrameworkNs.ConfigNs.IConfig,FrameworkNs.ConfigNs.IBeforeBuildConfig
{
    /// <summary>
    /// 图件图集
    /// </summary>
    public Texture2D iconTex;

    /// <summary>
    /// Plain data record identified by guid; the constructor sets default data, and offset stays at
    /// its zero default until assigned.
    /// </summary>
    public class SceneIconElement
    {
        public Guid guid;
        public string name;
        public Vector4 data;
        public Vector3 offset;

        /// <summary>
        /// The guid is generated before the name is built, so every new element gets a default name
        /// that embeds its own fresh guid.
        /// </summary>
        public SceneIconElement()
        {
            guid = Guid.NewGuid();
            this.name = "newElement" + guid;
            data = new Vector4(0, 1, 32, 32);
        }

        /// <summary>
        /// Guid.Empty short-circuits to null without a lookup, and a guid missing from the global
        /// table's SceneIconElementDic also yields null instead of throwing.
        /// </summary>
        public static implicit operator SceneIconElement(Guid guid)
        {
            if (guid != Guid.Empty && globalTable.SceneIconElementDic.TryGetValue(guid, out var element))
            {
                return element;
            }

            return null;
        }
    }

    /// <summary>
    /// 图标分组。将同类元素归类为一个样式
    /// </summary>
    public HashSet<SceneIconGroup> SceneIconGroupList;

    /// <summary>
    /// 图标元素
    /// </summary>
    public Dictionary<Guid, SceneIconElement> SceneIconElementDic;

    /// <summary>
    /// 图标元素_名称Dic
    /// </summary>
    public Dictionary<string, SceneIconElement> SceneIconElementNameDic;

    /// <summary>
    /// Both durations start at 0.5; all eight curves start as empty AnimationCurve instances with
    /// no keys.
    /// </summary>
    public class SceneIconGroupStyle
    {
        /// <summary>
        /// 样式名
        /// </summary>
        public string StyleName;

        /// <summary>
        /// 进场动画播放时长
        /// </summary>
        public float InTime = 0.5f;

        /// <summary>
        /// 退场动画播放时长
        /// </summary>
        public float OutTime = 0.5f;

        /// <summary>
        /// 进场阶段入场音效
        /// </summary>
        [FMODUnity.EventRef]
        public string audio_IN;

        /// <summary>
        /// 进场阶段退场音效
        /// </summary>
        [FMODUnity.EventRef]
        public string audio_Out;

        //入场动画
        public AnimationCurve In_transformX = new AnimationCurve(); //入场动画:位置动画(x)
        public AnimationCurve In_transformY = new AnimationCurve(); //入场动画:位置动画(y)

        public AnimationCurve In_scale = new AnimationCurve(); //入场动画:缩放动画
        public AnimationCurve In_alpha = new AnimationCurve(); //入场动画:透明度动画

        //退场动画
        public AnimationCurve Out_transformX = new AnimationCurve(); //退场动画:位置动画(x)
        public AnimationCurve Out_transformY = new AnimationCurve(); //退场动画:位置动画(y)

        public AnimationCurve Out_scale = new AnimationCurve(); //退场动画:缩放动画
        public AnimationCurve Out_alpha = new AnimationCurve(); //退场动画:透明度动画
    }

    /// <summary>
    /// 图标类型
    /// </summary>
    public Dictionary<Guid, SceneIconGroupStyle> SceneIconStyleDic;

    /// <summary>
    /// Nothing is cached here; each read goes back to ResourcesLoader.
    /// </summary>
    public static SceneIconConfig globalTable => ResourcesLoader.sceneIconConfig;
}
