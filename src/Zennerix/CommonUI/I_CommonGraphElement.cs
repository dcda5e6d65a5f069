/*
 * Graph UI element that fills caller-supplied lists with its parents or its children and can hide
 * its connecting line.
 */
using System.Collections.Generic;
using UnityEngine;

namespace Zennerix.CommonUI
{
    public interface I_CommonGraphElement
    {
        void GetGraphParent(List<I_CommonGraphElement> list);

        void GetGraphChild(List<I_CommonGraphElement> list);

        bool HideLine { get; set; }
    }
}
