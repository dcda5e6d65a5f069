/*
 * Generic widget base that keeps its shown data, toggles visibility through its GameObject, and
 * redraws by passing that data back into SetData.
 */
using ProjectSchoolNs.UINs;
using UnityEngine;

public abstract class UIInfoWidget <T>: MonoBehaviour, IDataWidget<T>
{
    [System.NonSerialized]
    public T data;
    public virtual void SetData(T data)
    {
        this.data = data;
    }

    public void SetVisible(bool isVisible)
    {
        gameObject.SetActive(isVisible);
    }

    public void RefreshUI()
    {
        SetData(data);
    }

}
