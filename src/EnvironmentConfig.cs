/*
 * Data asset holding lighting, voxel light, fog, post-processing and ground, rain, snow and wind
 * settings as gradients, curves and plain floats, plus a reference to a camera-following particle
 * component.
 */
using Sirenix.OdinInspector;
using UnityEngine;
using UnityEngine.Rendering;
using UnityEngine.Serialization;

[CreateAssetMenu(menuName = "DataTable/MapData/EnvironmentConfig")]
public class EnvironmentConfig : SerializedScriptableObject {
    /// <summary>
    /// GradientUsage(true) lets these gradients hold HDR colours above 1 in the Inspector.
    /// </summary>
    [GradientUsage(true)] public Gradient DaySky;
    [GradientUsage(true)] public Gradient DayEquator;
    [GradientUsage(true)] public Gradient DayGround;

    [GradientUsage(true)] public Gradient SunColor;
    public AnimationCurve SunIntensity;
    public AnimationCurve SunShadowIntensity;
    public AnimationCurve SunDirX;
    public AnimationCurve SunDirY;
    public AnimationCurve SunDirZ;
    public AnimationCurve decayRate;
    
    //体素光
    public AnimationCurve VoxelLightMin;
    public AnimationCurve VoxelLightMax;
    public AnimationCurve insideDarkIntensity;
    
    
    [GradientUsage(true)] public Gradient fogColor;
    public AnimationCurve fogStart;
    public AnimationCurve fogEnd;

    public VolumeProfile postVolumeProfile;

    public AnimationCurve groundIntensity;
    public Texture2D CloudMap;
    public CameraBaseParticle CameraBaseParticle;

    /// <summary>
    /// FormerlySerializedAs makes assets saved under the field name GroundWet load into this field.
    /// </summary>
    [FormerlySerializedAs("GroundWet")] public float GroundWetIntensity;
    public float RinWaveIntensity;
    public float SnowIntensity = 0;
    public float windIntensity;
}
