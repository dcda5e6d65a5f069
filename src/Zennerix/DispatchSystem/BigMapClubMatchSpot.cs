/*
 * Registers each club-match spot on the big map in a static table keyed by its level during Init,
 * and hands itself to a ClubMatchInspector panel when one is shown.
 */
using System.Collections.Generic;
using FrameworkNs.UINs;
using ProjectSchoolNs.ClubNs;
using ProjectSchoolNs.UINs;
using UnityEngine;
using UnityEngine.UI;
using TMPro;

namespace Zennerix.DispatchSystem
{
    /// <summary>
    /// 大地图专用
    /// </summary>
    public class BigMapClubMatchSpot : DispatchTarget
    {
        public static Dictionary<int, BigMapClubMatchSpot> SpotsDic = new();

        public int level;

        public override string GetCustomInspectorPath => "ClubMatchInspector";

        public override void Init( DispatchMap map )
        {
            base.Init(map);
            // A later spot with the same level replaces the earlier entry.
            SpotsDic[level] = this;

        }

        public override void SetPanelData(UIPanelBase panel)
        {
            if (panel is ClubMatchInspector matchPanel)
            {
                matchPanel.SetTarget(this);
            }
        }
    }
}
