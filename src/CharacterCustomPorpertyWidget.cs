/*
 * Shows a character's float custom properties as slider blocks under subjectProgressRoot, ordered
 * by each property's config order. As in the debug widget, SetData moves the
 * OnCustomPropertyChanged handler from the old character to the new one, and each change reruns
 * Refresh. Refresh takes blocks from a SimpleElementContainer scope, skips non-float and
 * hideInInspector properties, and then reorders the taken blocks by sibling index.
 */
using FrameworkNs;
using FrameworkNs.UINs;
using ProjectSchoolNs;
using ProjectSchoolNs.CharacterNs;
using System;
using System.Collections.Generic;
using ProjectSchoolNs.WorldNs;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using static ProjectSchoolNs.AssetNs.SpriteTable;
using Zennerix.CharacterSystem;
using ProjectSchoolNs.CharacterNs.BehaviourNs;
using Zennerix;

public class CharacterCustomPorpertyWidget : UIInfoWidget<Character>
{
    public Transform subjectProgressRoot;
    public GameObject nullObject;
    private SimpleElementContainer<CharacterCustomPropertiesBlockV2> characterCustomPropertiesBlocks;

    public override void SetData(Character data)
    {
        if(this.data!=null&&data!=this.data)
        {
            this.data.OnCustomPropertyChanged-=Refresh;
        }
        OnDisable();
        base.SetData(data);
        Refresh();
        OnEnable();

    }

    private void OnEnable()
    {
        if (data != null)
        {
            data.OnCustomPropertyChanged += Refresh;
        }

    }

    private void OnDisable()
    {
        if (data != null)
        {
            data.OnCustomPropertyChanged -= Refresh;
        }
    }

    private void Refresh()
    {
        if (characterCustomPropertiesBlocks is null)
            characterCustomPropertiesBlocks = new(ObjectTable.GetUIPrefab<CharacterCustomPropertiesBlockV2>(ResourceID.I_平铺小按钮.ToString()), subjectProgressRoot);

        using (var scope = characterCustomPropertiesBlocks.InitVisibleElementByScope())
        {
            if (subjectProgressRoot != null)
            {
                var entity = Module<CharacterModule>.Instance.GetCharacterEntity(data.Id);
                if (entity.CharacterInfo.CharacterCustomProperties != null)
                {

                    // Each block is collected with its config order so the transforms can be
                    // reordered once all blocks are filled.
                    var properties = new List<(int, CharacterCustomPropertiesBlockV2)>();

                    foreach (var characterCustomProperty in entity.CharacterInfo.CharacterCustomProperties)
                    {
                        if (!(characterCustomProperty.Value is CommonCharacterConfigProperty_Float floar_property)) continue;
                        if (floar_property.config.hideInInspector) continue;
                        var block = scope.TakeOne();
                        block.gameObject.SetActive(true);
                        block.SetData(characterCustomProperty.Value, entity);
                        // Passing false keeps the block's local layout values when it is
                        // reparented.
                        block.transform.SetParent(subjectProgressRoot, false);
                        var order = (characterCustomProperty.Value as CommonCharacterConfigProperty_Float)?.config.order;
                        properties.Add((order ?? 0, block)); 
                    }

                    // Sorts by ascending order and then assigns sibling indices; blocks with
                    // orders 5, 0 and 2 end up at indices 2, 0 and 1. List.Sort is not stable, so
                    // blocks with equal order have no fixed relative position.
                    properties.Sort((a, b) => a.Item1 - b.Item1);
                    for (int i = 0; i < properties.Count; i++)
                    {
                        properties[i].Item2.transform.SetSiblingIndex(i);
                    }
                }
            }
            nullObject.SetActive(subjectProgressRoot.transform.childCount == 0);
        }
    }
}
