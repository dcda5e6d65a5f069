/*
 * Keeps world markers over map facilities, grouped by string key in a static dictionary on
 * I_traceMark. AddFacilityTraceMark spawns a marker, registers it under its key and places it
 * under the map root at the facility's position. Each marker destroys itself once its facility is
 * destroyed. Game events add markers for every facility of a type, or remove all markers under a
 * key.
 */
using Zennerix;
using System.Collections.Generic;
using FrameworkNs;
using FrameworkNs.UtilitiesNs;
using ProjectSchoolNs.WorldNs;
using UnityEngine;

namespace ProjectSchoolNs
{
    interface I_traceMark
    {
        /// <summary>
        /// 自销毁标志，移除引用即可销毁这个标志
        /// </summary>
        public static Dictionary<string, List<I_traceMark>> markDic = new Dictionary<string, List<I_traceMark>>();
        public string Key { get; }
        void DestoryMark();

        /// <summary>
        /// Destroys every non-null mark under the key but keeps the key. Each FacilityTraceMark
        /// removes itself from the list, so the key is left with an empty list.
        /// </summary>
        public static void RemoveFacilityTraceMark(string key)
        {
            if (markDic.ContainsKey(key))
            {
                // Marks are copied first because FacilityTraceMark.DestoryMark removes itself from
                // this same list, which would break a foreach over it.
                List<I_traceMark> marks = new List<I_traceMark>();
                foreach (var mark in markDic[key])
                {
                    if (ObjectUtility.IsNotNull(mark))
                    {
                        marks.Add(mark);
                    }
                }

                foreach (var item in marks)
                {
                    item.DestoryMark();
                }
            }

        }

        public class RemoveTraceMarkEvent : GameEvent
        {
            public string key;

            public override void Invoke()
            {
                I_traceMark.RemoveFacilityTraceMark(key);
            }
        }
    }

    public class FacilityTraceMark : MonoBehaviour, I_traceMark
    {
        public MapFacility currentFacility;
        public string key;
        public string Key => key;
        public void SetData( string key, MapFacility facility)
        {
            this.key = key;
            this.currentFacility = facility;
            // The first mark for a key creates its list; later marks with the same key share it.
            if (!I_traceMark.markDic.ContainsKey(key))
            {
                I_traceMark.markDic.Add(key,new List<I_traceMark>());
            }
            I_traceMark.markDic[key].Add(this);
            this.transform.SetParent(Module<MapModule>.Instance.MapRootTrans);
            this.transform.position = facility.GetFacilityWorldPosition();
        }
        public void Update()
        {

            // Checked every frame; once the facility reports destroyed, the marker removes itself.
            if (currentFacility.IsDestroy)
            {
                this.DestoryMark();
            }
        }
        public void DestoryMark()
        {
            // Unity's destroyed-object check skips the destroy call if the object is already gone;
            // the list removal still runs.
            if (gameObject)
            {
                Helpers.DestroySelf(this.gameObject);
            }
            if (I_traceMark.markDic.TryGetValue(this.key,out var list))
            {
                list.Remove(this);
            }
        }


        public static FacilityTraceMark AddFacilityTraceMark(string key, MapFacility currentFacility)
        {
            var go = ObjectTable.GetGameObjectDataInstanceComponment<FacilityTraceMark>("FacilityTraceMark");
            go.SetData( key, currentFacility);
            return go;
        }

        public static void RemoveFacilityTraceMark(string key)
        {
            if (I_traceMark.markDic.ContainsKey(key))
            {
                List<I_traceMark> marks = new List<I_traceMark>();
                foreach (var mark in I_traceMark.markDic[key])
                {
                    if (ObjectUtility.IsNotNull(mark))
                    {
                        marks.Add(mark);
                    }
                }

                // Unlike the interface version, this drops the key before destroying, so
                // DestoryMark's list lookup finds nothing and the key disappears entirely.
                I_traceMark.markDic.Remove(key);

                foreach (var item in marks)
                {
                    item.DestoryMark();
                }
            }
        }

        public class AddFacilityTraceMarkEvent:GameEvent
        {
            public string key;
            public FacilityTypeSelector type;

            public override void Invoke()
            {
                // Adds one marker for each facility of the selected type, all under the same key.
                var facilitys = Module<MapModule>.Instance.FacilitySubModule.FindAllFacilityFromType(type, false);

                foreach (var facility in facilitys)
                {
                    FacilityTraceMark.AddFacilityTraceMark(key, facility);
                }
            }
        }
        public class RemoveFacilityTraceMarkEvent : GameEvent
        {
            public string key;

            public override void Invoke()
            {
                FacilityTraceMark.RemoveFacilityTraceMark(key);
            }
        }
    }
}
