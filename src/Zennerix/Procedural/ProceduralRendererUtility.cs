/*
 * Keeps one ProceduralRenderer per graph, created on demand under the map root, and can refresh
 * every cached renderer.
 */
using System.Collections.Generic;
using FrameworkNs;
using ProjectSchoolNs.WorldNs;
using UnityEngine;

namespace Zennerix.Procedural
{
    public static class ProceduralRendererUtility
    {
        public static Dictionary<ProceduralGraph, ProceduralRenderer> rendererDic;


        public static void RefreshAll()
        {
            if (rendererDic != null)
                foreach (var item in rendererDic.Values)
                {
                    // Deferred refresh, so renderers asked several times in one frame rebuild once
                    // on the next.
                    item.UpdateInstance(false);
                }
        }


        public static ProceduralRenderer GetRender(ProceduralGraph graph)
        {
            ProceduralRenderer result = null;
            if (rendererDic == null)
            {
                rendererDic = new Dictionary<ProceduralGraph, ProceduralRenderer>();
            }

            // Also recreates the renderer when the cached component was destroyed, which Unity's
            // bool conversion reports as false.
            if (rendererDic.TryGetValue(graph, out result) == false || !result)
            {
                GameObject go = new GameObject()
                {
                    name = graph.name,
                    transform =
                    {
                        parent =  Module<MapModule>.Instance.MapRoot.transform
                    }
                };
                // Resetting puts the renderer's local transform at identity under the map root,
                // and ProceduralRenderer uses its matrix when placing instances.
                go.transform.ResetTRS();
                result = go.AddComponent<ProceduralRenderer>();
                result.SetProceduralGraph(graph);
                rendererDic[graph] = result;
            }
            else
            {
                result = rendererDic[graph];
            }

            return result;
        }
    }
}
