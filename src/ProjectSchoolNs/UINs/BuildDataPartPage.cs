/*
 * Holds a typed list of items for a grid page and routes the grid's untyped callbacks back to
 * typed hooks. On open, the search is cleared without notifying and RefreshDatas empties the list.
 * The subclass then refills it through AddData in CollectDatas, and the list is handed to the
 * grid. The grid reports clicks and search tests as object, and these are cast to TData. Items of
 * another type are ignored on click and fail every non-empty search.
 */
using System.Collections.Generic;
namespace ProjectSchoolNs.UINs;
using ListViewNs.GridViewNs;
using UnityEngine;
using UnityEngine.EventSystems;

public abstract class BuildDataPartPage<TData> : BuildPartPage
{
    bool isInitGridView;

    [SerializeField]
    protected GridView gridView;

    List<object> allDatas = new();

    public override bool AllowSearch => true;

    /// <summary>
    /// The first access wires the grid's search and click callbacks through OnInitGridView, so code
    /// reaching the grid through this property gets it with both hooks in place.
    /// </summary>
    public GridView GridView
    {
        get
        {
            if (isInitGridView)
            {
                return gridView;
            }
            else
            {
                InitGridView();
                return gridView;
            }
        }
    }

    void InitGridView()
    {
        isInitGridView = true;
        OnInitGridView(gridView);
    }

    protected virtual void OnInitGridView(GridView gridView)
    {
        gridView.OnSearchMatch = OnSearchMatch;
        gridView.OnClickItem = OnCellClicked;
    }

    public void ClearDatas()
    {
        allDatas.Clear();
    }

    public void AddData(TData data)
    {
        allDatas.Add(data);
    }

    public void AddDatas(IReadOnlyList<TData> datas)
    {
        for (int i = 0; i < datas.Count; i++)
        {
            allDatas.Add(datas[i]);
        }
    }

    void OnCellClicked(PointerEventData pointerEventData, object objectData)
    {
        TData dt;
        if (objectData is TData data)
        {
            dt = data;
        }
        else
        {
            return;
        }
        OnCellClicked(dt);
    }

    protected abstract void OnCellClicked(TData data);

    /// <summary>
    /// Null items never match. An empty or null search matches every non-null item, so clearing the
    /// search shows them all.
    /// </summary>
    bool OnSearchMatch(object data, string searchString)
    {
        if (data == null)
        {
            return false;
        }
        if (string.IsNullOrEmpty(searchString))
        {
            return true;
        }

        TData dt;
        if (data is TData s)
        {
            dt = s;
        }
        else
        {
            return false;
        }
        return IsMatchSearch(dt, searchString);
    }

    protected abstract bool IsMatchSearch(TData data, string searchString);

    public override void SetSearchString(string searchString, bool notifyUpdate = true)
    {
        GridView.SetSearchString(searchString, notifyUpdate);
    }
    protected override void OnOpen()
    {
        base.OnOpen();
        // The search is cleared without notifying, so the grid is refreshed once, by RefreshDatas,
        // rather than also by the search reset.
        GridView.SetSearchString(null, false);
        RefreshDatas();
    }

    /// <summary>
    /// 收集数据，AddData(data)
    /// </summary>
    protected abstract void CollectDatas();
    public void RefreshDatas()
    {
        allDatas.Clear();
        CollectDatas();
        GridView.UpdateContents(allDatas);
    }

    public void ClearSearch()
    {
        GridView.SetSearchString(null, false);
    }
}
