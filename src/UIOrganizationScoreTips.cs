/*
 * Lists the furniture in an organization's room that adds to one organization property. SetData
 * sets the title and icon and clears root. It then groups room furniture with a nonzero value by
 * PlaceableBase and adds one block per group, sorted by total value with the highest first. When
 * nothing is added, nullObject is shown instead of root.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using FrameworkNs;
using FrameworkNs.PoolNs;
using FrameworkNs.UINs;
using FrameworkNs.UtilitiesNs;
using Zennerix;
using Zennerix.OrganizationSystem;
using ProjectSchoolNs.AssetNs;
using ProjectSchoolNs.OrganizationalNs;
using ProjectSchoolNs.UINs;
using ProjectSchoolNs.WorldNs;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class UIOrganizationScoreTips : MonoBehaviour
{
    private SimpleElementContainer<FurnitureScoreBlock> furnitureScoreBlocks;

    public Transform root;
    public TextMeshProUGUI titleText;
    public Image icon;
    public GameObject nullObject;

    /// <summary>
    /// Block factory for the container; each block is parented under root with its local layout
    /// kept.
    /// </summary>
    FurnitureScoreBlock CreateFurnitureScoreBlock()
    {
        var block = ObjectTable.GetUIDataInstanceComponment<FurnitureScoreBlock>("FurnitureScoreBlock");
        block.transform.SetParent(root, false);
        return block;
    }

    public void SetData(Organization org, OrganizationPorpertyType type)
    {
        titleText.text = TextTable.GetOrganizationPorpertyTypeText(type);
        icon.sprite = SpriteTable.GetOrganizationPorpertyTypeIcon(type);
        root.DestroyAllChild();

        // Disposed at the end of SetData, as is the pooled list below.
        using var init = new SimpleElementContainer<FurnitureScoreBlock>(CreateFurnitureScoreBlock).InitVisibleElementByScope();

        using var list = CollectionPool.GetCollectionScope<List<(string, float)>>();
        Dictionary<ProjectSchoolNs.WorldNs.PlaceableBase, int> dic = new();
        foreach (var item in org.MapFacility.Room.FurnitureInstances)
        {
            if (item.GetOrganizationPorperty()[type] != 0)
                {
                    // Grouping by PlaceableBase means three chairs of one kind give one entry with
                    // a count of 3.
                    dic.AddValue(item.PlaceableBase, 1);
                }
        }
        foreach (var (furniture, num) in dic)
        {
            string name = furniture.GetFurnitureName();
            if (num > 1)
            {
                // Three instances of a base whose property value is 2 give "Name x3" with a value
                // of 6.
                name += $" x{num}";
            }
            list.Collection.Add((name, furniture.organizationProperty[type] * num));
        }
        if (list.HasBeenUsed)
        {
            // Sorts in descending order by value.
            list.Collection.Sort((t1, t2) => Comparer<float>.Default.Compare(t2.Item2, t1.Item2));
            for (int i = 0; i < list.Collection.Count; i++)
            {
                var (name, value) = list.Collection[i];
                var block = init.TakeOne(true);
                block.SetData(name, value);
            }
        }
        // Shows nullObject when root has no children, and shows root otherwise.
        nullObject.SetActive(root.transform.childCount == 0);
        root.gameObject.SetActive(root.transform.childCount != 0);
    }
}
