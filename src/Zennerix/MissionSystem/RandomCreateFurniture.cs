/*
 * Mission node that tries to create a furniture near a position, either a random map cell or a
 * connected search-center input. It spawns the creation effect at that position when placement
 * succeeds.
 */
using FrameworkNs;
using ProjectSchoolNs;
using ProjectSchoolNs.WorldNs;
using System;
using UnityEngine;
using XNode;

namespace Zennerix.MissionSystem
{
    class RandomCreateFurniture : MissionActionNode
    {
        public Furniture furniture;

        public bool searchCenter = false;
        public GameObject CreatEffect;
        public int searthRange;

        protected override void OnAction(string portName, ref NodeStateType state)
        {
            // The input may be a Vector3 or an I_FollowableTarget; any other type, or no input,
            // keeps the random position.
            var center= GetInputValue<object>("searchCenter", null);

            // The random point is always computed and is only replaced afterwards when a usable
            // input exists.
            var effectPosition = TiledMapTransfrom.GridPosToworldPos(new Vector3(
                        UnityEngine.Random.Range(0, Module<MapModule>.Instance.MapSize.x), 0,
                        UnityEngine.Random.Range(0, Module<MapModule>.Instance.MapSize.z)));


            if (center != null)
            {

                if(center is Vector3 pos)
                    effectPosition = pos;
                else
                if (center is I_FollowableTarget searchCenter)
                {
                    effectPosition = searchCenter.GetPosition();
                }
            }

            var placer = Module<MapModule>.Instance.MapFurnitureSubModule.TryCreateFurnitureByPos(furniture, effectPosition, searthRange);
            if (CreatEffect && placer != null)
            { 
                var effect = GameObject.Instantiate(CreatEffect);
                effect.transform.position = effectPosition;
                effect.transform.localScale = new Vector3(1, 1, 1);
            }
        }

    }
}
