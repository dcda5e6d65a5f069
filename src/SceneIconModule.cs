/*
 * Holds every registered scene icon group and steps them once per update using unscaled time, so
 * icons animate even when the time scale is 0. Groups that are visible, on a shown layer and whose
 * target is visible are collected into a reused array and handed to SceneIconDrawerModule with
 * their count. Groups queued by RemoveElement are dropped only after the pass, so closing during
 * Update never alters the list being iterated.
 */
using System.Collections.Generic;
using ProjectSchoolNs;
using UnityEngine;

public class SceneIconModule : FrameworkNs.Module<SceneIconModule>, FrameworkNs.IUpdatable
{
    public SceneIconLayer visibleLayer = SceneIconLayer.All;
    public bool Enable;
    public List<SceneIconElementGroupBase> groupList;
    public List<SceneIconElementGroupBase> removeList;
    private SceneIconElementGroupBase[] sceneIconElementGroupBases = new SceneIconElementGroupBase[128];
    protected override void OnCreate()
    {
        base.OnCreate();
        groupList = new List<SceneIconElementGroupBase>();
        removeList = new List<SceneIconElementGroupBase>();
        Enable = true;
    }

    public void OnUpdate(float dt)
    {
        if (!Enable)
            return;
        // The dt argument is ignored in favour of Time.unscaledDeltaTime.
        var deltaTime = Time.unscaledDeltaTime;
        // Captured once, so groups added by Inlt during this pass are first updated on the next
        // call.
        var count = groupList.Count;
        var writeIndexer = 0;
        if (count > 0)
        {
            // Grows to twice the needed size and is then reused. Slots past writeIndexer keep
            // stale entries, which is why the count is passed along.
            if (count > sceneIconElementGroupBases.Length)
                sceneIconElementGroupBases = new SceneIconElementGroupBase[count * 2];
            for (var i = 0; i < count; i++)
            {
                var group = groupList[i];
                group.Update(deltaTime);
                // Hidden or filtered groups are still updated, so their timers keep running.
                if (!group.visable || (visibleLayer & group.layer) == 0)
                    continue;
                if (!FollowableUtil.GetVisible(group.Target))
                    continue;
                sceneIconElementGroupBases[writeIndexer++] = group;
            }
            FrameworkNs.Module<SceneIconDrawerModule>.Instance.AddDrawElementGroup(sceneIconElementGroupBases, writeIndexer);
        }
        
        if (removeList.Count > 0)
        {
            foreach (var g in removeList)
                groupList.Remove(g);
            removeList.Clear();
        }
    }

    /// <summary>
    /// Removal is deferred until the end of the next OnUpdate.
    /// </summary>
    public void RemoveElement(SceneIconElementGroupBase element)
    {
        removeList.Add(element);
    }
}
