/*
 * Activates the configured display objects that match a state name or index, and deactivates all
 * the others.
 */
using System;
using UnityEngine;

namespace ProjectSchoolNs
{
    [Serializable]
    public class GameObjectStateChanger
    {
        public StateConfig[] states;

        public void SetState(string debugName)
        {
            foreach (var item in states)
            {
                // Every entry whose name matches is activated, so duplicate names show several
                // objects, and an unknown name hides them all.
                if (item.stateDebugName == debugName)
                {
                    item.displayObject.SetActive(true);
                }
                else
                {
                    item.displayObject.SetActive(false);
                }
            }
        }

        public void SetState(int index)
        {
            for (int i = 0; i < states.Length; i++)
            {
                // An index outside the array, such as -1, deactivates every object.
                if (i == index)
                {
                    states[i].displayObject.SetActive(true);
                }
                else
                {
                    states[i].displayObject.SetActive(false);
                }
            }
        }
        
        [Serializable]
        public struct StateConfig
        {
            public String stateDebugName;
            public GameObject displayObject;
        }
    }
}
