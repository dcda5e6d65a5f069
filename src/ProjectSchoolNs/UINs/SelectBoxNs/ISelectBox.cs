/*
 * Select box contract: Init with style names, set a title, refresh, close and set a target
 * Transform, plus events for an empty click and for closing.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace ProjectSchoolNs.UINs.SelectBoxNs
{
    public interface ISelectBox
    {
        void Init(IReadOnlyList<string> styleNames);
        
        void UpdateTitle(string title);
        
        void RefreshBox();
        
        void Close();
        
        void SetTarget(Transform target);

        public event Action OnClickEmpty;
        public event Action OnClose;
    }
}
