/*
 * Tracks one furniture resource layer: which placed furniture provides the resource and which
 * consumes it, totalling capacity and usage. SetFurniture updates the lists and marks the data
 * dirty. When dirty, Update marks consumers beyond capacity as overloaded and re-checks the
 * service reminder, which is created and registered once the map finishes loading.
 * HighlightBuildingPanel opens the build panel on a provider the school has unlocked.
 */
using System.Collections.Generic;
using FrameworkNs;
using Zennerix;
using ProjectSchoolNs.RemindNs;
using ProjectSchoolNs.SchoolNs;
using ProjectSchoolNs.UINs;
using Unity.Mathematics;
using UnityExtensions;

namespace ProjectSchoolNs.WorldNs
{
    public class FurnitureResourceRuntime : MapFieldRuntimeData<FurnitureResourceLayer>
    {
        public readonly List<FurnitureInstance> providers = new List<FurnitureInstance>();
        public readonly List<FurnitureInstance> consumers = new List<FurnitureInstance>();

        private readonly Dictionary<FurnitureInstance, SceneIconElementGroup> sceneIconDict =
            new Dictionary<FurnitureInstance, SceneIconElementGroup>();

        private readonly DirtyFlag dirtyFlag = new DirtyFlag();

        public FurnitureResourceRuntime(FurnitureResourceLayer layer) : base(layer)
        {
            // If creating or registering the reminder throws, the exception is logged instead of
            // leaving the handler.
            Module<MapModule>.Instance.OnLoadMapCompelete += () =>
            {
                try
                {
                    reminder = ObjectTable.GetUIDataInstanceComponment<ServiceReminder>(
                        "", UILayer.MiddleUI);

                    reminder.SetData(this);
                    Module<RemindModule>.Instance.AddReminder(reminder);
                }
                catch (System.Exception e)
                {
                    UnityEngine.Debug.LogException(e);
                }
            };
        }


        /// <summary>
        /// Adds or removes a furniture as provider or consumer; capacity is the sum of the
        /// providers' capacities and usage the number of consumers.
        /// </summary>
        public void SetFurniture(FurnitureInstance furniture, bool isProvider, bool add)
        {
            var list = isProvider ? providers : consumers;
            // Removing first keeps each furniture listed once and moves a re-added one to the end,
            // which matters for the order-based check in Update.
            list.Remove(furniture);
            if (add)
            {
                list.Add(furniture);
            }

            capacity = 0;
            foreach (var provider in providers)
            {
                capacity += provider.capacity;
            }

            usage = consumers.Count;
            dirtyFlag.SetDirty();
        }

        public void Update()
        {
            if (!dirtyFlag) return;
            dirtyFlag.Wash();

            // Consumers are served in list order: with capacity 3 and five consumers, indices 0 to
            // 2 are Normal, and indices 3 and 4 get ProviderFullLoad and a shown icon.
            for (int i = 0; i < consumers.Count; i++)
            {
                var consumer = consumers[i];
                var satisfied = i < capacity;

                // Consumers without an icon entry keep their state unchanged.
                if (sceneIconDict.TryGetValue(consumer, out var sceneIcon))
                {
                    if (satisfied)
                    {
                        sceneIcon.Hide();
                    }
                    else
                    {
                        sceneIcon.Show();
                    }

                    consumer.state = satisfied ? FurnitureState.Normal : FurnitureState.ProviderFullLoad;
                }
            }

            reminder.Check();
        }

        public override void HighlightBuildingPanel()
        {
            bool hit = false;
            PlaceableBase.UIPanelType tabType = PlaceableBase.UIPanelType.common;
            // The tab comes from the first provider template that is a Furniture the school has
            // unlocked; if there is none, nothing opens.
            foreach (var id in layer.providerIds)
            {
                if (Module<MapModule>.Instance.MapFurnitureSubModule.TryGetFurnitureTemplate(id, out var placeable))
                {
                    if (placeable is Furniture furniture &&
                        Module<SchoolModule>.Instance.CheckFurnitureIsUnlock(furniture))
                    {
                        tabType = furniture.uIPanelType;
                        hit = true;
                        break;
                    }
                }
            }

            if (!hit) return;

            // Clears the UI state stack before pushing the build panel. The element shown is
            // always the first provider id, while every provider id is highlighted.
            UI_Main.Instance.PopAllStates();
            UI_Main.Instance.PushState(UI_Main.Instance.BuildPanel);
            UI_Main.Instance.BuildPanel.SetPage("家具面板");
            UI_Main.Instance.furnitureBuildPanel.SelectTab(tabType);
            UI_Main.Instance.BuildPanel.furniturePartPage.ShowElement(layer.providerIds[0].ToString());

            FurnitureUIWidget.Highlight(layer.providerIds);
        }
    }
}
