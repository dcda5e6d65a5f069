/*
 * Builds a random character Appearance from weighted option lists edited in the inspector.
 * GenAppearance draws one entry from each list through ProbabilityTool.ProbabilityRandom. It
 * copies the chosen asset's id, or the chosen color, into the Appearance. Physique, Stature and
 * Fat are copied unchanged, so those three body values are fixed per config rather than drawn. The
 * useSuit flag picks between one suit group and separate upper, lower and shoe parts, and each of
 * the four decoration lists adds at most one attachment id.
 */
using FrameworkNs;
using Sirenix.OdinInspector;
using System.Collections.Generic;
using UnityEngine;
using Zennerix.CharacterSystem;

[CreateAssetMenu(fileName = "new CharacterAppearanceConfig",
          menuName = "DataTable/Character/CharacterAppearanceConfig")]
public class CharacterAppearanceGenerationConfig : SerializedScriptableObject
{
    public List<(Color, float)> SkinColor;
    public List<(CharacterPart, float)> hair;
    public List<(Color, float)> hairColor;
    public List<(CharacterHeadPart, float)> head;
    public List<(CharacterEyeConfig, float)> eye;
    public List<(CharacterMouthConfig, float)> mouth;
    public List<(CharacterNoseConfig, float)> nose;
    public List<(CharacterBrowConfig, float)> brow;
    public float Physique = 0.5f;
    public float Stature;
    public float Fat = 0.5f;
    public bool useSuit;
    public List<(CharacterPart, float)> upper;
    public List<(CharacterPart, float)> lower;
    public List<(CharacterPart, float)> shoe;
    public List<(CharacterPartGroup, float)> suit;
    public List<(CharacterPart, float)> decorate1;
    public List<(CharacterPart, float)> decorate2;
    public List<(CharacterPart, float)> decorate3;
    public List<(CharacterPart, float)> decorate4;

    public Appearance GenAppearance()
    {
        Appearance appearance = new Appearance();
        // Attachment starts as a fresh empty list, so ids come only from the decoration picks
        // below.
        appearance.Attachment = new List<long>();
        // The hair, color and face picks are dereferenced or stored without a null check, so these
        // lists need to yield an entry.
        appearance.HairID = ProbabilityTool.ProbabilityRandom(hair).Id;
        appearance.hairColor = ProbabilityTool.ProbabilityRandom(hairColor);
        appearance.SkinColor = ProbabilityTool.ProbabilityRandom(SkinColor);
        appearance.Brow = ProbabilityTool.ProbabilityRandom(brow).id;
        appearance.Eye = ProbabilityTool.ProbabilityRandom(eye).id;
        appearance.Mouth = ProbabilityTool.ProbabilityRandom(mouth).id;
        appearance.Nose = ProbabilityTool.ProbabilityRandom(nose).id;
        appearance.Head = ProbabilityTool.ProbabilityRandom(head).Id;
        appearance.Physique = Physique;
        appearance.Stature = Stature;
        appearance.fat = Fat;
        // When useSuit is true only Suit is set and Upper, Lower and Shoe keep whatever Appearance
        // initializes them to; when false the suit list is not read.
        if (useSuit)
        {
            appearance.Suit = ProbabilityTool.ProbabilityRandom(suit).Id;
        }
        else
        {
            appearance.Upper = ProbabilityTool.ProbabilityRandom(upper).Id;
            appearance.Lower = ProbabilityTool.ProbabilityRandom(lower).Id;
            appearance.Shoe = ProbabilityTool.ProbabilityRandom(shoe).Id;
        }

        // A null decoration pick adds nothing, so each of these four slots may stay empty.
        var c1 = ProbabilityTool.ProbabilityRandom(decorate1);
        if (c1 != null)
        {
            appearance.Attachment.CheckAndAdd(c1.Id);
        }
        var c2 = ProbabilityTool.ProbabilityRandom(decorate2);
        if (c2 != null && c2)
        {
            appearance.Attachment.CheckAndAdd(c2.Id);
        }
        var c3 = ProbabilityTool.ProbabilityRandom(decorate3);
        if (c3 != null)
        {
            appearance.Attachment.CheckAndAdd(c3.Id);
        }
        var c4 = ProbabilityTool.ProbabilityRandom(decorate4);
        if (c4 != null)
        {
            appearance.Attachment.CheckAndAdd(c4.Id);
        }        
        
        return appearance;
    }
}
