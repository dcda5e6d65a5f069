/*
 * Holds the single shared tooltip and forwards a character to its info panel; Start records
 * Instance and hides the object, so Instance stays null until Start has run.
 */
using UnityEngine;
using UnityEngine.Serialization;
using ProjectSchoolNs;

public class CharacterTips : MonoBehaviour
{
    [FormerlySerializedAs("characterInfoHQ")]
    [Header("实例")]
    public CharacterUIInfoHq characterUIInfoHq;


    public static CharacterTips Instance;

    private void Start()
    {
        Instance = this;
        gameObject.SetActive(false);
    }

    public void SetData(Zennerix.CharacterSystem.CharacterEntity character)
    {
        characterUIInfoHq.SetData(character);
    }
    
    
}
