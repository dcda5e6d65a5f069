/*
 * Scrolls the _Offset of a per-instance copy of the material along both axes by Speed per unscaled
 * second, so a zero time scale doesn't stop it.
 */
using UnityEngine;

public class BGRoll : MonoBehaviour
{
    public Material mat;
    public Vector2 offset;
    public  float Speed;
    private bool ownsCopy;
    private void Start()
    {
        mat = new Material(mat);
        ownsCopy = true;
    }
    private void OnDestroy()
    {
        if (ownsCopy)
            DestroyImmediate(mat, true);
    }
    // Update is called once per frame
    private void Update()
    {
        offset += Vector2.one *  Time.unscaledDeltaTime * Speed;
        mat.SetVector("_Offset", offset);
    }
}
