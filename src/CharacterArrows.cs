/*
 * Keeps a singleton marker object on the followed character each frame, and parks it at (-1000,
 * -1000, -1000) while followCharacter is null; on Start, its active renderers and those of its
 * children are moved to the PostProcessEffect layer.
 */
using UnityEngine;
using UnityEngine.Events;

public class CharacterArrows : SingletonMonoBehaviour<CharacterArrows>
{
    public Zennerix.CharacterSystem.CharacterEntity followCharacter;

    void Start()
    {
        foreach (var VARIABLE in GetComponentsInChildren<Renderer>())
        {
            VARIABLE.gameObject.layer = LayerMask.NameToLayer("PostProcessEffect");
        }
    }

    // Update is called once per frame
    void Update()
    {
        if (followCharacter != null)
        {
            transform.position = followCharacter.Position;
        }
        else
        {
            transform.position = new Vector3(-1000f,-1000f,-1000f);
        }

    }

}
