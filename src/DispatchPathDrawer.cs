/*
 * Draws dispatch routes as a UI mesh. Each frame, Update rebuilds two segment lists from the
 * current dispatch map's targets and marks the vertices dirty. OnPopulateMesh then turns those
 * lists into solid and dotted lines. Solid segments trace how far a target with an active task has
 * travelled along its path. Dotted segments show a target's whole runtime path when it has an
 * inspector or an active task, and all segment points are given in the parent's local space.
 */
using System;
using System.Collections.Generic;
using FrameworkNs;
using Zennerix;
using Zennerix.DispatchSystem;
using UnityEngine;
using UnityEngine.UI;
using XUGL;

public class DispatchPathDrawer : MaskableGraphic
{
    public struct Link
    {
        public Vector3 start;
        public Vector3 end;
    }

    [NonSerialized]
    public List<Link> lineList = new List<Link>();

    [NonSerialized]
    public List<Link> dotLineList = new List<Link>();

    public float LineWidth;

    public int currentIndex;

    protected override void Awake()
    {
        base.Awake();
        // Moving to the last sibling makes UGUI draw this graphic after, and so on top of, its
        // siblings.
        transform.SetAsLastSibling();
    }

    protected override void OnPopulateMesh(VertexHelper vh)
    {
        vh.Clear();
        vh.Dispose();
        Transform parent = base.transform.parent;
        // Maps a point from the parent's local space through world space into this graphic's local
        // space, which is the space the mesh vertices use.
        Matrix4x4 matrix4x = base.transform.worldToLocalMatrix * parent.localToWorldMatrix;
        // With a null list the comparison against the lifted null Count is false, so that list
        // draws nothing.
        for (int i = 0; i < lineList?.Count; i++)
        {
            Vector3 start = matrix4x.MultiplyPoint(lineList[i].start);
            Vector3 end = matrix4x.MultiplyPoint(lineList[i].end);
            UGL.DrawLine(vh, start, end, LineWidth, this.color);
        }

        for (int j = 0; j < dotLineList?.Count; j++)
        {
            Vector3 start2 = matrix4x.MultiplyPoint(dotLineList[j].start);
            Vector3 end2 = matrix4x.MultiplyPoint(dotLineList[j].end);
            UGL.DrawDotLine(vh, start2, end2, LineWidth, this.color);
        }
    }

    private void Update()
    {
        if (!UI_DispatchPanel.Instance)
        {
            return;
        }

        // The lists are cleared every frame, so they only ever hold segments built in the current
        // frame.
        dotLineList.Clear();
        lineList.Clear();
        DispatchMap currentMap = UI_DispatchPanel.Instance.currentMap;
        if (!currentMap)
        {
            return;
        }

        foreach (DispatchTarget target in currentMap.Targets)
        {
            if (target.runtimePath == null)
            {
                continue;
            }

            if (target.currentActiveTask != null)
            {
                currentIndex = target.currentPointIndex;
                float currentPointProgress = target.currentPointProgress;
                // On the last point there is no next segment. For example, with 4 points and index
                // 3, the index drops to 2 with progress 1, so all three segments are drawn whole.
                if (currentIndex == target.path.Count - 1)
                {
                    currentIndex = target.path.Count - 2;
                    currentPointProgress = 1f;
                }
                for (int k = 0; k <= currentIndex; k++)
                {
                    Vector3 start = target.path[k];
                    Vector3 end = target.path[k + 1];
                    if (k == currentIndex)
                    {
                        // The segment being travelled is cut at the current progress; for example,
                        // progress 0.25 ends the line a quarter of the way along it.
                        end = Vector3.Lerp(start, end, currentPointProgress);
                    }

                    lineList.Add(new Link
                    {
                        start = start,
                        end = end
                    });
                }
            }

            // Dotted paths are added only for targets that have an inspector or an active task.
            if (!target.dispatchInspector && target.currentActiveTask == null)
            {
                continue;
            }

            for (int l = 0; l < target.path.Count - 1; l++)
            {
                dotLineList.Add(new Link
                {
                    start = target.runtimePath[l].Item1,
                    end = target.runtimePath[l + 1].Item1
                });
            }
        }

        // Requests a mesh rebuild, which makes UGUI call OnPopulateMesh with the new lists.
        SetVerticesDirty();
    }
}
