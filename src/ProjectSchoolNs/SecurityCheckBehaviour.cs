/*
 * Furniture that randomly searches characters walking through its linked door, confiscating
 * contraband from their bags into Harvests and optionally giving them a behaviour group. A UI
 * title is created in OnInit and bound to this object, and OnHarvestChanged tells listeners when
 * the haul changes. Collect moves the haul into the school bag. Destroying the furniture collects
 * any leftovers, unhooks the door and removes the title.
 */
using System;
using System.Collections.Generic;
using ProjectSchoolNs.CharacterNs;
using ProjectSchoolNs.WorldNs;
using FrameworkNs;
using Zennerix.GameItemSystem;
using UnityEngine;

namespace ProjectSchoolNs
{
    public class SecurityCheckBehaviour : FurnitureBehaviour
    {
        public DoorBehaviour door;
        /// <summary>
        /// Chance per pass, in 0..1, that a search happens; 0.25 searches about one pass in four.
        /// </summary>
        public float CheckP;

        [System.NonSerialized]
        public List<GameItemInstance> Harvests;
        ContrabandHarvestTitle title;
        [CharacterBehaviourSelecter]
        public long HarvestsBehaviour;

        public Transform mark;
        public event System.Action OnHarvestChanged;
        protected override void OnInit()
        {
            Harvests = new List<GameItemInstance>();
            door.onCharacterThrough += CheckCharacter;
            title = Zennerix.ObjectTable.GetUIDataInstanceComponment<ContrabandHarvestTitle>("ContrabandHarvestTitle", UINs.UILayer.SceneUI);
            title.SetData(this);
        }

        void CheckCharacter(Zennerix.CharacterSystem.CharacterEntity obj)
        {
            if (UnityEngine.Random.Range(0f, 1f) < CheckP)
            {
                bool collectSomething = false;
                // Walks backwards so that, if RemoveBagItem shrinks BagItem, the items not yet
                // checked keep their indices.
                for (int i = obj.BagItem.Count - 1; i >= 0; i--)
                {
                    if (obj.BagItem[i].template.isContraband)
                    {
                        Harvests.Add(obj.BagItem[i]);
                        obj.RemoveBagItem(obj.BagItem[i]);
                        collectSomething = true;
                    }
                }


                if(collectSomething)
                {
                    if(HarvestsBehaviour != 0)
                        obj.AddBehaviourGroupById(HarvestsBehaviour);
                }
                // Fires after every search, even when nothing was found.
                OnHarvestChanged?.Invoke();
            }
        }

        public override void OnFurnitureDestory()
        {
            if (Harvests.Count > 0)
            {
                Collect();
            }
            door.onCharacterThrough -= CheckCharacter;
            UnityEngine.Object.Destroy(title.gameObject);
        }

        public void Collect()
        {
            if (Harvests == null)
                return;
            foreach (var v in Harvests)
            {
                Module<SchoolBagModule>.Instance.AddItem(v, true);
            }
            Module<SchoolBagModule>.Instance.NotifyConfiscateItem(Harvests);
            Harvests.Clear();
            OnHarvestChanged?.Invoke();
        }
    }
}
