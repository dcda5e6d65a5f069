/*
 * Humanoid body parts numbered from Hips at 0 to Head at 16; they match the first seventeen
 * CharacterBonePart members in name and order, so casting between the two lines up for these
 * parts.
 */
namespace ProjectSchoolNs
{
    public enum bodyPart
    {
        Hips,
        LeftUpLeg,
        LeftLeg,
        LeftFoot,
        RightUpLeg,
        RightLeg,
        RightFoot,
        Spine,
        Spine1,
        LeftArm,
        LeftForeArm,
        LeftHand,
        RightArm,
        RightForeArm,
        RightHand,
        Neck,
        Head,
    }
}
