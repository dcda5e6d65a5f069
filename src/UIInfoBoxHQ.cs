/*
 * Abstract MonoBehaviour base whose SetData takes any object; the default ignores it.
 */
using UnityEngine;

public abstract class UIInfoBoxHQ : MonoBehaviour
{
    public virtual void SetData(object data)
    {
    }
}
