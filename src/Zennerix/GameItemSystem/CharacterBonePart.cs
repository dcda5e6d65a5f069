/*
 * Character bones and attachment points, each with a pair of display labels. The first seventeen
 * members, Hips to Head, match bodyPart in name and order, so they share the values 0 to 16.
 */
namespace Zennerix.GameItemSystem
{
    /// <summary>
    /// 角色骨骼
    /// </summary>
    public enum CharacterBonePart
    {
        [ProjectSchoolNs.EnumLabel("骨盆", "Hips")]
        Hips,

        [ProjectSchoolNs.EnumLabel("大腿", "大腿")]
        LeftUpLeg,

        [ProjectSchoolNs.EnumLabel("左腿", "左腿")]
        LeftLeg,

        [ProjectSchoolNs.EnumLabel("左脚", "左脚")]
        LeftFoot,

        [ProjectSchoolNs.EnumLabel("右大腿", "右大腿")]
        RightUpLeg,

        [ProjectSchoolNs.EnumLabel("右腿", "右腿")]
        RightLeg,

        [ProjectSchoolNs.EnumLabel("右脚", "右脚")]
        RightFoot,

        [ProjectSchoolNs.EnumLabel("脊柱", "脊柱")]
        Spine,

        [ProjectSchoolNs.EnumLabel("下脊柱", "下脊柱")]
        Spine1,

        [ProjectSchoolNs.EnumLabel("左手大臂", "左手大臂")]
        LeftArm,

        [ProjectSchoolNs.EnumLabel("左手小臂", "左手小臂")]
        LeftForeArm,

        [ProjectSchoolNs.EnumLabel("左手", "左手")]
        LeftHand,

        [ProjectSchoolNs.EnumLabel("右手大臂", "右手大臂")]
        RightArm,

        [ProjectSchoolNs.EnumLabel("右手小臂", "右手小臂")]
        RightForeArm,

        [ProjectSchoolNs.EnumLabel("右手", "右手")]
        RightHand,

        [ProjectSchoolNs.EnumLabel("脖子", "脖子")]
        Neck,

        [ProjectSchoolNs.EnumLabel("头", "头")]
        Head,

        /// <summary>
        /// Root is 17, the first member beyond those shared with bodyPart.
        /// </summary>
        [ProjectSchoolNs.EnumLabel("根部","根部")]
        Root,

        /// <summary>
        /// Attach1 and Attach2 take 18 and 19 by declaration order.
        /// </summary>
        [ProjectSchoolNs.EnumLabel("附加点1","附加点1")]
        Attach1,
        [ProjectSchoolNs.EnumLabel("附加点2","附加点2")]
        Attach2,
        /// <summary>
        /// Set explicitly to 21, which leaves 20 unused; Attach4 and the members after it continue
        /// from 22 up to hair2 at 26.
        /// </summary>
        [ProjectSchoolNs.EnumLabel("附加点3","附加点3")]
        Attach3 = 21,
        [ProjectSchoolNs.EnumLabel("附加点4","附加点4")]
        Attach4,
        [ProjectSchoolNs.EnumLabel("左胸","左胸")]
        Leftbreast,
        [ProjectSchoolNs.EnumLabel("右胸","右胸")]
        Rightbreast,
        [ProjectSchoolNs.EnumLabel("头发1","头发1")] 
        hair1,
        [ProjectSchoolNs.EnumLabel("头发2","头发2")] 
        hair2,
    }

}
