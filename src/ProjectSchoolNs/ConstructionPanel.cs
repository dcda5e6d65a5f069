/*
 * Shows the school's purple star total and its breakdown, plus the services in use. Refresh
 * returns all rows to a static pool, then builds facility, outside and building group headers,
 * each followed by one row per owner when its detail flag is true; toggling a header flips that
 * flag and runs Refresh again. While enabled, star changes animate the total toward the new value
 * and archive loads rebuild everything.
 */
using FrameworkNs;
using ProjectSchoolNs.SchoolNs;
using ProjectSchoolNs.UINs.ListViewNs.GridViewNs;
using ProjectSchoolNs.WorldNs;
using System;
using System.Collections.Generic;
using FrameworkNs.PoolNs;
using TMPro;
using UnityEngine;
namespace ProjectSchoolNs
{
    public class ConstructionPanel : MonoBehaviour
    {
        public TextMeshProUGUI purpleStar;
        public ChangeNumberByTime numberEffect;
        public GridView serviceView;
        public GridView purpleStarView;
        public bool buildingDetial;
        public bool outsideDetial;
        public bool facilityDetial;
        /// <summary>
        /// Rows shown now; all go back to the pool at the start of the next Refresh.
        /// </summary>
        List<PurpleStarElement> listElement = new List<PurpleStarElement>();

        private void OnEnable()
        {
            // Both handlers are removed in OnDisable, so they only act while the panel is enabled.
            Module<SchoolModule>.Instance.OnPurpleStarChange += RefreshGradually;
            Singleton<GameLoadingManager>.Instance.OnArchiveLoaded += OnArchiveLoaded;
            Refresh();
        }

        private void OnArchiveLoaded()
        {
            try
            {
                // Errors from Refresh are logged here so they do not escape from the
                // archive-loaded event.
                Refresh();
            }
            catch (Exception e)
            {
                Debug.LogException(e);
            }
        }

        private void OnDisable()
        {
            Module<SchoolModule>.Instance.OnPurpleStarChange -= RefreshGradually;
            Singleton<GameLoadingManager>.Instance.OnArchiveLoaded -= OnArchiveLoaded;
        }

        void RefreshGradually(int old, int cur)
        {
            // The old and new values are ignored; the current total is read from the module and
            // animated toward.
            numberEffect.SetTarget(Module<SchoolModule>.Instance.purpleStar);
        }
        void Refresh()
        {
            foreach (var item in listElement)
            {
                // Pooled elements keep their previous fields: owner rows set only isGroup, owner
                // and count, and headers leave owner as it was.
                pool.Recycle(item);
            }
            listElement.Clear();
            purpleStar.text = Module<SchoolModule>.Instance.purpleStar.ToString();
            // Seeds the animation with the current total and a callback that writes each animated
            // value into the label.
            numberEffect.InitInt(Module<SchoolModule>.Instance.purpleStar, money => purpleStar.text = money.ToString());
            {
                var facilityStar = pool.TakeOne();
                facilityStar.isGroup = true;
                // isCollapse receives facilityDetial, which is true when the group's owner rows
                // are shown.
                facilityStar.isCollapse = facilityDetial;
                facilityStar.groupType = PurpleStarElement.GroupType.facility;
                facilityStar.count = Module<SchoolModule>.Instance.purpleStar_Facility;
                // The toggle stores the new state and rebuilds the whole list, recycling this
                // element too.
                facilityStar.onGroupCollapse = open =>
                {
                    facilityDetial = open;
                    Refresh();
                };
                listElement.Add(facilityStar);
                if (facilityDetial)
                {
                    foreach (var item in Module<SchoolModule>.Instance.FacilityPurpleStarData)
                    {
                        var element = pool.TakeOne();
                        element.isGroup = false;
                        // Item1 is the row's selectable owner and Item2 its star count.
                        element.owner = item.Item1;
                        element.count = item.Item2;
                        listElement.Add(element);
                    }
                }
            }
            {
                var outsideStar = pool.TakeOne();
                outsideStar.isGroup = true;
                outsideStar.groupType = PurpleStarElement.GroupType.outside;
                outsideStar.isCollapse = outsideDetial;
                outsideStar.count = Module<SchoolModule>.Instance.purpleStar_Outside;
                outsideStar.onGroupCollapse = open =>
                {
                    outsideDetial = open;
                    Refresh();
                };
                listElement.Add(outsideStar);
                if (outsideDetial)
                {
                    foreach (var item in Module<SchoolModule>.Instance.OutsideStarData)
                    {
                        var element = pool.TakeOne();
                        element.isGroup = false;
                        element.owner = item.Item1;
                        element.count = item.Item2;
                        listElement.Add(element);
                    }
                }
            }
            {
                var buildingStar = pool.TakeOne();
                buildingStar.isGroup = true;
                buildingStar.isCollapse = buildingDetial;
                buildingStar.groupType = PurpleStarElement.GroupType.building;
                buildingStar.count = Module<SchoolModule>.Instance.purpleStar_Building;
                buildingStar.onGroupCollapse = open =>
                {
                    buildingDetial = open;
                    Refresh();
                };
                listElement.Add(buildingStar);
                if (buildingDetial)
                {
                    foreach (var item in Module<SchoolModule>.Instance.BuildingStarData)
                    {
                        var element = pool.TakeOne();
                        element.isGroup = false;
                        element.owner = item.Item1;
                        element.count = item.Item2;
                        listElement.Add(element);
                    }
                }
            }
            // The view shows facility, then outside, then building.
            purpleStarView.UpdateContents(listElement);


            var fieldLayer = new List<MapFieldLayer>();
            foreach (var item in Module<FacilityServiceModule>.Instance.runtimeData)
            {
                // Only services with a nonzero population that are not hidden from the data panel
                // are listed.
                if (item.Value.Population != 0 && !item.Value.service.HideInDataPanel)
                {
                    fieldLayer.Add(item.Value.service);
                }
            }
            serviceView.UpdateContents(fieldLayer);
        }

        /// <summary>
        /// Static, so all panel instances share recycled elements; the factory makes a new one when
        /// none is free.
        /// </summary>
        private static ObjectPool<PurpleStarElement> pool = new ObjectPool<PurpleStarElement>(() => new PurpleStarElement());
    }

    /// <summary>
    /// One row of the star list: a group header when isGroup is true, using groupType, isCollapse,
    /// onGroupCollapse and count, otherwise an owner row using owner and count.
    /// </summary>
    public class PurpleStarElement
    {
        public bool isGroup;
        public GroupType groupType;
        public enum GroupType
        {
            building,
            outside,
            facility
        }

        public Action<bool> onGroupCollapse;
        public bool isCollapse;
        public I_Selecteable owner;
        public int count;
    }
}
