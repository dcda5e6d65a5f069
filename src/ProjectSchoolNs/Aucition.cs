/*
 * Defines an outside-area effect that offers a block for lease through an auction. Its config
 * holds the asking price, the lease length and one entry per rival bidder, each with a price, a
 * per-round price curve and the content that bidder would build. Opening it posts a soft message
 * whose callback selects and focuses the parent block. Its inspector UI is a widget bound to this
 * instance.
 */
using System.Collections.Generic;
using FrameworkNs;
using Zennerix;
using ProjectSchoolNs.AssetNs;
using ProjectSchoolNs.OtherForcesNs;
using ProjectSchoolNs.OutsideBlock;
using ProjectSchoolNs.TimeNs;
using ProjectSchoolNs.UINs;
using ProjectSchoolNs.WorldNs;
using UnityEngine;

namespace ProjectSchoolNs
{
    //拍卖事件
    //可通过此得到一块租赁地
    public class Aucition : OutAreaEffect
    {
        public class AucitionElement
        {
            public ProbabilityList price; //出价
            public AnimationCurve priceCurve; //随着时间加价的曲线 //时间归一化 为轮数
            public OutsideBlockContent content; //被建设的内容
            public OtherForces owner; //出价人
        }

        public ProbabilityList AskingPrice; //起拍价格
        public List<AucitionElement> aucitionMemberConfig; //拍卖人的配置
        public int duration; //租赁时间

        public override string describe1
        {
            get { return FrameworkNs.Framework.I18nMgr.GetText("可租赁地块"); }
        }

        public override string describe2
        {
            get { return FrameworkNs.Framework.I18nMgr.GetText(""); }
        }

        public override GameObject OnGetInspectorUI()
        {
            // The widget comes from the UI object table and is given this auction, so that its
            // button can open the bidding panel.
            var widget = ObjectTable.GetUIDataInstanceComponment<AucitionBlockWidgetUI>("AucitionBlockWidgetUI",
                UILayer.MiddleUI);
            widget.SetData(this);
            return widget.gameObject;
        }

        public override void OnOpen()
        {
            base.OnOpen();
            CommonMessageBox.NewSoftMessageBoxV2(FrameworkNs.Framework.I18nMgr.GetText("校外信息"),
                FrameworkNs.Framework.I18nMgr.GetText("拍卖地块信息", "附近的租赁地块开始开卖啦！去看看吧"),
                SpriteTable.GetSprite("UITiled_65"),
                () =>
                {
                    Module<MapModule>.Instance.MapSelecterSubModule.SetSelectObject(parient);
                    parient.Focus(0.1f);
                });
        }
    }
}
