/*
 * Counts down in game time. When the count reaches zero, it spawns the lightning prefab at a
 * random furniture of targetType and draws a new cooldown.
 */
using System;
using FrameworkNs;
using ProjectSchoolNs.TimeNs;
using ProjectSchoolNs.WorldNs;
using Sirenix.OdinInspector;
using UnityEngine;

namespace ProjectSchoolNs
{
    public class lightningGen : SerializedMonoBehaviour
    {
        public GameObject lightning;
        public Vector2 coolDownRange;
        public float CurCoolDown;
        public FurnitureTypeSelector targetType;

        // Update is called once per frame
        void Update()
        {
            // Game delta time is used, so game pauses and speed changes affect the countdown.
            CurCoolDown -= Module<TimeModule>.Instance.GameDeltaTime;
            if (CurCoolDown <= 0)
            {
                var instance = Module<MapModule>.Instance.MapFurnitureSubModule.FindRandomFurnitureByType(targetType);
                if (instance != null)
                {
                    var l = Instantiate(lightning);
                    l.transform.position = instance.GetPosition();
                }

                // The new cooldown is set even when no furniture was found. For example, a range
                // of (5, 10) gives 5 to 10 game seconds until the next try.
                CurCoolDown = UnityEngine.Random.Range(coolDownRange.x, coolDownRange.y);
            }
        }
    }
}
