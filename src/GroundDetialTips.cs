/*
 * Shows a ground tile's details: a material-driven icon, name, description, price per grid cell
 * and sources. ID -1 marks a reset entry that shows only a localized label and hides the rest, and
 * any other ground shows them again. Each call gives the icon its own material copy, and OnDestroy
 * destroys the last copy.
 */
using UnityEngine;
using UnityEngine.UI;
using TMPro;
using FrameworkNs;
using Zennerix;
using ProjectSchoolNs;
using ProjectSchoolNs.UINs;
using ProjectSchoolNs.WorldNs;

public class GroundDetialTips : UIPanelBase
{
    public RawImage     icon;
    public TextMeshProUGUI                       nameText;
    public TextMeshProUGUI                       descText;
    public TextMeshProUGUI                       moneyText;

    public Transform sourcesRoot;

    /// <summary>
    /// The shader property ID is looked up once and shared by all instances.
    /// </summary>
    static readonly int Offset = Shader.PropertyToID("_index");
    Material material;

    public void SetData(Zennerix.Map.Object.Ground confg)
    {
        if (confg.ID == -1)//恢复默认
        {
            nameText.text         = Framework.I18nMgr.GetText("恢复默认");
            moneyText.gameObject.SetActive(false);
            descText.gameObject.SetActive(false);
            icon.gameObject.SetActive(false);

            return;
        }
        else
        {
            moneyText.gameObject.SetActive(true);
            descText.gameObject.SetActive(true);
            icon.gameObject.SetActive(true);
        }

        
        // The sprite is the one the generative rule picks for the origin cell, and only its x
        // value reaches the shader, through _index.
        var pos = confg.sprite[Zennerix.Map.Object.GroundGenerativeRule.GetSpriteID(confg, Vector3Int.zero)];
        var copy = new Material(icon.material);
        if (material)
        {
            
            // Each call makes a new material copy, so the old one is destroyed once the copy is
            // made to avoid leaking one per call.
            DestroyImmediate(material, true);
            material = null;
        }

        icon.material = material = copy;
        icon.material.SetInt(Offset, pos.x);
        nameText.text         = confg.GetGroundName();
        descText.text         = confg.GetGroundComments();
        moneyText.text        = "￥" + confg.GetBuyPrice+ " /" +Framework.I18nMgr.GetText("格");

        Helpers.DestroyAllChild(sourcesRoot);
        if (confg.sources != null)
            confg.sources.GetSourcesUIBlock().transform.SetParent(sourcesRoot);
    }

    protected override void OnDestroy()
    {
        if (material)
        {
            DestroyImmediate( material, true);
            material = null;
        }
        base.OnDestroy();
    }
}
