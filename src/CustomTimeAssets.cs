/*
 * Timeline asset that keeps a key-to-object map for binding data, seeded with one null entry for
 * each output stream name.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Playables;
using UnityEngine.Timeline;


[CreateAssetMenu(fileName = "CustomTimeAssets", menuName = "TimelineAsset/CustomTimeAssets")]
public class CustomTimeAssets : TimelineAsset
{


    public class TimeBe : TimelinePlayable
    {

    }

    public Dictionary<string, object> bindingData;
    public override Playable CreatePlayable(PlayableGraph graph, GameObject go)
    {

        return base.CreatePlayable(graph, go);
    }

    /// <summary>
    /// 通过粗暴的方式，将数据进行绑定
    /// </summary>
    public void BindingObject(string key, object data)
    {
        // The map is built on first use by either accessor; streams added to outputs afterwards
        // are not seeded.
        if (bindingData == null)
        {
            GenBindingDataConfig();
        }
        // Indexer assignment adds or overwrites, so binding a key twice keeps the last data.
        bindingData[key] = data;
    }

    public object GetBindingObject(string key)
    {
        if (bindingData == null)
        {
            GenBindingDataConfig();
        }

        // Unknown keys and seeded stream names that were never bound both return null.
        if (bindingData.ContainsKey(key))
        {
            return bindingData[key];
        }

        return null;
    }


    public void GenBindingDataConfig()
    {
        bindingData = new Dictionary<string, object>();
        foreach (var v in outputs)
        {
            // Duplicate stream names keep a single entry.
            if (!bindingData.ContainsKey(v.streamName))
            {
                bindingData.Add(v.streamName, null);
            }
        }
    }
}
