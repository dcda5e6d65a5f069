/*
 * Furniture behaviour that, on init, may spawn GenCount copies of a game item and attach them to
 * its furniture with a named hold style. When the furniture is destroyed, it destroys the spawned
 * items that are not in the school bag.
 */
using ProjectSchoolNs.GameItemNs;
using ProjectSchoolNs.WorldNs;
using System.Collections.Generic;
using FrameworkNs;
using Zennerix.GameItemSystem;
using UnityEngine;

namespace ProjectSchoolNs
{
    public class CreateGameItem : FurnitureBehaviour
    {
        public GameItem item;
        public string holdStyle;
        public List<GameItemInstance> instances;
        [Range(0f, 1f)]
        public float Probility;
        public int GenCount = 1;
        public bool NeedSave = false;
        public bool DestoryGameItemOnDestory = true;
        protected override void OnInit()
        {
            base.OnInit();
            instances = new List<GameItemInstance>();
            // One roll covers the whole loop, so either all GenCount items are made or none: with
            // Probility 0.3, a roll of 0.2 makes all and 0.5 makes none; Probility 0 never spawns.
            var rate = Random.Range(0f, 1f);
            for (int i = 0; i < GenCount; i++)
            {
                if (rate < this.Probility)
                {
                    var i2 = Module<GameItemModule>.Instance.CreateGameItem(this.item, Vector3.zero, 0, true);
                    i2.NeedSave = NeedSave;
                    i2.IsMissionItem = NeedSave;
                    // Identity offsets used when no template hold style has the configured name;
                    // the first match wins.
                    HoldStyleV2 h = new HoldStyleV2()
                    {
                        scaleOffset = Vector3.one,
                        positionOffset = Vector3.zero,
                        rotateOffset = Vector3.zero,
                    };
                    foreach (var item in i2.template.HoldStyle)
                    {
                        if (item.name == this.holdStyle)
                        {
                            h = item;
                            break;
                        }
                    }
                    i2.AttchFurnitureByHoldStyle(this.CurrentFurniture, h);
                    instances.Add(i2);
                }
            }
        }
        public override void OnFurnitureDestory()
        {
            base.OnFurnitureDestory();
            if (this.DestoryGameItemOnDestory)
            {
                foreach (var item in instances)
                {
                    // Items now in the school bag survive the furniture.
                    if (!Module<SchoolBagModule>.Instance.SchoolgameItem.Contains(item))
                    {
                        item?.DestroySelf();
                    }
                }
            }
        }
    }
}
