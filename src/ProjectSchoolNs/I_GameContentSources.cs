/*
 * Display contract for anything that can be named as the source of unlocked content. The default
 * GetSourcesUIBlock builds a GameContentSourcesDataBlock UI instance, fills it from this source
 * and returns its GameObject.
 */
using FrameworkNs;
using FrameworkNs.UINs;
using Zennerix;
using ProjectSchoolNs.UINs;
using UnityEngine;

namespace ProjectSchoolNs
{
    public interface I_GameContentSources
    {
        public Sprite GetIcon { get;  }
        public string GetTypeName { get; }
        public string GetName { get; }
        public Color GetBoardColor { get;  }

        /// <summary>
        /// As a default interface member, this is reachable only through an I_GameContentSources
        /// reference, not as a member of DLCConfig.
        /// </summary>
        public GameObject GetSourcesUIBlock()
        {
            var ui = ObjectTable.GetUIDataInstanceComponment<GameContentSourcesDataBlock>("", UILayer.MiddleUI, null);
            ui.SetData(this);
            return ui.gameObject;
        }
    }
}
