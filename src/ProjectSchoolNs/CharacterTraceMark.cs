/*
 * A scene object that puts arrow markers over characters matching a condition.
 * AddCharacterTraceMark, called directly or through AddCharacterTraceMarkEvent, takes an instance
 * from the object table. SetData registers that instance in the shared I_traceMark.markDic under
 * its key and parents it to the map root; DestoryMark reverses both. Start, and then Update every
 * tick seconds of unscaled time, re-run the character search. Every frame Update hides all arrows
 * and turns one back on above each visible character, placed at the character's position plus
 * offset.
 */
using System.Collections.Generic;
using FrameworkNs;
using Zennerix;
using Zennerix.CharacterSystem;
using ProjectSchoolNs.CharacterNs;
using ProjectSchoolNs.WorldNs;
using UnityEngine;

namespace ProjectSchoolNs {
    /// <summary>
    /// 可以为角色添加一个追踪标记的物体
    /// </summary>
    public class CharacterTraceMark : MonoBehaviour, I_traceMark
    {
        
        /// <summary>
        /// Lets a game event create a mark; Invoke passes its three fields straight to
        /// AddCharacterTraceMark.
        /// </summary>
        public class AddCharacterTraceMarkEvent : GameEvent
        {
            public string key;
            public ConditionSelecterV2 confition;
            public SuitableGroupType type;
            public override void Invoke()
            {
                AddCharacterTraceMark(key, confition, type);
            }
        }

        public static CharacterTraceMark AddCharacterTraceMark(string key, ConditionSelecterV2 condition, SuitableGroupType type = SuitableGroupType.All)
        {
            var mark = ObjectTable.GetGameObjectDataInstanceComponment<CharacterTraceMark>(nameof(CharacterTraceMark));
            mark.SetData(key, condition, type);
            return mark;
        }

        /// <summary>
        /// Seconds of unscaled time between character searches in Update.
        /// </summary>
        public float tick = 5;
        private float lastTime;
        public ConditionSelecterV2 condition;

        public List<CharacterEntity> characterList;

        public SuitableGroupType type;
        /// <summary>
        /// Passed to CharacterFinder as the number of characters to find, and the number of arrows
        /// BuildArrows makes.
        /// </summary>
        public int count;
        public GameObject arrowObj;
        public List<GameObject> arrows;
        public Vector3 offset;


        public void SetData(string key, ConditionSelecterV2 condition, SuitableGroupType type = SuitableGroupType.All)
        {
            this.key = key;
            this.type = type;
            this.condition = condition;
            // The list for a key is created on first use, so several marks can share one key and
            // DestoryMark can remove just this one.
            if(!I_traceMark.markDic.ContainsKey(key))
            {
                I_traceMark.markDic.Add(key, new List<I_traceMark>() { });
            }
            I_traceMark.markDic[key].Add(this);
            this.transform.SetParent(Module<MapModule>.Instance.MapRootTrans);
        }
        public void DestoryMark()
        {
            // A destroyed Unity object compares as false, so destruction runs only for a live
            // object; removal from markDic runs either way.
            if (this.gameObject)
            {
                Helpers.DestroySelf(gameObject);
            }
            // Requires SetData to have run, since indexing markDic with an unregistered key throws
            // KeyNotFoundException.
            I_traceMark.markDic[this.key].Remove(this);
        }

        /// <summary>
        /// Makes count hidden copies of the arrowObj template as children of this mark, for Update
        /// to position and show.
        /// </summary>
        void BuildArrows()
        {
            arrows = new List<GameObject>();
            for (int i = 0; i < count; i++)
            {
                var arrowObj = GameObject.Instantiate(this.arrowObj);
                arrowObj.gameObject.SetActive(false);
                arrows.Add(arrowObj);
                arrowObj.gameObject.transform.SetParent(this.transform);
            }
        }

        // Start is called before the first frame update
        void Start()
        {
            // The list must exist before Check, which clears it first.
            characterList = new List<CharacterEntity>();
            lastTime = Time.time;
            Check();
        }

        // Update is called once per frame
        void Update()
        {
            // With tick 5, the search repeats roughly every five seconds of unscaled time, so it
            // keeps running while game time is paused.
            if (Time.unscaledTime - lastTime > tick)
            {
                lastTime = Time.unscaledTime;
                Check();
            }
            // All arrows are hidden first, so arrows left over from characters that are no longer
            // found or visible stay off.
            for (int i = 0; i < arrows.Count; i++)
            {
                arrows[i].gameObject.SetActive(false);
            }
            if (characterList.Count > 0)
            {
                int index = 0;
                // index counts the arrows in use; only characters that CharacterDrawSubModule
                // reports as visible take one, in list order.
                for (int i = 0; i < characterList.Count; i++)
                {
                    if (Module<CharacterModule>.Instance.CharacterDrawSubModule.IsVisable(characterList[i]))
                    {
                        arrows[index].transform.position = characterList[i].GetPosition() + offset;
                        arrows[index].gameObject.SetActive(true);
                        index++;
                        if (index > count)
                        {
                            break;
                        }
                    }
                }
            }
        }
        /// <summary>
        /// Replaces characterList with CharacterFinder's new result; the cast throws
        /// InvalidCastException if condition.Condition is not a CharacterConditionGroup.
        /// </summary>
        void Check()
        {
            characterList.Clear();
            characterList = CharacterFinder.FindCharacter(count, (CharacterConditionGroup)condition.Condition, type);
        }

        /// <summary>
        /// Registry key set by SetData and used by DestoryMark to find this mark's list in markDic.
        /// </summary>
        public string key;
        public string Key { get; }
    }
}
