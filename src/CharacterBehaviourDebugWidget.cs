/*
 * Lists the behaviours in a character's characterBehaviourGroup as CharacterBehaviourBlock rows
 * under subjectProgressRoot, reusing rows through a SimpleElementContainer. A sort event from the
 * character only sets a dirty flag, and the next Update then runs one RefreshUI. That refresh
 * looks the entity up by the character's Id and fills one row per behaviour, showing nullObject
 * when the group is empty.
 */
using FrameworkNs;
using FrameworkNs.UINs;
using ProjectSchoolNs;
using ProjectSchoolNs.UINs;
using ProjectSchoolNs.CharacterNs;
using System;
using System.Linq;
using ProjectSchoolNs.WorldNs;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using static ProjectSchoolNs.AssetNs.SpriteTable;
using Zennerix.CharacterSystem;
using ProjectSchoolNs.CharacterNs.BehaviourNs;
using Zennerix;


    public class CharacterBehaviourDebugWidget : DataUIBase<Character>
    {
        public Transform subjectProgressRoot;
        public GameObject nullObject;
        
        private SimpleElementContainer<CharacterBehaviourBlock> behaviourBlocks;
        private bool isDirty = false;

        /// <summary>
        /// Factory given to the container: it loads a block on the MiddleUI layer and parents it
        /// under subjectProgressRoot.
        /// </summary>
        private CharacterBehaviourBlock CreateElement()
        {
            CharacterBehaviourBlock block = ObjectTable.GetUIDataInstanceComponment<CharacterBehaviourBlock>("CharacterBehaviourBlock", UILayer.MiddleUI);

            block.transform.SetParent(subjectProgressRoot);
            return block;
        }

        protected override void BeforeChangeData(Character oldData)
        {
            base.BeforeChangeData(oldData);
            if(oldData!=null)
                oldData.OnBeahviourSort-=SetDirty; 
        }

        protected override void AfterChangeData(Character newData)
        {
            base.AfterChangeData(newData);
            if(newData!=null)
                newData.OnBeahviourSort+=SetDirty; 
        }

        private void SetDirty()
        {
            isDirty = true;
        }

        private void Update()
        {
            // Several sort events in one frame collapse into one refresh; for example, three
            // OnBeahviourSort calls give a single RefreshUI on the next Update.
            if(!isDirty) { return; }
            isDirty=false;
            RefreshUI();
        }

        protected override void RefreshUI(Character data)
        {
            if (data == null) return;

            if (behaviourBlocks == null)
            {
                // Created on the first refresh and kept for every later one.
                behaviourBlocks = new SimpleElementContainer<CharacterBehaviourBlock>(CreateElement);
            }

            // The early returns below still leave the using block, so the scope is disposed on
            // every path.
            using(var scope=behaviourBlocks.InitVisibleElementByScope())
            {
                if (subjectProgressRoot == null)
                {
                    return;
                }

                var targetCharacter = Module<CharacterModule>.Instance.GetCharacterEntity(data.Id);
                if (targetCharacter == null) return;
                foreach (var item in targetCharacter.characterBehaviourGroup)
                {
                    // Rows are taken in the group's iteration order, so row order follows
                    // characterBehaviourGroup.
                    var block = scope.TakeOne();
                    block.SetData(item);
                }

                nullObject.SetActive(targetCharacter.characterBehaviourGroup.Count <= 0);

            }
        }
    }
