/*
 * Builds, animates and lays out groups of scene icons: a background element plus a row of content
 * elements placed at a target's position. Static factories turn counts, slider ratios and progress
 * fractions into SubElementConfig arrays. Create fills the fields and, by default, calls Inlt then
 * Show. Inlt registers the group with SceneIconModule, whose OnUpdate calls Update. Update moves
 * the group through enter, keep and exit by running Progress from 0 to 1 and reading the style's
 * curves into AnimationOffset and alpha. AddDrawData turns that state into draw entries, using
 * totalContentWidth to centre the row.
 */
using System;
using System.Collections.Generic;
using Sirenix.OdinInspector;
using FrameworkNs;
using FrameworkNs.PoolNs;
using Zennerix;
using ProjectSchoolNs;
using ProjectSchoolNs.AudioNs;
using ProjectSchoolNs.LogNs;
using UnityEngine;
using UnityEngine.Rendering;
using Random = System.Random;
using static ProjectSchoolNs.SceneIconDrawerModule;
using static SceneIconConfig;

public class SceneIconElementGroup : SceneIconElementGroupBase
{
    /// <summary>
    /// Element drawn at its own offset, without the horizontal shift applied to Contents. A guid
    /// missing from the element dictionary draws no background.
    /// </summary>
    [SceneIconElementSelecter]
    public Guid BGGuid;
    public SubElementConfig[] Contents;
    /// <summary>
    /// Set only by RecalcContentWidth. AddDrawData divides it by 32 and halves it to centre the
    /// row, so a stale value shifts every content element sideways.
    /// </summary>
    public float totalContentWidth;
    Color defualtColor;
    /// <summary>
    /// The copy holds the same Contents array reference, so edits to its entries show in both
    /// groups. The Update helpers assign a new array instead. Target, layer and style are not
    /// carried over, and isInit starts false, so the copy needs Inlt before it shows.
    /// </summary>
    public override SceneIconElementGroupBase CopyGroup()
    {
        var newGroup = new SceneIconElementGroup();
        TransferBaseData(this, newGroup);
        newGroup.BGGuid = this.BGGuid;
        newGroup.Contents = this.Contents;
        newGroup.totalContentWidth = this.totalContentWidth;
        return newGroup;
    }
    /// <summary>
    /// This hides the base Inlt rather than overriding it. A call through a
    /// SceneIconElementGroupBase reference runs only the base version and leaves totalContentWidth
    /// unset. The isInit check comes first, so a second call recomputes nothing.
    /// </summary>
    public new void Inlt()
    {
        if (isInit)
            return;
        base.Inlt();

        RecalcContentWidth();

    }

    /// <summary>
    /// Each guid is turned into its element by an explicit conversion, and entries that give null
    /// are skipped. The sum uses the element's own data.z, not RepData.
    /// </summary>
    private void RecalcContentWidth()
    {
        totalContentWidth = 0;
        foreach (var pic in Contents)
        {
            var page = (SceneIconElement)pic.elementGuid;
            if (page == null)
                continue;
            totalContentWidth += page.data.z;
        }
    }

    /// <summary>
    /// With inltAndShow false, the caller must call Inlt before Show. Show does nothing until Inlt
    /// has resolved the style. A negative keepTime makes the group stay until Hide is called.
    /// </summary>
    public static SceneIconElementGroup Create(Guid background, SubElementConfig[] contents, float keepTime, Guid style, string audioIn, string audioOut, I_FollowableTarget target = null, Vector3 transformOffset = default, bool inltAndShow = true)
    {
        var group = new SceneIconElementGroup();
        group.Contents = contents;
        group.BGGuid = background;
        group.styleGuid = style;
        group.keepTime = keepTime;
        group.Target = target;
        group.transformOffset = transformOffset;
        group.audioOverWride_In = audioIn;
        group.audioOverWride_Out = audioOut;

        if (inltAndShow)
        {
            group.Inlt();
            group.Show();
        }
        return group;
    }

    /// <summary>
    /// Builds the icon plus two sign elements coloured by getColor(Count). For Count 2 the row is
    /// the icon, "+" and "+". A zero Count gives an empty row with no icon at all.
    /// </summary>
    public static  SceneIconElementGroup CreateIconValueChange(string iconName, float Count, I_FollowableTarget target = null, string audioOverWride = null, Func<float, Color> getColor = null, Vector3 transformOffset = default, bool inltAndShow = true)
    {
        var subConfig = new SubElementConfig[3];
        subConfig[0] = SubElementConfig.Create(iconName, Color.white);
        var iconColor = Color.white;
        if (getColor != null)
        {
            iconColor = getColor(Count); 
        }
        
        if (Count > 0)
        {
            subConfig[1] = SubElementConfig.Create("+", iconColor);
            subConfig[2] = SubElementConfig.Create("+", iconColor);
        }
        else if (Count < 0)
        {
            subConfig[1] = SubElementConfig.Create("-", iconColor);
            subConfig[2] = SubElementConfig.Create("-", iconColor);
        }
        else
        {
            subConfig = new SubElementConfig[0];
        }

        // Keep time is fixed at 1. audioIn and audioOut are passed as the override and an empty
        // string, so the exit sound comes from the style.
        var group = Create(Guid.Empty, subConfig, 1, Guid.Empty, audioOverWride, string.Empty, target, transformOffset, inltAndShow);
        group.audioOverWride_In = audioOverWride;
        
        return group;
    }
    /// <summary>
    /// 通过图标名称创建状态表
    /// </summary>
    /// <param name="width">内容块数</param>
    public static SceneIconElementGroup CreateSlider(string iconName, Vector2 currentAndMax, int width, I_FollowableTarget target = null, string audioOverWride = null, Func<float, Color> getColorByProgress = null, Vector3 transformOffset = default, bool inltAndShow = true)
    {
        // Slot 0 is the icon and slots 1 to width are the blocks. If iconName is empty, slot 0
        // keeps a default config with an empty guid.
        var subConfig = new SubElementConfig[width + 1];
        if (!string.IsNullOrEmpty(iconName))
        {
            subConfig[0] = SubElementConfig.Create(iconName, Color.white);    
        }
        
        var iconColor = Color.white;
        for (var i = 0; i < width; i++)
        {
            var pace = i / (float)width;
            // Example: current 3, max 10, width 4 gives a lineValue of 0.3 and paces 0, 0.25, 0.5
            // and 0.75. Blocks 0 and 1 are filled (Left, Middle) and blocks 2 and 3 are background
            // (Middle, Right). A max of 0 divides to infinity or NaN without throwing.
            var lineValue = (currentAndMax.x / currentAndMax.y);

            if (getColorByProgress != null)
            {
                // Every block gets one colour, taken from the overall fill ratio, not from the
                // block's own position.
                iconColor = getColorByProgress(lineValue);
                            
            }
            if (pace < lineValue)
            {
                // With width 1 the single block is always a Left piece, since i == 0 is tested
                // first.
                if (i == 0)
                    subConfig[i + 1] = SubElementConfig.Create("sliderBlock_Left", iconColor);
                else if (i == width - 1)
                    subConfig[i + 1] = SubElementConfig.Create("sliderBlock_Right", iconColor);
                else
                    subConfig[i + 1] = SubElementConfig.Create("sliderBlock_Middle", iconColor);
            }
            else
            {
                if (i == 0)
                    subConfig[i + 1] = SubElementConfig.Create("sliderBlockBG_Left", iconColor);
                else if (i == width - 1)
                    subConfig[i + 1] = SubElementConfig.Create("sliderBlockBG_Right", iconColor);
                else
                    subConfig[i + 1] = SubElementConfig.Create("sliderBlockBG_Middle", iconColor);
            }
        }
        
        // Keep time -1 makes Inlt set isInfiniteKeep, so the slider stays in keep until hidden
        // from outside.
        return Create(Guid.Empty, subConfig, -1, Guid.Empty, audioOverWride, string.Empty, target, transformOffset, inltAndShow);
    }

    
    /// <summary>
    /// This rebuilds the same block layout as CreateSlider in place; totalContentWidth is
    /// recomputed from the new contents.
    /// </summary>
    public static SceneIconElementGroup UpdateSlider(SceneIconElementGroup curGroup, string iconName, Vector2 currentAndMax, int width, Func<float, Color> getColorByProgress = null)
    {
        var subConfig = new SubElementConfig[width + 1];
    
        if (!string.IsNullOrEmpty(iconName))
        {
            subConfig[0] = SubElementConfig.Create(iconName, Color.white);
        }

        var iconColor = Color.white;
    
        for (var i = 0; i < width; i++)
        {
            var pace = i / (float)width;
            var lineValue = currentAndMax.x / currentAndMax.y;

            if (getColorByProgress != null)
            {
                iconColor = getColorByProgress(lineValue);
            }

            if (pace < lineValue)
            {
                if (i == 0)
                    subConfig[i + 1] = SubElementConfig.Create("sliderBlock_Left", iconColor);
                else if (i == width - 1)
                    subConfig[i + 1] = SubElementConfig.Create("sliderBlock_Right", iconColor);
                else
                    subConfig[i + 1] = SubElementConfig.Create("sliderBlock_Middle", iconColor);
            }
            else
            {
                if (i == 0)
                    subConfig[i + 1] = SubElementConfig.Create("sliderBlockBG_Left", iconColor);
                else if (i == width - 1)
                    subConfig[i + 1] = SubElementConfig.Create("sliderBlockBG_Right", iconColor);
                else
                    subConfig[i + 1] = SubElementConfig.Create("sliderBlockBG_Middle", iconColor);
            }
        }

        // Only the row changes. State, timing, BGGuid and Target stay as they are, and the new
        // array is read by the next AddDrawData.
        curGroup.Contents = subConfig;
        curGroup.RecalcContentWidth();
        return curGroup;
    }


    public static SceneIconElementGroup CreateProgress(string iconName, float progress, string progressIconName = "CircleProgress", I_FollowableTarget target = null, string audioOverWride = null, Func<float, Color> getColorByProgress = null, Vector3 transformOffset = default, bool inltAndShow = true, IconLocation iconLocation = IconLocation.Left)
    {
        // One slot when the icon is centred or absent, two when it sits beside the progress
        // element.
        var subConfig = new SubElementConfig[iconLocation == IconLocation.Middle ? 1 : (string.IsNullOrEmpty(iconName) ? 1 : 2)];

        // An empty or null name falls back to the same default as the parameter.
        if (string.IsNullOrEmpty(progressIconName))
            progressIconName = "CircleProgress";
        var indexer = 0;
        // For Left the icon is written first. For Right it is appended after the progress element,
        // further down.
        if (iconLocation != IconLocation.Middle && !string.IsNullOrEmpty(iconName))
            subConfig[indexer++] = SubElementConfig.Create(iconName, Color.white);

        var progressColor = Color.white;
        if (getColorByProgress != null)
        {
            progressColor = getColorByProgress(progress);
        }

        var progressConfig = SubElementConfig.Create(progressIconName, progressColor);

        // Vector4 is a struct, so this edits a local copy. The shared element keeps its data, and
        // the chosen frame reaches drawing only through RepData.
        var data = progressConfig.SceneIconElement.data;
        // data.x is advanced into a strip of frames by progress times the frame count in data.y,
        // minus one, and data.y is then set to 1 to show one frame. Example: data.x 10, data.y 8,
        // progress 0.5 gives frame 13. Progress 1 lands on the last frame, as in UpdateProgress.
        data.x += (int)(progress * (data.y - 1));
        data.y = 1;
        progressConfig.RepData = data;
        subConfig[indexer++] = progressConfig;


        if (iconLocation == IconLocation.Right && !string.IsNullOrEmpty(iconName))
            subConfig[indexer++] = SubElementConfig.Create(iconName, Color.white);
        
        // For Middle, the icon becomes the background, drawn behind the centred progress element.
        // The lookup by name happens only when iconName is set.
        return Create((iconLocation == IconLocation.Middle && !string.IsNullOrEmpty(iconName)) ? globalTable.SceneIconElementNameDic[iconName].guid : Guid.Empty, subConfig, -1, Guid.Empty, audioOverWride, string.Empty, target, transformOffset, inltAndShow);
    }
    
    /// <summary>
    /// Rebuilds the row and background exactly as CreateProgress does, on an existing group,
    /// without touching its state or timing.
    /// </summary>
    public static SceneIconElementGroup UpdateProgress(SceneIconElementGroup curGroup, string iconName, float progress, string progressIconName = "CircleProgress", Func<float, Color> getColorByProgress = null, IconLocation iconLocation = IconLocation.Left)
    {
        var subConfig = new SubElementConfig[iconLocation == IconLocation.Middle ? 1 : (string.IsNullOrEmpty(iconName) ? 1 : 2)];

        var indexer = 0;
        if (iconLocation != IconLocation.Middle && !string.IsNullOrEmpty(iconName))
            subConfig[indexer++] = SubElementConfig.Create(iconName, Color.white);
        if (string.IsNullOrEmpty(progressIconName))
            progressIconName = "CircleProgress";
        var progressColor = Color.white;
        if (getColorByProgress != null)
        {
            progressColor = getColorByProgress(progress);
        }

        var progressConfig = SubElementConfig.Create(progressIconName, progressColor);

        var data = progressConfig.SceneIconElement.data;
        // This scales by data.y - 1, so progress 1 stops on the last frame, as in CreateProgress.
        data.x += (int)(progress * (data.y - 1));
        data.y = 1;
        progressConfig.RepData = data;
        subConfig[indexer++] = progressConfig;
        if (iconLocation == IconLocation.Right && !string.IsNullOrEmpty(iconName))
            subConfig[indexer++] = SubElementConfig.Create(iconName, Color.white);

        // BGGuid is reset to empty unless the icon is centred, so switching from Middle to Left
        // removes the old background.
        var group = (iconLocation == IconLocation.Middle && !string.IsNullOrEmpty(iconName)) ? globalTable.SceneIconElementNameDic[iconName].guid : Guid.Empty;

        curGroup.BGGuid = group;
        curGroup.Contents = subConfig;
        curGroup.RecalcContentWidth();
        return curGroup;
    }


    
    /// <summary>
    /// An isInfiniteKeep request overrides keeptime with -1, which Inlt turns back into
    /// isInfiniteKeep.
    /// </summary>
    public static SceneIconElementGroup CreateIconCount(string iconName, int Count, I_FollowableTarget target = null, string audioOverWride = null, Func<float, Color> getColor = null, Vector3 transformOffset = default, float keeptime = 1, bool inltAndShow = true, bool showSign = true, bool isInfiniteKeep = false)
    {
        // A blank icon name creates no group and returns null, so callers must handle null.
        if (string.IsNullOrWhiteSpace(iconName))
            return null;
        // A negative keep time keeps the group until it is hidden from outside.
        if (isInfiniteKeep)
            keeptime = -1;
        // The three-section format gives "+12" for 12, "-3" for -3 and an empty string for 0.
        // Without the sign, the empty format prints the plain number, so 12 gives "12" and -3
        // still gives "-3".
        var loca = showSign ? Count.ToString("+#;-#;") : Count.ToString("");
        var subConfig = new SubElementConfig[loca.Length + 1];
        subConfig[0] = SubElementConfig.Create(iconName, Color.white);
        var iconColor = Color.white;
        if (getColor != null)
        {
            iconColor = getColor(Count);
        }

        for (var i = 1; i < loca.Length + 1; i++)
        {
            // Each character becomes its own element looked up by name, so "+12" gives "+", "1"
            // and "2". A character with no element is logged and left with an empty guid.
            subConfig[i] = SubElementConfig.Create(loca.Substring(i - 1, 1), iconColor);
        }

        // A zero count replaces the whole row, icon included, with an empty array.
        if (Count == 0)
        {
            subConfig = new SubElementConfig[0];
        }

        return Create(Guid.Empty, subConfig, keeptime, Guid.Empty, audioOverWride, string.Empty, target, transformOffset, inltAndShow);
    }

    /// <summary>
    /// Returns without change for a blank icon name. Like CreateIconCount, a zero Count leaves the
    /// group with an empty row.
    /// </summary>
    public static void UpdateIconCount(SceneIconElementGroup group, string iconName, int Count, Func<float, Color> getColor = null, bool showSign = true)
    {
        if (string.IsNullOrWhiteSpace(iconName))
            return;
        // totalContentWidth is recomputed for the new contents, so a change in digit count keeps
        // the centring right.
        var loca = showSign ? Count.ToString("+#;-#;") : Count.ToString("");
        var subConfig = new SubElementConfig[loca.Length + 1];
        subConfig[0] = SubElementConfig.Create(iconName, Color.white);
        
        var iconColor = Color.white;
        if (getColor != null)
        {
            iconColor = getColor(Count);
        }

        for (var i = 1; i < loca.Length + 1; i++)
        {
            subConfig[i] = SubElementConfig.Create(loca.Substring(i - 1, 1), iconColor);
        }

        if (Count == 0)
        {
            subConfig = new SubElementConfig[0];
        }

        group.Contents = subConfig;
        group.RecalcContentWidth();
    }

    /// <summary>
    /// Each pair adds its icon followed by one element per character of the signed count. Counts
    /// must have at least as many entries as iconNames.
    /// </summary>
    public static SceneIconElementGroup CreateMutlipleIconCount(IReadOnlyList<string> iconNames, IReadOnlyList<float> Counts, I_FollowableTarget target = null, string audioOverWride = null, Func<float, Color> getColor = null, Vector3 transformOffset = default, float keeptime = 1, bool inltAndShow = true)
    {
        // The list is borrowed from CollectionPool and returned when the scope ends.
        using (CollectionPool.GetCollectionScope<List<SubElementConfig>>(out var configList))
        {
            for (var j = 0; j < iconNames.Count; j++)
            {
                var iconName = iconNames[j];
                var Count = Counts[j];

                // One optional decimal is kept, so 2.5 gives "+2.5", -0.4 gives "-0.4" and 3 gives
                // "+3". The "." becomes an element name. A zero gives no digits, but its icon is
                // still added.
                var loca = Count.ToString("+0.#;-0.#;");
                configList.Add(SubElementConfig.Create(iconName, Color.white));

                var iconColor = Color.white;
                if (getColor != null) iconColor = getColor(Count);

                for (var i = 1; i < loca.Length + 1; i++)
                    configList.Add(SubElementConfig.Create(loca.Substring(i - 1, 1), iconColor));
            }

            // ToArray copies the pooled list before the scope returns it, so the group keeps no
            // reference to the pooled list.
            return Create(Guid.Empty, configList.ToArray(), keeptime, Guid.Empty, audioOverWride, string.Empty,
                target, transformOffset, inltAndShow);
        }
    }

    
    /// <summary>
    /// Integer version using a fresh list. Zero counts keep their icon here too, unlike
    /// CreateIconCount.
    /// </summary>
    public static SceneIconElementGroup CreateMutlipleIconCount(IReadOnlyList<string> iconNames, IReadOnlyList<int> Counts, I_FollowableTarget target = null, string audioOverWride = null, Func<float, Color> getColor = null, Vector3 transformOffset = default, float keeptime = 1, bool inltAndShow = true)
    {
        var configList = new List<SubElementConfig>();
        for (var j = 0; j < iconNames.Count; j++)
        {
            var iconName = iconNames[j];
            var Count = Counts[j];
        
            var loca = Count.ToString("+#;-#;");
            configList.Add(SubElementConfig.Create(iconName, Color.white));

            var iconColor = Color.white;
            if (getColor != null)
                iconColor = getColor(Count);

            for (var i = 1; i < loca.Length + 1; i++)
                configList.Add(SubElementConfig.Create(loca.Substring(i - 1, 1), iconColor));
        }

        return Create(Guid.Empty, configList.ToArray(), keeptime, Guid.Empty, audioOverWride, string.Empty, target, transformOffset, inltAndShow);
    }

    
    /// <summary>
    /// One icon looked up by name, with no background and the style's default exit sound.
    /// </summary>
    public static SceneIconElementGroup CreateSingleIcon(string iconName, I_FollowableTarget target = null, string audioOverWride = null, Vector3 transformOffset = default, float keeptime = 1, bool inltAndShow = true)
    {
        var subConfig = new SubElementConfig[1];
        subConfig[0] = SubElementConfig.Create(iconName, Color.white);

        return Create(Guid.Empty, subConfig, keeptime, Guid.Empty, audioOverWride, string.Empty, target, transformOffset, inltAndShow);
    }
    
    public static SceneIconElementGroup CreateSingleIconAndBG(string bg, string icon, I_FollowableTarget target = null, string audioOverWride = null, Vector3 transformOffset = default, float keeptime = 1, bool inltAndShow = true, Color colorOverwride = default)
    {
        // A default Color is transparent black and is replaced by white, so a fully transparent
        // black tint cannot be requested.
        if (colorOverwride == default)
            colorOverwride = Color.white;
        
        var subConfig = new SubElementConfig[1];
        subConfig[0] = SubElementConfig.Create(icon, colorOverwride);

        // The background is looked up by name, while the icon goes through
        // SubElementConfig.Create.
        return Create(globalTable.SceneIconElementNameDic[bg].guid, subConfig, keeptime, Guid.Empty, audioOverWride, string.Empty, target, transformOffset, inltAndShow);
    }
    
    /// <summary>
    /// Takes the guid directly, so no name lookup or missing-name log occurs.
    /// </summary>
    public static SceneIconElementGroup CreateSingleIcon(Guid iconguid, I_FollowableTarget target = null, string audioOverWride = null, Vector3 transformOffset = default, float keeptime = 1,  bool inltAndShow = true)
    {
        var subConfig = new SubElementConfig[1];
        subConfig[0] = SubElementConfig.Create(iconguid, Color.white);

        return Create(Guid.Empty, subConfig, keeptime, Guid.Empty, audioOverWride, string.Empty, target, transformOffset, inltAndShow);
    }
    
    /// <summary>
    /// Adds the background, then each content element in order, to DataList. Each point goes
    /// through localToWorld with AnimationOffset.w as a fourth component. Then x, z and w are
    /// multiplied by CurrentZoon while y is left as is.
    /// </summary>
    public override void AddDrawData(Matrix4x4 localToWorld, float CurrentZoon, List<SceneIconDrawElement> DataList)
    {
        var dic = Zennerix.ResourcesLoader.sceneIconConfig.SceneIconElementDic;
        if (dic.TryGetValue(BGGuid, out var BG))
        {
            var inWorldPos = Helpers.MergeV3V4ToV3(BG.offset , this.AnimationOffset);
            var drawOffset = Helpers.MergeV3AndFloat(localToWorld.MultiplyPoint(inWorldPos), this.AnimationOffset.w);
            drawOffset.x *= CurrentZoon;
            drawOffset.z *= CurrentZoon;
            drawOffset.w *= CurrentZoon;
            DataList.Add(new SceneIconDrawElement()
            {
                transform = Helpers.MergeV4(transform, transformOffset, drawOffset),
                data = BG.data,
                color = Helpers.MulColorV4(Color.white, ColorMuliple),
            });
        }

        // Running x position of the row in the same units as data.z divided by 32. Each element
        // adds half its width before it is drawn and half after, so its centre lands mid-span.
        float totalOffset = 0;
        
        // A group without Contents still draws its background.
        if (Contents == null) return;
        foreach (var config in Contents)
        {
            // Elements whose guid is not in the dictionary are skipped and take up no width in the
            // layout.
            if (dic.TryGetValue(config.elementGuid, out var page))
            {
                // RepData, when set, replaces the element's data, as the progress factories do to
                // pick one frame.
                var data = config.RepData ?? page.data;
                // Example: widths 32 and 64 give totalContentWidth 96, and half of 96/32 is 1.5.
                // The first centre is 0.5 - 1.5 = -1. The second is 2 - 1.5 = 0.5. The spans run
                // from -1.5 to 1.5, centred on page.offset.x.
                totalOffset += data.z/32f / 2f;
                var inWorldPos = Helpers.MergeV3V4ToV3(
                    new Vector3(page.offset.x + totalOffset - (this.totalContentWidth/32f) / 2f, page.offset.y, page.offset.z) , 
                    this.AnimationOffset);
                var drawOffset = Helpers.MergeV3AndFloat(localToWorld.MultiplyPoint(inWorldPos), this.AnimationOffset.w);
                drawOffset.x *= CurrentZoon;
                drawOffset.z *= CurrentZoon;
                drawOffset.w *= CurrentZoon;
                DataList.Add(new SceneIconDrawElement()
                {
                    transform = Helpers.MergeV4(transform, transformOffset, drawOffset),
                    data = data,
                    color = Helpers.MulColorV4(config.color, ColorMuliple),
                });
                totalOffset += data.z/32f / 2f;
            }
        }
    }
    /// <summary>
    /// Where CreateProgress and UpdateProgress place the icon relative to the progress element.
    /// Middle uses the icon as background.
    /// </summary>
    public enum IconLocation
    {
        Left,
        Middle,
        Right
    }
}


/// <summary>
/// One entry of a group's row: which element to draw and its tint. AddDrawData reads elementGuid,
/// color and RepData.
/// </summary>
[Serializable]
public struct SubElementConfig
{
    [SceneIconElementSelecter]
    public Guid elementGuid;
    public Color color;
    public float LifeTime;

    public Vector4 offset;
    public float timeOffset;

    /// <summary>
    /// When null, the element's own data is drawn.
    /// </summary>
    public Vector4? RepData;

    /// <summary>
    /// Returns the default value when the guid is not in the table.
    /// </summary>
    public SceneIconElement SceneIconElement => globalTable.SceneIconElementDic.GetValueOrDefault(elementGuid);

    public static SubElementConfig Create(Guid guid, Color color)
    {
        return new SubElementConfig() { elementGuid = guid, color = color };
    }

    /// <summary>
    /// A missing name logs an error and returns a config with an empty guid and a transparent-black
    /// colour.
    /// </summary>
    public static SubElementConfig Create(string name, Color color)
    {
        var config = new SubElementConfig();
        if (!globalTable.SceneIconElementNameDic.TryGetValue(name, out var element))
        {
            Log.Logger.LogError($"没有找到指定key的图标{name}", null);
            return config;
        }

        config.elementGuid = element.guid;
        config.color = color;
        return config;
    }
    


}


/// <summary>
/// Shared lifecycle of a scene icon group. Inlt registers it and picks a style. Show starts enter.
/// Update steps enter, keep and exit. Close queues it for removal from SceneIconModule.
/// </summary>
public abstract class SceneIconElementGroupBase
{
    [SceneIconStyleSelecter]
    public Guid styleGuid;
    /// <summary>
    /// Resolved from styleGuid in Inlt. If null, Update retries the lookup each frame and the enter
    /// and exit steps do nothing.
    /// </summary>
    public SceneIconGroupStyle style;
    public Vector4 transform;
    public Vector4 transformOffset;
    public Vector4 AnimationOffset;

    public Vector4 ColorMuliple;
    public float Progress;
    public SceneIconElementGroupState state;
    /// <summary>
    /// Set by Inlt from keepTime &lt; 0. While true, the keep state never advances, so only an
    /// outside Hide ends it.
    /// </summary>
    public bool isInfiniteKeep;

    public string audioOverWride_In;
    
    public string audioOverWride_Out;
    public bool visable;
    /// <summary>
    /// When set, finishing the exit animation does not Close the group. It stays in the exit state
    /// and in the module's list.
    /// </summary>
    public bool keepOnHide;
    public bool isDestroy;
    public I_FollowableTarget Target;

    /// <summary>
    /// ANDed with SceneIconModule.visibleLayer. A group whose bits do not overlap is updated but
    /// not drawn.
    /// </summary>
    public SceneIconLayer layer;

    /// <summary>
    /// 不再受相机远近影响的大小
    /// </summary>
    public bool dontScaleByCamera;

    public abstract SceneIconElementGroupBase CopyGroup();
    public abstract void AddDrawData(Matrix4x4 localToWorld, float CurrentZoon, List<SceneIconDrawElement> DataList);
    public bool isInit;

    /// <summary>
    /// Progress is reset to 0 and isDestroy to false, so the target starts a fresh lifecycle.
    /// Target, layer, style, visable and isInit are not copied.
    /// </summary>
    public static void TransferBaseData(SceneIconElementGroupBase scource, SceneIconElementGroupBase target)
    {
        target.styleGuid = scource.styleGuid;
        target.transform = scource.transform;
        target.transformOffset = scource.transformOffset;
        target.AnimationOffset = scource.AnimationOffset;
        target.audioOverWride_In = scource.audioOverWride_In;
        target.audioOverWride_Out = scource.audioOverWride_Out;

        target.keepTime = scource.keepTime;
        target.Progress = 0;

        target.keepOnHide = scource.keepOnHide;
        target.isDestroy = false;
    }

    /// <summary>
    /// Must run before Show, since Show needs the style set here. isInit makes repeat calls
    /// harmless, so the group is added to the module list only once.
    /// </summary>
    public virtual void Inlt()
    {
        if (isInit)
            return;
        isInit = true;
        // Without a module instance the group is never added, so nothing updates or draws it.
        if (SceneIconModule.Instance != null)
            SceneIconModule.Instance.groupList.Add(this);
        visable = true;
        // The group sits in closed, where Update does no animation, until Show moves it to enter.
        state = SceneIconElementGroupState.closed;
        // Read here, so keepTime must be set before Inlt.
        isInfiniteKeep = keepTime < 0;
        ColorMuliple = Vector4.one;
        layer = SceneIconLayer.Default;
        if (styleGuid == Guid.Empty)
            this.style =
                ResourcesLoader.sceneIconConfig.SceneIconStyleDic.GetValueOrDefault(Guid.Empty);
        else
            style = ResourcesLoader.sceneIconConfig.SceneIconStyleDic.GetValueOrDefault(styleGuid);
    }

    /// <summary>
    /// Without a style this does nothing, leaving the group in the closed state Inlt set. The
    /// override sound wins over the style's in-sound, and both are played only when there is a
    /// Target.
    /// </summary>
    public virtual void Show()
    {
        if (style == null)
            return;
        state = SceneIconElementGroupState.enter;
        Progress = 0;
        if (Target != null)
        {
            var targetPos = FollowableUtil.GetFollowPosition(Target);
            if (!string.IsNullOrEmpty(style.audio_IN) || !string.IsNullOrEmpty(audioOverWride_In))
                AudioManager.Instance.PlayOneShot(!string.IsNullOrEmpty(audioOverWride_In) ? audioOverWride_In : style.audio_IN, targetPos);
            // Snaps the group to the target now, keeping transform.w, so the first frame does not
            // draw at a stale position.
            transform = Helpers.MergeV3AndFloat(targetPos, transform.w);
        }
    }

    public virtual void Hide()
    {
        // The guard stops a second Hide from replaying the exit sound and restarting the exit
        // animation.
        if (state == SceneIconElementGroupState.exit)
            return;
        state = SceneIconElementGroupState.exit;
        // The override out-sound wins over the style's.
        if (!string.IsNullOrEmpty(style?.audio_Out) || !string.IsNullOrEmpty(audioOverWride_Out))
            AudioManager.Instance.PlayOneShot(!string.IsNullOrEmpty(audioOverWride_Out) ? audioOverWride_Out : style?.audio_Out, FollowableUtil.GetFollowPosition(Target));
        Progress = 0;
    }

    /// <summary>
    /// Progress restarts at 0 so KeepUpdate measures keepTime from this moment.
    /// </summary>
    public virtual void Keep()
    {
        state = SceneIconElementGroupState.keep;
        Progress = 0;
    }

    /// <summary>
    /// Removal is only queued. SceneIconModule drops the group after its current pass, so a group
    /// closing mid-pass can still be drawn that frame.
    /// </summary>
    public virtual void Close()
    {
        state = SceneIconElementGroupState.closed;
        FrameworkNs.Module< SceneIconModule>.Instance.RemoveElement(this);
        isDestroy = true;
    }


    public virtual void Update(float deltaTime)
    {
        // Covers groups whose style was missing at Inlt or that were never initialised.
        if (style == null)
        {
            style = ResourcesLoader.sceneIconConfig.SceneIconStyleDic.GetValueOrDefault(styleGuid);
        }
        switch (state)
        {
            case SceneIconElementGroupState.enter:
                EnterUpdate(deltaTime);
                break;
            case SceneIconElementGroupState.keep:
                // An infinite keep skips KeepUpdate, so Progress never reaches 1 and Hide is never
                // triggered from here.
                if (!isInfiniteKeep) 
                    KeepUpdate(deltaTime);
                break;
            case SceneIconElementGroupState.exit:
                ExitUpdate(deltaTime);
                break;
            case SceneIconElementGroupState.closed:
                break;
            default:
                break;
        }
        
        //更新跟随目标Position
        if (Target is IDestroyable destroy)
        {
            // Only targets that implement IDestroyable and are not destroyed are followed each
            // frame. Other targets are positioned only once, in Show.
            if (!destroy.IsDestroy)
            {
                this.transform = Helpers.MergeV3AndFloat(FollowableUtil.GetFollowPosition(Target), this.transform.w);
            }
            
        }
    }

    public virtual void EnterUpdate(float deltaTime)
    {
        if (style == null)
            return;
        // Example: InTime 0.25 and frames of 0.05 reach 1 on the fifth frame. Progress can pass 1
        // slightly, and the curves are read at that value before Keep resets it.
        Progress += deltaTime / style.InTime;
        AnimationOffset.x = style.In_transformX.Evaluate(Progress);
        AnimationOffset.y = style.In_transformY.Evaluate(Progress);
        AnimationOffset.w = style.In_scale.Evaluate(Progress);
        ColorMuliple.w = style.In_alpha.Evaluate(Progress);
        if (Progress >= 1)
            Keep();
    }

    public virtual void KeepUpdate(float deltaTime)
    {
        // A keepTime of 0 divides to infinity, so the group hides on its first keep frame. With
        // keepTime 1 and 60 frames a second, it hides after about 60 frames.
        Progress += deltaTime / keepTime;
        if (Progress >= 1)
            Hide();
    }

    public virtual void ExitUpdate(float deltaTime)
    {
        if (style == null)
            return;
        Progress += deltaTime / style.OutTime;
        AnimationOffset.x = style.Out_transformX.Evaluate(Progress);
        AnimationOffset.y = style.Out_transformY.Evaluate(Progress);
        AnimationOffset.w = style.Out_scale.Evaluate(Progress);
        ColorMuliple.w = style.Out_alpha.Evaluate(Progress);
        // With keepOnHide the group keeps running this step, and Progress keeps growing past 1.
        if (Progress >= 1 && !keepOnHide)
            Close();
    }
    /// <summary>
    /// Seconds spent in keep. A negative value means keep until hidden, as set up by Inlt.
    /// </summary>
    public float keepTime;
}
