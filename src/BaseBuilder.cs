/*
 * Base for map tools that take over the cursor one at a time through GlobalToolsModule. StartBuild
 * stops whatever builder is current, registers this one under the module's lock, and calls the
 * subclass's StartBuildInternal. StopBuild undoes that through StopBuildInternal, then asks the
 * module to start the next builder. While a builder is active, the scene UI stops blocking
 * raycasts, and the builder's function tips, if any, are listed in the bottom panel.
 */
using System;
using System.Collections.Generic;
using FrameworkNs;
using Helpers2;
using ProjectSchoolNs;
using ProjectSchoolNs.DisasterNs;
using ProjectSchoolNs.LogNs;
using ProjectSchoolNs.UINs;
using ProjectSchoolNs.WorldNs;
using UnityEngine;
using static FrameworkNs.Framework;

[I18nText]
public abstract class BaseBuilder : MonoBehaviour, IFunctionTipsProvider
{
    public abstract GlobalToolsModule.BuilderType type { get; }

    [I18nText]
    [SerializeField]
    private List<FunctionTips> functionTipsList = new();

    /// <summary>
    /// Grid cell from the previous frame; subclasses compare against it to detect cursor movement.
    /// </summary>
    protected Vector3Int lastMousePosition;

    protected abstract void StartBuildInternal();

    protected abstract void StopBuildInternal();

    /// <summary>
    /// Frame on which StartBuild last activated this builder; IsStartBuildFrame is true only during
    /// that frame.
    /// </summary>
    private int startBuildFrame;

    public event Action OnEnableBuilder;

    public event Action OnDisableBuilder;

    public bool CheckAirPoint { get; set; }

    protected Vector3Int GridPosFloor => Module<MapModule>.Instance.MapInputSubModule.mouseGridPosition;

    /// <summary>
    /// Casts the mouse ray up to 200 units against the room, facility, building, organization and
    /// road layers and returns the grid cell of the hit. With no hit, it falls back to the ground
    /// grid cell under the mouse. CheckAirPoint is passed through to the raycast.
    /// </summary>
    protected Vector3Int GridSnapPosGround
    {
        get
        {
            if (Module<MapModule>.Instance.MapCollider.RaycastOctree(
                    Module<MapModule>.Instance.MapInputSubModule.mouseRay,
                    200f,
                    MapLayer.Room | MapLayer.Facility | MapLayer.Building | MapLayer.Organization | MapLayer.Road,
                    CheckAirPoint,
                    out var hitPosition,
                    out _) != null)
            {
                return hitPosition.WorldPosToGridPosToVector3Int();
            }

            return Module<MapModule>.Instance.MapInputSubModule.mouseGridPositionGround;
        }
    }

    /// <summary>
    /// Same raycast as GridSnapPosGround, but returns the world hit point instead of a grid cell.
    /// </summary>
    protected Vector3 WorldSnapPosGround
    {
        get
        {
            if (Module<MapModule>.Instance.MapCollider.RaycastOctree(
                    Module<MapModule>.Instance.MapInputSubModule.mouseRay,
                    200f,
                    MapLayer.Room | MapLayer.Facility | MapLayer.Building | MapLayer.Organization | MapLayer.Road,
                    CheckAirPoint,
                    out var result,
                    out _) != null)
            {
                return result;
            }

            return Module<MapModule>.Instance.MapInputSubModule.worldMousePositionGround;
        }
    }

    public bool isActive { get; private set; }

    public bool IsStartBuildFrame => Time.frameCount == startBuildFrame;

    protected virtual string tooHighMessage => I18nMgr.GetText("建造区域超出地图");

    /// <summary>
    /// When the tool module is locked, the request is buffered instead of run. Otherwise the
    /// current builder is stopped repeatedly until none is set. After the sixth stop call still
    /// leaves one set, an error is logged and the start is abandoned. Activation then runs under
    /// the module lock.
    /// </summary>
    public void StartBuild()
    {
        if (!CheckCanStartBuild())
        {
            return;
        }

        if (!isActive)
        {
            if (GlobalToolsModule.instance.locked)
            {
                GlobalToolsModule.instance.BufferNextTool(type);
                return;
            }

            int attemptCount = 0;
            while (GlobalToolsModule.instance.currentBuilderType != 0)
            {
                GlobalToolsModule.instance.StopActiveBuilder();
                if (attemptCount++ >= 5)
                {
                    Log.Logger.LogError(GetType().Name + " 错误");
                    return;
                }
            }

            GlobalToolsModule.instance.Lock();
            GlobalToolsModule.instance.SetActiveBuilder(type);
            startBuildFrame = Time.frameCount;
            StartBuildInternal();
            isActive = true;
            UI_Main.Instance.SceneUIRoot.GetComponent<CanvasGroup>().blocksRaycasts = false;
            GlobalToolsModule.instance.Unlock();
            if (functionTipsList.Count > 0)
            {
                BottomFunctionTipsPanel.Instance.RegisterFunctionTips(this);
            }

            OnEnableBuilder?.Invoke();
        }
        else
        {
            Log.Logger.LogWarning("重复调用" + GetType().Name + ".StartBuild()");
        }
    }

    /// <summary>
    /// The middle branch clears the module when it still names this type as current although this
    /// builder is inactive. StartNextBuilder runs on every path, including repeated calls.
    /// </summary>
    public void StopBuild()
    {
        if (isActive)
        {
            GlobalToolsModule.instance.Lock();
            GlobalToolsModule.instance.SetEmptyBuilder();
            StopBuildInternal();
            isActive = false;
            UI_Main.Instance.SceneUIRoot.GetComponent<CanvasGroup>().blocksRaycasts = true;
            GlobalToolsModule.instance.Unlock();
            if (functionTipsList.Count > 0)
            {
                BottomFunctionTipsPanel.Instance.UnregisterFunctionTips(this);
            }

            OnDisableBuilder?.Invoke();
        }
        else if (GlobalToolsModule.instance.currentBuilderType == type)
        {
            Log.Logger.LogError(GetType().Name + " 错误");
            GlobalToolsModule.instance.SetEmptyBuilder();
        }
        else
        {
            Log.Logger.LogWarning("重复调用" + GetType().Name + ".StopBuild()");
        }

        GlobalToolsModule.instance.StartNextBuilder();
    }

    /// <summary>
    /// Refuses to start during an earthquake and shows a tip.
    /// </summary>
    public virtual bool CheckCanStartBuild()
    {
        if (Module<DisasterModule>.Instance.EarthquakeModule.isEarthquaking)
        {
            Singleton<UIManager>.Instance.ShowTips(I18nMgr.GetText("正在发生地震，无法进行建造相关的操作"));
            return false;
        }
        return true;
    }

    public void GetFunctions(List<IFunctionTips> functionTipsList)
    {
        functionTipsList.AddRange(this.functionTipsList);
    }
}
