/*
 * Shows one child key per tick and hides the rest, for a given tick count.
 */
using System.Collections.Generic;
using UnityEngine;

namespace ProjectSchoolNs.UINs.MusicEditorNs
{
    public class MusicKeyboardLine : MonoBehaviour
    {
        private List<GameObject> keys;

        public void SetMaxTicks(int ticks)
        {
            // Children are cached on the first call, so children added later are never toggled.
            if (keys == null)
            {
                keys = new List<GameObject>();
                for (int i = transform.childCount, j = 0; j < i; j++)
                {
                    keys.Add(transform.GetChild(j).gameObject);
                }
            }
            for (int i = 0; i < keys.Count; i++)
            {
                keys[i].SetActive(i < ticks);
            }
        }
    }
}
