/*
 * Keeps all classes in one flat list and also sorts them into per-grade lists for grades 1 to 3.
 * It raises events when a class is added, removed or has its grade changed by hand. OnLoad must
 * run before AddClass or RemoveClass, because it creates the grade lists those calls index into.
 * It also loads or builds a shared sprite atlas from the ClassIcon streaming-assets folder and
 * serves random or named icons from it.
 */
using System;
using System.Collections.Generic;
using ProjectSchoolNs.DynamicAssetNs;
using FrameworkNs;
using FrameworkNs.PoolNs;
using UnityEngine;
using Random = UnityEngine.Random;

namespace ProjectSchoolNs.OrganizationalNs
{
    public class ClassSubModule : OrganizationSubModule
    {
        private static readonly string classIconFolder = System.IO.Path.Combine(Application.streamingAssetsPath, "Texture/ClassIcon");
        /// <summary>
        /// Null until OnLoad runs, so ClassIconSprites and both icon lookups give null before then.
        /// </summary>
        DynamicAtlas dynamicAtlas;
        public List<Sprite> ClassIconSprites => dynamicAtlas?.Sprites;

        private List<Class> classes = new List<Class>();
        public List<Class> ClassList => classes;
        /// <summary>
        /// Lists keyed by Class.gridLevel. Only keys 1, 2 and 3 exist, so a class with any other
        /// gridLevel makes AddClass and RemoveClass throw KeyNotFoundException.
        /// </summary>
        private Dictionary<int, List<Class>> gradeClassDict = new Dictionary<int, List<Class>>();
        public event Action<Class> OnAddClass;
        public event Action<Class> OnRemoveClass;
        public event Action<Class> OnChangeClassGradeManually;

        protected override void OnLoad()
        {
            base.OnLoad();

            // Reuses an atlas already registered as ClassIcon, so repeated loads don't build a
            // second one.
            if (!Singleton<DynamicAssetManager>.Instance.TryGetDynamicAtlas("ClassIcon", out dynamicAtlas))
            {
                dynamicAtlas = Singleton<DynamicAssetManager>.Instance.CreateDynamicAtlasByFolder("ClassIcon", classIconFolder);
            }

            gradeClassDict.Clear();
            gradeClassDict.Add(1, new List<Class>());
            gradeClassDict.Add(2, new List<Class>());
            gradeClassDict.Add(3, new List<Class>());
        }

        /// <summary>
        /// Hands out the live grade list as read-only, so later AddClass and RemoveClass calls show
        /// up in it; an unknown grade gives null and false.
        /// </summary>
        public bool TryGetGradeClasses(int grade, out IReadOnlyList<Class> classes)
        {
            if (gradeClassDict.TryGetValue(grade, out var classList))
            {
                classes = classList;
                return true;
            }
            classes = null;
            return false;
        }

        public void AddClass(Class cur, bool invokeCallback = true)
        {
            classes.Add(cur);
            gradeClassDict[cur.gridLevel].Add(cur);
            if (invokeCallback)
            {
                OnAddClass?.Invoke(cur);
            }
        }

        public void RemoveClass(Class cur, bool invokeCallback = true)
        {
            classes.Remove(cur);
            gradeClassDict[cur.gridLevel].Remove(cur);
            if (invokeCallback)
            {
                OnRemoveClass?.Invoke(cur);
            }
        }

        public void UpgradeAllClasses()
        {
            // Loops over a pooled copy so that classes added or removed during an upgrade don't
            // break the enumeration; the pooled list is given back when the scope ends.
            using var _ = CollectionPool.GetCollectionScope<List<Class>>(out var classList);
            classList.AddRange(classes);
            foreach (var cur in classList)
            {
                if(cur.CanAutoUpgrade)
                {
                    cur.UpgradeGrade();
                }
            }
        }

        public Sprite GetRandomIcon()
        {
            if (dynamicAtlas == null)
            {
                return null;
            }

            if(dynamicAtlas.Sprites.Count <= 0)
            {
                return null;
            }

            // Random.Range with int arguments excludes the upper bound, so with 5 sprites the
            // index is 0 to 4.
            return dynamicAtlas.Sprites[Random.Range(0, dynamicAtlas.Sprites.Count)];
        }

        public Sprite GetIconByName(string name)
        {
            if (dynamicAtlas == null)
            {
                return null;
            }

            // Linear search by sprite name, where the first match wins.
            for(int i = 0; i < dynamicAtlas.Sprites.Count; i++)
            {
                if(dynamicAtlas.Sprites[i].name == name)
                {
                    return dynamicAtlas.Sprites[i];
                }
            }
            return null;
        }

        public void NotifyChangeClassGradeManually(Class curClass)
        {
            OnChangeClassGradeManually?.Invoke(curClass);
        }
    }
}
