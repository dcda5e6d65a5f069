/*
 * Debug list of a character's custom properties, with one pooled CharacterCustomPropertiesBlock
 * per entry of CharacterCustomProperties under subjectProgressRoot. SetData moves the
 * OnCustomPropertyChanged subscription from the old character to the new one and then refreshes.
 * Each Refresh recycles all blocks before taking one per property, so the list is rebuilt from
 * scratch every time.
 */
using FrameworkNs;
using FrameworkNs.UINs;
using ProjectSchoolNs;
using ProjectSchoolNs.UINs;
using ProjectSchoolNs.CharacterNs;
using ProjectSchoolNs.WorldNs;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using static ProjectSchoolNs.AssetNs.SpriteTable;
using Zennerix.CharacterSystem;
using ProjectSchoolNs.CharacterNs.BehaviourNs;
using Zennerix;
using FrameworkNs.PoolNs;

public class CharacterCustomPorpertyDebugWidget : UIInfoWidget<Character>
{
    public Transform subjectProgressRoot;
    public GameObject nullObject;
    public  ObjectPool<CharacterCustomPropertiesBlock> pool;

    /// <summary>
    /// Pool recycle callback: returned blocks stay under subjectProgressRoot but are hidden.
    /// </summary>
    private void RecyyleElement(CharacterCustomPropertiesBlock obj)
    {
        obj.transform.SetParent(subjectProgressRoot);
        obj.gameObject.SetActive(false);
    }

    private CharacterCustomPropertiesBlock CreateElement()
    {
        CharacterCustomPropertiesBlock block = ObjectTable.GetUIDataInstanceComponment<CharacterCustomPropertiesBlock>("CharacterCustomPropertiesBlock", UILayer.MiddleUI);

        block.transform.SetParent(subjectProgressRoot);
        block.gameObject.SetActive(false);
        return block;
    }

    public override void SetData(Character data)
    {
        if(this.data!=null&&data!=this.data)
        {
            this.data.OnCustomPropertyChanged-=Refresh;
        }
        // OnDisable runs while this.data is still the old character and OnEnable runs after
        // base.SetData, so the handler moves to the new character. Setting the same character
        // again removes the handler and adds it once, which leaves a single subscription.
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
        if(pool == null)
        {
            // Created lazily on the first refresh and wired to CreateElement and RecyyleElement.
            pool=new ObjectPool<CharacterCustomPropertiesBlock>(10, CreateElement, RecyyleElement);
        }

        if (subjectProgressRoot != null)
        {
            pool.RecycleAll();
            var entity = Module<CharacterModule>.Instance.GetCharacterEntity(data.Id);
            if (entity.CharacterInfo.CharacterCustomProperties != null)
                foreach (var characterCustomProperty in entity.CharacterInfo.CharacterCustomProperties)
                {

                    var block = pool.TakeOne();
                    // Taken blocks are activated here because both pool callbacks leave them
                    // hidden.
                    block.gameObject.SetActive(true);
                    block.SetData(characterCustomProperty.Value, entity);
                    block.transform.SetParent(subjectProgressRoot); 
                }
        }
        nullObject.SetActive(subjectProgressRoot.transform.childCount == 0);
    }
}
