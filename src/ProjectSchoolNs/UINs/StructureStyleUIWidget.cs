/*
 * Shows a structure style as a clickable cell: its icon, a sources badge that appears only when
 * the style has sources, and a detail tip for non-null data. Awake routes the cell's Button click
 * to SelectCell. The tip is a StructureDetialTips instance taken from ObjectTable on the middle UI
 * layer and filled with the cell's data.
 */
using Zennerix;
using Zennerix.Map.Object;
using UnityEngine;
using UnityEngine.UI;

namespace ProjectSchoolNs.UINs;
public abstract class StructureStyleUIWidget<T> : DataUIWidgetBase<T>
    where T : StructureStyle
{
    [SerializeField]
    protected Image styleImage;
    public Image sourcesMark;

    void Awake()
    {
        TryGetComponent<Button>(out var button);
        button.onClick.AddListener(SelectCell);
    }

    protected override void RefreshUI(T data)
    {
        if (data && styleImage)
        {
            styleImage.sprite = data.icon;
        }
        if(sourcesMark)
        {
            sourcesMark.gameObject.SetActive(false);
            if (data != null)
            {
                if (data.sources != null)
                {
                    sourcesMark.gameObject.SetActive(true);
                    sourcesMark.sprite = data.sources.GetIcon;
                }
            }
        }
    }

    protected override bool Tipsable =>
            Data != null;
    protected override GameObject GetTipsData()
    {
        var instance = ObjectTable.GetUIDataInstance("StructureDetialTips", UILayer.MiddleUI);
        instance.GetComponent<StructureDetialTips>().SetData(GenericData);
        return instance;
    }
}
