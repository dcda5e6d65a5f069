/*
 * Lets the player hand back every contraband item in the school bag in exchange for PTA points.
 * OpenPanel scans the bag and stores the contraband items and their point total in fields. It then
 * shows the items as stacks, or shows an empty placeholder when there are none. The button's
 * onApply uses those same fields to remove the items and pay the points, so OpenPanel must run
 * before onApply can act on a list.
 */
using System.Collections.Generic;
using FrameworkNs;
using Zennerix.GameItemSystem;
using ProjectSchoolNs.GameItemNs;
using ProjectSchoolNs.SchoolNs;
using ProjectSchoolNs.UINs;
using ProjectSchoolNs;
using TMPro;
using UnityEngine;
public class ReturnContrabandPanel :UIPanelBase
{
    public GameItemContainer container;
    public CommonButton button;
    public GameObject nullObject;
    public TextMeshProUGUI PTAPointShower;

    private List<GameItemInstance> ContrabandList;
    private int PTAPoint = 0;
    void Awake()
    {
        button.OnClick = onApply;
    }

    void onApply()
    {
        // Loops over the separate ContrabandList, not the bag's own collection, so removing items
        // does not change the sequence being enumerated.
        foreach (var t in ContrabandList)
        {
            Module<SchoolBagModule>.Instance.RemoveItem(t);
        }
        ClosePanel();
        // With an empty list the panel just closes: no message is shown and no points are paid.
        if (ContrabandList.Count > 0)
        {
            CommonMessageBox.NewBox(Framework.I18nMgr.GetText("已返还"),
                Framework.I18nMgr.GetFormartText("获得家长协会点数:{0},", "获得家长协会点数:{0},", TextTable.GlobalTable.CurrencyIconText(CurrencyType.PTAPoints) + PTAPoint.ToString()) +
                Framework.I18nMgr.GetText("没收的违规物品已经全部返还家长，今天一些孩子会遭殃。"),
                "Effect_presidentPower", new CommonButton.CommonButtonConfig[]
                {
                    CommonButton.NewConfirmConfig()
                });

            Module<SchoolModule>.Instance.ModifyCurrency(CurrencyType.PTAPoints, PTAPoint, MoneyUseType.bonus);
        }
    }

    List<ItemStack> itemStacks = new ();
    public override void OpenPanel()
    {
        if (isOpen)
        {
            return;
        }
        {
            // Reset on every open so points from an earlier open are not counted again; for
            // example, items worth 3 and 5 give 8.
            PTAPoint = 0;
            base.OpenPanel();
            container.gameObject.SetActive(true);
            nullObject.SetActive(false);
            
            ContrabandList = new List<GameItemInstance>();
            foreach (var t in Module<SchoolBagModule>.Instance.SchoolgameItem)
            {
                if (t.template.isContraband)
                {
                    ContrabandList.Add(t);
                    PTAPoint += t.template.PTAPoints;
                }
            }
            
            
            Module<GameItemModule>.Instance.RefreshItemStacks(ContrabandList, itemStacks);
            container.SetData(() => itemStacks);
            container.Refresh();
            
            
            container.gameObject.SetActive(itemStacks.Count!=0);
            nullObject.SetActive(itemStacks.Count==0);
            
            PTAPointShower.text = Framework.I18nMgr.GetFormartText("家协点数：+{0}点", "家协点数：+{0}点",TextTable.GlobalTable.CurrencyIconText(CurrencyType.PTAPoints) + PTAPoint.ToString());

        }
    }
}
