/*
 * Loads the game's ObjectTable asset and checks every path it lists. Game object and UI prefabs
 * must load and carry their expected components, while textures, materials and shaders only need
 * an asset reference. Faults are collected and reported together in one assert instead of stopping
 * at the first, so one run shows every broken entry.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using FrameworkNs;
using UnityEngine;
using Xunit;
using Zennerix;

namespace ProjectSchool.Tests
{
    public class ObjectTableTests
    {
        // Keys that name no class of their own: the component that their callers take from the prefab.
        static readonly (string Key, Type Component)[] lookedFor =
        {
            ("BuffTipsEffectBlock", typeof(ProjectSchoolNs.BuffTagEffectTipsBlock)),
            ("ClubStrategyMessageBox", typeof(ProjectSchoolNs.UINs.CommonMessageBox)),
            ("CommonTableButton_SquareIconText", typeof(ProjectSchoolNs.CommonButton)),
            ("CommonMessageBox2", typeof(ProjectSchoolNs.UINs.CommonMessageBox)),
            ("CommonMessageBox3", typeof(ProjectSchoolNs.UINs.CommonMessageBox)),
            ("CommonMessageBoxNoMore", typeof(ProjectSchoolNs.UINs.CommonMessageBox)),
            ("CommonMessageBox_cost", typeof(ProjectSchoolNs.SchoolCurrencyGroupUI)),
            ("CommonMessageBox_costQuantity", typeof(ProjectSchoolNs.QuantityBar)),
            ("DefualtUIBalloon", typeof(CutSceneBalloon)),
            ("DispatchEventMessageBox", typeof(ProjectSchoolNs.UINs.CommonMessageBox)),
            ("DispatchRewardChara", typeof(TMPro.TextMeshProUGUI)),
            ("DropOutPanel", typeof(ProjectSchoolNs.UINs.CharacterNs.DropOutStudentPanel)),
            ("FacilityCard_Common", typeof(ProjectSchoolNs.UINs.FacilityCard)),
            ("FacilityCourseBlock", typeof(ProjectSchoolNs.FurnitureServiceBlock)),
            ("FacilityDetialTips", typeof(FacilityDetailTips)),
            ("FacilityTitleV3", typeof(ProjectSchoolNs.UINs.FacilityTitleUI)),
            ("FurniturEffectBlock", typeof(ProjectSchoolNs.UINs.SimpleContentUI)),
            ("GameItemCard_Common", typeof(GameItemCard)),
            ("TalkBalloon_NoImportant", typeof(TalkBalloon)),
        };

        // Every entry of every list loads as the game loads it, and carries the component of its key's name where the
        // game has such a class, or what its callers look for.
        [Fact]
        public void EveryEntryLoadsAndCarriesItsComponent()
        {
            var table = Framework.AssetMgr.LoadAsset<ObjectTable>("DataTable/ObjectTable");
            // Maps a type name to every component class of that name in the game assembly. A
            // lookup keeps classes that share a name across namespaces, and an unknown name gives
            // an empty sequence instead of throwing.
            var components = typeof(ObjectTable).Assembly.GetTypes().Where(t => typeof(Component).IsAssignableFrom(t)).ToLookup(t => t.Name);
            var faults = new List<string>();
            foreach (var entry in table.GameObjectDatabasePaths.Concat(table.UIDatabasePaths))
            {
                var prefab = Framework.AssetMgr.LoadAsset<GameObject>(entry.Path);
                // Unity's bool conversion makes a failed load false here. A key that names a class
                // needs one of those classes on the prefab's root, not in its children. A key such
                // as TalkBalloon_NoImportant names none and falls through to the lookedFor check,
                // which searches children, inactive ones included.
                if (!prefab)
                    faults.Add($"{entry.Name}: nothing at {entry.Path}");
                else if (components[entry.Name].Any() && !components[entry.Name].Any(t => prefab.GetComponent(t)))
                    faults.Add($"{entry.Name}: {entry.Path} lacks {entry.Name}");
                else
                    faults.AddRange(lookedFor.Where(l => l.Key == entry.Name && !prefab.GetComponentInChildren(l.Component, true)).Select(l => $"{entry.Name}: {entry.Path} lacks {l.Component.Name}"));
            }
            // These entries are checked only for a set asset reference; they are not loaded by
            // path.
            faults.AddRange(table.TextureDatabasePaths.Concat(table.MaterialDatabasePaths).Concat(table.ShaderDatabasePaths).Where(e => !e.Asset).Select(e => $"{e.Name}: no asset"));
            // The failure message lists one fault per line.
            Assert.True(faults.Count == 0, string.Join("\n", faults));
        }
    }
}
