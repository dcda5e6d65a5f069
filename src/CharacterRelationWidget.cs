/*
 * Rebuilds a character's relationship list on every SetData: it destroys the old rows and adds a
 * CharacterRelationBlock for each relationship link, highest GetSortingOrder first.
 */
using System.Linq;
using Zennerix;
using FrameworkNs;
using FrameworkNs.UINs;
using ProjectSchoolNs.CharacterNs;
using ProjectSchoolNs.RelationshipNs;
using Zennerix.CharacterSystem;
using CydaLin;
using UnityEngine;

public class CharacterRelationWidget : UIInfoWidget<Character>
{
    public Transform subjectProgressRoot;
    public GameObject nullObject;

    public override void SetData(Character data)
    {
        base.SetData(data);
        Refresh();
    }

    private void OnEnable()
    {

    }

    private void OnDisable()
    {

    }

    private void Refresh()
    {
        if (subjectProgressRoot != null)
        {
            // Rows are never reused: each refresh destroys them and instantiates new blocks, and
            // the list itself changes only on the next SetData.
            subjectProgressRoot.DestoryAllChild();
            var character = Module<CharacterModule>.Instance.GetCharacterEntity(data.Id);

            if (character.CharacterInfo.RelationshipLink != null)
                foreach (var item in character.CharacterInfo.RelationshipLink.OrderByDescending(r => r.GetSortingOrder()))
                {
                    // Links whose targetCharacter is null get no row.
                    if (item.targetCharacter != null)
                    {

                        var block = ObjectTable.GetUIDataInstanceComponment<CharacterRelationBlock>("CharacterRelationBlock");
                        block.SetData(item);
                        block.transform.SetParent(subjectProgressRoot, false);
                    }
                }
        }
        nullObject.SetActive(subjectProgressRoot.transform.childCount == 0);
    }
}
