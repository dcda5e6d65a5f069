/*
 * Builds character portrait icons off screen. It assembles a sprite rig from an Appearance,
 * renders Camera into SmallPreviewRT and copies the pixels into a new Texture2D. The parts are
 * built in a fixed order: hair, cloth, head, facial features, then extras. GenHead moves the hair
 * parent and the feature renderers to anchor points on the new face, and hats added afterwards
 * land under the already positioned hair parent. Each part step destroys the instance from the
 * previous call, so the same rig is reused for every icon. The object is active only while an icon
 * is being generated.
 */
using FrameworkNs;
using System.Collections.Generic;
using ProjectSchoolNs.CharacterNs;
using Sirenix.OdinInspector;
using Sirenix.Serialization;
using UnityEngine;
using UnityEngine.Serialization;

[ExecuteInEditMode]
public class CharacterIconGenerator : SingletonMonoBehaviour<CharacterIconGenerator>
{
    public Camera Camera;
    public Transform 身体父级;
    public Transform 头部父级;
    public Transform 头发父级;


    public SpriteRenderer 左眼;
    public SpriteRenderer 右眼;

    public SpriteRenderer 左眉毛;
    public SpriteRenderer 右眉毛;

    public SpriteRenderer 嘴;
    public SpriteRenderer 鼻子;

    public SpriteRenderer 眼镜;
    public SpriteRenderer 胡子;
    public SpriteRenderer[] 装饰;

    public RenderTexture SmallPreviewRT;

    /// <summary>
    /// Appearance being rendered; every Gen step reads it, so it is set before Renderer runs.
    /// </summary>
    public Zennerix.CharacterSystem.Appearance current;

    private GameObject cloth;

    /// <summary>
    /// Hat instances from the last icon, destroyed at the start of the next GenOtherPart.
    /// </summary>
    public List<GameObject> otherPart = new List<GameObject>();

    private GameObject face;

    private GameObject hair;
    public GameObject defualtClothGO;
    public GameObject defualtHairGO;
    public GameObject defualtFaceGO;

    public Material clothMat;
    public Material hairMat;

    public Material defualtMat;
    /// <summary>
    /// Has no effect in the code here; glasses take their position from the face's GlassPoint.
    /// </summary>
    [FormerlySerializedAs("eyeOffset")] public Vector3 glassOffset;

    

    public Texture2D GenIcon(Character curCharacter)
    {
        return GenIcon(curCharacter.Appearance);
    }

    public Texture2D GenIcon(Zennerix.CharacterSystem.Appearance appearance)
    {
        // Activated only for the render and deactivated before returning, so the rig stays hidden
        // between icons.
        gameObject.SetActive(true);
        // The render texture is recreated before each render.
        SmallPreviewRT.Release();
        SmallPreviewRT.Create();

        SetCharacter(appearance);
        Renderer();
        Camera.Render();
        var output = toTexture2D(SmallPreviewRT);
        // Overrides the point filtering that toTexture2D set.
        output.filterMode = FilterMode.Bilinear;
        gameObject.SetActive(false);
        return output;
    }

    private Texture2D toTexture2D(RenderTexture rTex)
    {
        // A fixed 128x128 RGBA32 texture with no mipmaps; the final true requests linear colour
        // space.
        var dest = new Texture2D(128, 128, TextureFormat.RGBA32, false, true);
        // ReadPixels copies from whichever render texture is active, so the source must be made
        // active first.
        RenderTexture.active = rTex;
        dest.filterMode = FilterMode.Point;
        dest.ReadPixels(new Rect(0, 0, rTex.width, rTex.height), 0, 0);
        RenderTexture.active = null; //可handle也可以不handle
        // Apply uploads the pixels that were read, making them usable as a texture.
        dest.Apply();
        return dest;
    }

    private void SetCharacter(Zennerix.CharacterSystem.Appearance curCharacter)
    {
        current = curCharacter;
    }

    private void Renderer()
    {
        GenHair();
        GenCloth();
        GenHead();
        GenFacialFeatures();
        GenOtherPart();
    }

    /// <summary>
    /// Nose, mouth and hair anchors are looked up with Transform.Find, so they must be direct
    /// children of the face root. Glasses and moustache anchors are optional: when missing, those
    /// renderers keep their previous position.
    /// </summary>
    private void UpdatePartPosition()
    {
        if (face != null)
        {
            //左眼右眼，我是按照一个镜像的思路去处理，所以右眼是镜像布局，而不是转置的
            左眼.transform.position = face.transform.DeepFindChild("EyePoint_L").position;
            右眼.transform.position = face.transform.DeepFindChild("EyePoint_R").position;

            左眉毛.transform.position = face.transform.DeepFindChild("BrowPoint_L").position;
            右眉毛.transform.position = face.transform.DeepFindChild("BrowPoint_R").position;

            鼻子.transform.position = face.transform.Find("NosePoint").position;
            嘴.transform.position = face.transform.Find("MouthPoint").position;
            // Hair was already parented under this transform, so moving it carries the hair along.
            头发父级.transform.position = face.transform.Find("HairPoint").position;
            if (face.transform.DeepFindChild("GlassPoint") != null)
            {
                眼镜.transform.position = face.transform.DeepFindChild("GlassPoint").position;
            }

            if (face.transform.DeepFindChild("MustachePoint") != null)
            {
                胡子.transform.position = face.transform.DeepFindChild("MustachePoint").position;
            }
        }
    }


    /// <summary>
    /// When a lookup fails, that feature keeps the sprite from the previous icon, since nothing is
    /// cleared here.
    /// </summary>
    private void GenFacialFeatures()
    {
        if (CharacterPartSubModule.GetEye(current.Eye, out var eyeConfig))
        {
            if (eyeConfig.SameDir)
            {
                右眼.transform.localScale = new Vector3(1, 1, 1);
            }
            else
            {
                // A negative x scale mirrors the right eye, so one sprite serves both sides.
                右眼.transform.localScale = new Vector3(-1, 1, 1);
            }

            左眼.sprite = eyeConfig.Profile;
            右眼.sprite = eyeConfig.Profile;
        }

        if (CharacterPartSubModule.GetBrow(current.Brow, out var browConfig))
        {
            左眉毛.sprite = browConfig.Profile;
            右眉毛.sprite = browConfig.Profile;
        }

        if (CharacterPartSubModule.GetMouth(current.Mouth, out var mouthConfig))
        {
            嘴.sprite = mouthConfig.Profile;
        }

        if (CharacterPartSubModule.GetNose(current.Nose, out var noseConfig))
        {
            鼻子.sprite = noseConfig.Profile;
            // The nose is tinted with skin colour so it matches the face.
            鼻子.color = current.SkinColor;
        }
    }

    private void GenHead()
    {
        // The previous face is destroyed first, so its anchors no longer count once the new face
        // is built.
        DestroyImmediate(face);
        if (CharacterPartSubModule.GetHead(current.Head, out var headConfig))
        {
            if (headConfig.FaceProfile != null)
            {
                face = Instantiate(headConfig.FaceProfile);
                var headLocalPos = 头部父级.transform.localPosition;
                // The head offset applies only when a configured face exists; the default face
                // leaves the head parent's y where the last icon put it.
                headLocalPos.y = headConfig.headOffset;
                头部父级.transform.localPosition = headLocalPos;
            }
        }

        if (face == null)
        {
            face = Instantiate(defualtFaceGO);
        }

        face.GetComponent<SpriteRenderer>().color = current.SkinColor;
        face.GetComponent<SpriteRenderer>().sharedMaterial = defualtMat;
        face.transform.SetParent(头部父级);
        // Parenting keeps world position, so the local transform is reset to sit exactly at the
        // head parent.
        face.transform.ResetTRS();


        // Features are placed only after the new face is in place, because their anchors belong to
        // that face.
        UpdatePartPosition();
    }

    private void GenCloth()
    {
        DestroyImmediate(cloth);
        // A positive Suit value takes priority over Upper, so an outfit group replaces the
        // separate top.
        if (current.Suit > 0)
        {
            if (CharacterPartSubModule.GetPartGroup(current.Suit, out var cur))
            {
                if (cur.ProfileGO != null)
                {
                    cloth = Instantiate(cur.ProfileGO);
                }
                else
                {
                    // Unlike the Upper path, a suit sprite is wrapped in the default cloth object
                    // without checking CanCreateProfileGoBySprite.
                    if (cur.ProfileSprite)
                    {
                        cloth = Instantiate(defualtClothGO);
                        cloth.GetComponentInChildren<SpriteRenderer>().sprite = cur.ProfileSprite;
                    }
                }
            }
        }
        else
        {
            if (CharacterPartSubModule.GetPart(current.Upper, out var partConfig))
            {
                if (partConfig.ProfileGO != null)
                {
                    cloth = Instantiate(partConfig.ProfileGO);
                }
                else if (partConfig.CanCreateProfileGoBySprite)
                {
                    if (partConfig.ProfileSprite)
                    {
                        cloth = Instantiate(defualtClothGO);
                        cloth.GetComponentInChildren<SpriteRenderer>().sprite = partConfig.ProfileSprite;
                    }
                }
            }
        }

        // Any failed lookup, or a config with neither object nor sprite, falls back to the default
        // cloth.
        if (cloth == null)
        {
            cloth = Instantiate(defualtClothGO);
        }

        cloth.GetComponent<SpriteRenderer>().sharedMaterial = clothMat;
        cloth.GetComponent<SpriteRenderer>().color = current.SkinColor;

        // Passing false keeps the local transform, so the cloth takes its offset relative to the
        // body parent.
        cloth.transform.SetParent(身体父级, false);

        cloth.transform.localPosition = new Vector3(0, 0, 0.1f);
    }


    private void GenHair()
    {
        DestroyImmediate(hair);
        // Only a configured ProfileGO is used for hair; there is no sprite fallback as for cloth.
        if (CharacterPartSubModule.GetPart(current.HairID, out var cur))
        {
            if (cur.ProfileGO != null) hair = Instantiate(cur.ProfileGO);
        }

        if (hair == null)
        {
            hair = Instantiate(defualtHairGO);
        }


        hair.transform.SetParent(头发父级, false);

        // Colour and material go on every child renderer, so hair built from several sprites is
        // tinted evenly.
        var spr = hair.transform.GetComponentsInChildren<SpriteRenderer>();
        foreach (var renderer1 in spr)
        {
            renderer1.color = current.hairColor;
            renderer1.material = hairMat;
        }
    }

    private void GenOtherPart()
    {
        // Glasses and moustache are cleared first, so an appearance without them shows none.
        眼镜.sprite = null;
        胡子.sprite = null;
        if (otherPart != null)
        {
            // Hats are destroyed in reverse order, and the list is then cleared so it holds only
            // this icon's hats.
            for (var i = otherPart.Count - 1; i >= 0; i--)
            {
                otherPart[i].DestroySelf();
            }
        }

        otherPart.Clear();
        if (current.Attachment == null)
        {
            return;
        }

        foreach (var attachment in current.Attachment)
        {
            // Attachments whose GUID is not in the part dictionary are skipped.
            if (Zennerix.ResourcesLoader.characterConfig.characterPartConfigV2.partGUIDDic.TryGetValue(attachment, out var partConfig))
            {
                // The glasses bit is checked before the moustache bit, so a part carrying both is
                // treated as glasses; with several glasses the last one wins.
                if ((partConfig.partMask & PartMask.glass) != 0)
                {
                    if (partConfig.ProfileSprite != null) 眼镜.sprite = partConfig.ProfileSprite;
                    continue;
                }

                if ((partConfig.partMask & PartMask.mustache) != 0)
                {
                    if (partConfig.ProfileSprite != null)
                    {
                        胡子.sprite = partConfig.ProfileSprite;
                        胡子.color = current.hairColor;
                    }

                    continue;
                }

                // This needs an exact match, so a mask that combines hat with other bits is not
                // instantiated.
                if (partConfig.partMask == PartMask.hat && partConfig.ProfileGO != null)
                {
                    var go = Instantiate(partConfig.ProfileGO);
                    go.transform.SetParent(头发父级, false);

                    otherPart.Add(go);
                    continue;
                }
            }
        }
    }
}
