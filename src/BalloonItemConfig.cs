/*
 * Serializable balloon item settings; the DefaultValue attributes only annotate defaults, so a new
 * struct's fields still start zeroed.
 */
using System;
using System.ComponentModel;
using ProjectSchoolNs.UINs;
using UnityEngine;

[Serializable]
public struct BalloonItemConfig
{
    public string TypeName;
    [DefaultValue(1f)] public float LifeTime;
    [DefaultValue(true)] public bool Follow;
    [DefaultValue(false)] public bool UseUnscaleTime;
    [DefaultValue(UILayer.SceneUI)] public UILayer UILayer;
}
