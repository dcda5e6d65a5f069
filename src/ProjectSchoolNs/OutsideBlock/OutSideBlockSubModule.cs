/*
 * Keeps the outside plots in step with game time and with saved map data. On load it indexes every
 * configured content by id. After the map finishes loading it subscribes to the time module's day
 * start, passes each day and each frame on to the blocks, and unsubscribes on unload. Saving
 * writes one entry per plot in list order, with remaining days, content id and property values.
 * Loading pairs entries back to plots by that same index, falling back to the empty content when
 * nothing was saved.
 */
using FrameworkNs;
using FrameworkNs.ConfigNs;
using ProjectSchoolNs.CharacterNs;
using ProjectSchoolNs.SchoolNs;
using ProjectSchoolNs.TimeNs;
using ProjectSchoolNs.WorldNs;
using ProjectSchoolNs.WorldNs.PersistentNs;
using Sirenix.Utilities;
using System;
using System.Collections.Generic;
using Zennerix.Map;
using UnityEngine;

namespace ProjectSchoolNs.OutsideBlock
{
    /// <summary>
    /// OnLoadFromMapPO and OnSaveToMapPO read block lists owned by OutSideSubModule.
    /// </summary>
    [After(typeof(OutSideSubModule))]
    public class OutSideBlockSubModule : MapSubModule, IUpdatable
    {
        /// <summary>
        /// After loading this is the same list object as OutSideSubModule.outside.blocks, not a
        /// copy; entries may be missing or destroyed, so every loop tests them with Unity's null
        /// check.
        /// </summary>
        public List<OutsideBlock> blocks = new List<OutsideBlock>();
        
        /// <summary>
        /// Built from config in OnLoad; a later content with the same id overwrites an earlier one.
        /// </summary>
        public Dictionary<long, OutsideBlockContent> ContentDict = new Dictionary<long, OutsideBlockContent>();
        
        public OutsideBlockContentCollector config;
        

        protected override void OnLoad()
        {
            base.OnLoad();
            config = GetConfig<OutsideBlockContentCollector>();
            this.ContentDict.Clear();

            foreach (var oc in config.OutsideBlockContents)
            {
                this.ContentDict[oc.id] = oc;
            }
        }

        protected override void OnLoadMapCompleted()
        {
            base.OnLoadMapCompleted();
            Module<TimeModule>.Instance.OnGameDayStart += OnDayStart;
        }

        void OnDayStart(int day)
        {
            foreach (OutsideBlock variable in blocks)
            {
                // Each block runs in its own try, so one block throwing does not stop the rest
                // from getting the day.
                try
                {
                    variable.OnDayChanged();
                }
                catch (Exception e)
                {
                    Debug.LogException(e);
                }
            }
        }

        public void OnUpdate(float dt)
        {
            foreach (OutsideBlock progress in blocks)
            {
                // Destroyed or missing blocks are skipped.
                if (progress)
                {
                    progress.OnUpdate(dt);
                }
            }
        }

        protected override void OnUnload()
        {
            base.OnUnload();
            Module<TimeModule>.Instance.OnGameDayStart -= OnDayStart;
        }

        protected override void OnLoadFromMapPO(Map_PO mapPO)
        {
            this.config = GetConfig<OutsideBlockContentCollector>();
            
            blocks = Module<MapModule>.Instance.OutSideSubModule.outside.blocks;
            // With no list from OutSideSubModule, a new empty one is used and the loops below do
            // nothing.
            if (blocks == null)
            {
                blocks = new List<OutsideBlock>();
            }
            base.OnLoadFromMapPO(mapPO);

            if (mapPO.outSideBlock_PO.blocks != null)
            {

                // Saved entries and plots are matched by index: with 5 entries and 7 plots only
                // plots 0 to 4 are loaded here, and with more entries than plots the extra entries
                // are ignored.
                int minLen = Mathf.Min(mapPO.outSideBlock_PO.blocks.Count, blocks.Count);

                for (int i = 0; i < minLen; i++)
                {
                    if (blocks[i])
                    {
                        // A save written without content stores id 0; an id that is not listed
                        // falls back to the empty content.
                        this.blocks[i].LoadContent(ContentDict.TryGetValue(mapPO.outSideBlock_PO.blocks[i].contentID, out var savedContent) ? savedContent : config.emptyContent,
                            mapPO.outSideBlock_PO.blocks[i].remaining);
                        
                        // The key i matches the localCount key written when saving.
                        blocks[i].porperty.ReadBySVD(mapPO.outSideBlock_PO.blocks[i].SerializeValueDict, i.ToString());
                    }
                }
            }
            else
            {
                // No saved list: every plot starts on the empty content with its full duration and
                // a fresh property set.
                OutsideBlockContent content = config.emptyContent;
                for (int i = 0; i < blocks.Count; i++)
                {
                    if (!blocks[i]) continue;
                    this.blocks[i].LoadContent(content, content.duration);
                    this.blocks[i].porperty = new Zennerix.Common.DynamicPorperty();
                }
            }
        }
        protected override void OnSaveToMapPO(Map_PO mapPO)
        {
            base.OnSaveToMapPO(mapPO);

            mapPO.outSideBlock_PO = new OutSideBlock_PO();
            mapPO.outSideBlock_PO.blocks = new List<OutsideBlockItem_PO>();

            int localCount = 0;
            // An editor save writes the template's plots instead of the live list.
            foreach (var variable in mapPO.IsEditorPO ? Module<MapModule>.Instance.OutSideSubModule.GetTemplateOutside().blocks : blocks)
            {
                if (variable)
                {
                    OutsideBlockItem_PO po = new OutsideBlockItem_PO();

                    // Days left on the content, which LoadContent puts back into NextStepTime.
                    po.remaining = variable.NextStepTime;
                    po.contentID = variable.currentContent?.id??0;
                    // With no property set, nothing is written into this entry's value dictionary.
                    variable.porperty?.WriteToSVD(po.SerializeValueDict, localCount.ToString());

                    mapPO.outSideBlock_PO.blocks.Add(po);
                }
                else
                {
                    // A missing plot keeps an empty entry so later plots keep their list index.
                    mapPO.outSideBlock_PO.blocks.Add(new OutsideBlockItem_PO());
                }
                // Counts every plot, so each save entry matches its plot's index on load.
                localCount++;
            }
        }
    }

}
