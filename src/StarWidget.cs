/*
 * Shows an organization's star rank as five star images, white up to the rank and disableColor
 * beyond it, and offers OrganizationLevelWidget as its tooltip. Score changes only set a dirty
 * flag, and Update redraws at most once per frame; SetData forces an immediate redraw. Clubs and
 * organizations without a map facility hide the whole widget.
 */
using FrameworkNs;
using FrameworkNs.EventNs;
using FrameworkNs.UINs;
using Zennerix;
using ProjectSchoolNs.OrganizationalNs;
using ProjectSchoolNs.UINs;
using UnityEngine;
using UnityEngine.UI;
using ProjectSchoolNs;
using TMPro;
using UnityExtensions.Tween;
using ProjectSchoolNs.WorldNs;
using Zennerix.OrganizationSystem;

public class StarWidget : UIInfoWidget<Organization>, IEventListener, I_Tipsable
{
    public Color disableColor;
    public RectTransform StarGroup;
    public TweenPlayer Tween;
    
    private SimpleElementContainer<Image> startContainer;
    private DirtyFlag dirtyFlag = new DirtyFlag();
    
    private long facilityInstanceId;  //设施instance

    /// <summary>
    /// OnDisable removes the handler, so it is re-added here; removing first avoids a second
    /// subscription when SetData already added one.
    /// </summary>
    void OnEnable()
    {
        if (data != null)
        {
            data.OnScoreChanged -= OnFacilityDetailChanged;
            data.OnScoreChanged += OnFacilityDetailChanged;
        }
        Refresh();
    }

    private void OnDisable()
    {
        if (data)
        {
            data.OnScoreChanged -= OnFacilityDetailChanged;
        }
    }

    private void OnFacilityDetailChanged()
    {
        dirtyFlag.SetDirty();
    }


    /// <summary>
    /// Removing before adding leaves one handler when the same organization is set again.
    /// </summary>
    public override void SetData(Organization data)
    {
        base.SetData(data);
        data.OnScoreChanged -= OnFacilityDetailChanged;
        data.OnScoreChanged += OnFacilityDetailChanged;
        
        facilityInstanceId = 0;
        if (data.MapFacility != null)
        {
            facilityInstanceId = data.MapFacility.InstanceId;
        }
        dirtyFlag.SetDirty();
        // Calling Update directly redraws now instead of waiting for the next frame.
        Update();
    }

    private void Update()
    {
        if (dirtyFlag.IsDirty)
        {
            dirtyFlag.Wash();
            Refresh();
        }
    }

    void Refresh()
    {
        if (data == null)
        {
            return;
        }

        if (data.isClub)
        {
            gameObject.SetActive(false);
            return;
        }

        if (data.MapFacility == null)
        {
            gameObject.SetActive(false);
            return;
        }
        
        gameObject.SetActive(true);

        startContainer ??= new SimpleElementContainer<Image>(CreateElement);
        // Index below StarRank is lit, the rest use disableColor. Example: rank 3 lights indices 0
        // to 2.
        foreach (var fg in startContainer.InitVisibleElement(5))
        {
            var (index, p) = fg;
            // old holds the previous refresh's rank and is overwritten after the first star, so
            // the tween plays at most once per refresh and only when the rank rose; on the first
            // refresh old is 0, so any rank above 0 plays it.
            if (data.StarRank > old && Tween)
            {
                Tween.SetForwardDirectionAndEnabled();
            }
            if (index >= data.StarRank)
            {
                p.color = disableColor;
            }
            else
            {
                p.color = Color.white;
            }

            old = data.StarRank;
        }
    }

    int old = 0;
    Image CreateElement()
    {
        var element = ObjectTable.GetUIDataInstance("StarRankElement", UILayer.MiddleUI, null);
        var image = element.GetComponent<Image>();
        image.transform.SetParent(StarGroup);
        return image;
    }

    /// <summary>
    /// Builds a new tooltip instance on each request and binds it to this widget's organization.
    /// </summary>
    GameObject I_Tipsable.GetTipsData()
    {
        var tips = ObjectTable.GetUIDataInstance("UIOrganizationStarTips", UILayer.MiddleUI, transform);
        var widget = tips.GetComponent<OrganizationLevelWidget>();
        widget.SetData(data);
        return tips;
    }
}
