using FrameworkNs;
using ProjectSchoolNs.UINs;
using ProjectSchoolNs.WorldNs.WallNs;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class WallDetialTips : UIPanelBase
{
    private static readonly int Offset = Shader.PropertyToID("_index");
    public RawImage icon;
    public TextMeshProUGUI nameText;
    public TextMeshProUGUI descText;
    public Transform sourcesRoot;
    private Material material;
    public void SetData(Wall data)
    {
        // ID -1 is the "restore default" entry: only a name, with no icon and no description.
        if (data.ID == -1)
        {
            nameText.text = Framework.I18nMgr.GetText("恢复默认");
            descText.gameObject.SetActive(false);
            icon.gameObject.SetActive(false);
            return;
        }

        descText.gameObject.SetActive(true);
        icon.gameObject.SetActive(true);
        // The material is copied so setting _index on it does not change other images that share
        // the original. The copy is made on the first call, reused afterwards and destroyed with
        // the tips.
        if (!material)
        {
            material = new Material(icon.material);
            icon.material = material;
        }
        material.SetInt(Offset, data.textureOffset);
        nameText.text = data.WallName.GetText();
        descText.text = data.WallDes.GetText();
        Helpers.DestroyAllChild(sourcesRoot);
        if (data.sources != null)
        {
            // Earlier sources blocks are removed above, so only the current one is shown.
            data.sources.GetSourcesUIBlock().transform.SetParent(sourcesRoot);
        }
    }

    protected override void OnDestroy()
    {
        if (material)
        {
            Destroy(material);
            material = null;
        }
        base.OnDestroy();
    }
}
