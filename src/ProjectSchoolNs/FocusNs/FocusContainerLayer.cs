/*
 * Holds the focus containers of one layer in seven lists, one for each sublayer: bottom, four
 * numbered middle slots, overlay and block. GetFocusContainers maps a sublayer value to its list
 * and returns that list object itself, so a caller that adds or removes through it changes this
 * layer's state directly.
 */
using UnityEngine;
using System.Collections.Generic;
using FrameworkNs;
using ProjectSchoolNs.WorldNs;
using ProjectSchoolNs.UINs;

namespace ProjectSchoolNs.FocusNs
{
    public class FocusContainerLayer
    {
        public List<IFocusContainer> BottomFocusContainers = new List<IFocusContainer>();
        /// <summary>
        /// The array holds exactly four lists, and indexes 0 to 3 match Middle0 to Middle3 in
        /// GetFocusContainers. A new middle sublayer needs both a slot here and a case there.
        /// </summary>
        public List<IFocusContainer>[] MiddleFocusContainerArray = new List<IFocusContainer>[4]
        {
            new List<IFocusContainer>(),
            new List<IFocusContainer>(),
            new List<IFocusContainer>(),
            new List<IFocusContainer>()
        };
        public List<IFocusContainer> OverlayFocusContainers = new List<IFocusContainer>();
        public List<IFocusContainer> BlockFocusContainers = new List<IFocusContainer>();

        public List<IFocusContainer> GetFocusContainers(FocusContainerSubLayerType subLayerType)
        {
            switch (subLayerType)
            {
                case FocusContainerSubLayerType.Bottom:
                    return BottomFocusContainers;
                case FocusContainerSubLayerType.Middle0:
                    return MiddleFocusContainerArray[0];
                case FocusContainerSubLayerType.Middle1:
                    return MiddleFocusContainerArray[1];
                case FocusContainerSubLayerType.Middle2:
                    return MiddleFocusContainerArray[2];
                case FocusContainerSubLayerType.Middle3:
                    return MiddleFocusContainerArray[3];
                case FocusContainerSubLayerType.Overlay:
                    return OverlayFocusContainers;
                case FocusContainerSubLayerType.Block:
                    return BlockFocusContainers;
                // Any sublayer value not listed above yields null rather than an empty list, so
                // callers must check the result before iterating.
                default:
                    return null;
            }
        }
    }
}
