/*
 * Carries the settings passed to BalloonBaseComponent.SetData when a UI balloon is created. The
 * two short constructors turn following and unscaled mode on and use the SceneUI layer, leaving
 * the callbacks, Audio and checkFloor at their defaults. The long constructor runs data1 to data3
 * through I18nMgr.GetText.
 */
using ProjectSchoolNs;
using ProjectSchoolNs.UINs;
using UnityEngine;
using FrameworkNs;

public struct BalloonParameter
{
    public I_FollowableTarget Target;
    public bool Follow;
    public float StayTime;
    public bool UseUnscaleMode;
    public string Key;
    public string Data1;
    public string Data2;
    public string Data3;
    public string Audio;
    public UILayer UIlayer;
    /// <summary>
    /// 单击回调
    /// </summary>
    public System.Action OnClick;
    /// <summary>
    /// 销毁回调
    /// </summary>
    public System.Action OnDestroy;
    public Color BgColor;
    public bool checkFloor;
    /// <summary>
    /// 如果需要更加自由的控制可以去自行创建UI气泡组件
    /// </summary>
    /// <param name="target">跟随的目标</param>
    /// <param name="duration">持久时间</param>
    /// <param name="messageballoon">UI气泡的预制体Key 可使用 UIMsgKey</param>
    public BalloonParameter(I_FollowableTarget target, float duration, string messageballoon) : this()
    {
        Target = target;
        StayTime = duration;
        Key = messageballoon;
        Follow = true;
        UseUnscaleMode = true;
        UIlayer = UILayer.SceneUI;
    }
    public BalloonParameter(I_FollowableTarget target, float duration, string messageballoon, string data1, Color bgColor = default) : this(target, duration, messageballoon)
    {
        // Stored as given, without the GetText lookup that the long constructor applies.
        Data1 = data1;
        BgColor = bgColor;
    }
    public BalloonParameter(I_FollowableTarget parent, bool follow, float lifeTime,
        string key = "DefualtUIBalloon", string data1 = "Data1", string data2 = "Data2", string data3 = "Data3",
        bool UseUnscaleTimeMode = true, UILayer uiLayer = UILayer.SceneUI, System.Action onClick = null, System.Action onDestory = null, string audio = "", bool checkFloor=false)
    {
        Target = parent;
        Follow = follow;
        StayTime = lifeTime;
        UseUnscaleMode = UseUnscaleTimeMode;
        Key = key;
        Data1 = Framework.I18nMgr.GetText(data1);
        Data2 = Framework.I18nMgr.GetText(data2);
        Data3 = Framework.I18nMgr.GetText(data3);
        Audio = audio;
        UIlayer = uiLayer;
        OnClick = onClick;
        OnDestroy = onDestory;
        // new Color() is all zeros, the same as default.
        BgColor = new Color();
        this.checkFloor = checkFloor;
    }
}
