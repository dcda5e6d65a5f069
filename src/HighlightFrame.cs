/*
 * Draws a highlight frame over a scene object found by alias name and shows the info arrow that
 * suits the frame's screen quadrant. SetData records the alias and data object, and the target
 * lookup runs again whenever the scene object library reports alias changes. Update moves the
 * arrow and data object when the quadrant changes. It also lifts the frame to the top of the
 * target's canvas, and hides it by alpha while the target is missing or inactive. Release and
 * OnDestroy share one cleanup guarded by isDestroy.
 */
using System;
using ProjectSchoolNs.HighlightFrameNs;
using ProjectSchoolNs.UINs;
using UnityEngine;

public class HighlightFrame :MonoBehaviour,  IHighlightFrameView
{
    public IdentifyArea currentIdentifyArea;
    public GameObject[] InfoArrow;
    public CanvasGroup group;
    public string TargetAliasEntities;
    public bool   isDestroy;
    public GameObject dataObject;
    public event Action OnClean;
    public void SetData(string AliasEntities, GameObject data)
    {
        this.TargetAliasEntities = AliasEntities;
        this.dataObject = data;
        CheckTarget();
        // Removing the handler before adding it stops repeated SetData calls from subscribing
        // CheckTarget more than once.
        SceneObjectLibrary.Instance.OnAliasEntitiesChanged -= CheckTarget;
        SceneObjectLibrary.Instance.OnAliasEntitiesChanged += CheckTarget;
    }

    private GameObject target;

    /// <summary>
    /// Takes the first non-null alias entity that carries an IHighlightFrameTarget component and
    /// hands it to HighlightUtility. If none qualifies, it passes null.
    /// </summary>
    private void CheckTarget()
    {
        if (isDestroy)
        {
            return;
        }
        target = null;
        if (SceneObjectLibrary.ChackHaveAliasEntities(TargetAliasEntities))
        {
            foreach (var item in SceneObjectLibrary.GetAliasEntities(TargetAliasEntities))
            {
                if (item != null && item.TryGetComponent(out IHighlightFrameTarget target))
                {
                    this.target = item;
                    HighlightUtility.SetTarget(this, target);
                    return;
                }
            }
        }

        HighlightUtility.SetTarget(this, null);
    }

    private void Update()
    {
        // A position left of center gives column 0, otherwise 2. A position below center gives row
        // offset 6, otherwise 0, because screen y grows upward. Example: a frame in the lower
        // right yields 2 + 6 = 8, which is LowerRight.
        int sizeH   = 0;
        int widthH  = transform.position.x < Screen.width * 0.5f ? 0 :
                      transform.position.x >= Screen.width * 0.5f ? 2 : 1;
        int widthV = transform.position.y < Screen.height * 0.5f ? 6 :
                     transform.position.y >= Screen.height * 0.5f ? 0 : 3;

        IdentifyArea current_IdentifyArea = (IdentifyArea) (sizeH + widthH + widthV);

        if (currentIdentifyArea != current_IdentifyArea)
        {
            foreach (var item in InfoArrow)
            {
                item.SetActive(false);
            }

            currentIdentifyArea = current_IdentifyArea;
            // InfoArrow is indexed by the enum value, so it needs an entry for every index
            // produced, up to 8 for LowerRight.
            InfoArrow[(int) currentIdentifyArea].SetActive(true);
            Transform root= InfoArrow[(int) currentIdentifyArea].transform.Find("DataRoot");
            if (dataObject.transform.parent != root)
            {
                dataObject.transform.SetParent(root);
            }
		}
        if (target != null && target.activeInHierarchy )
		{
            // The offsets are applied while the frame sits under the target. SetParent keeps world
            // position by default, so that placement carries over when the frame moves to the
            // canvas below.
            transform.SetParent(target.transform);
            gameObject.GetComponent<RectTransform>().offsetMin = Vector2.zero;
            gameObject.GetComponent<RectTransform>().offsetMax = Vector2.one;
            group.alpha = 1;
            //如果目标栏目不需要显示，则高亮框也不需要显示
            var canvas = target.GetComponentInParent<Canvas>();
            if (canvas)
            {
                transform.SetParent(canvas.transform);
            }
            else
            {
                transform.SetParent(FrameworkNs.Singleton<UIManager>.Instance.GetLayerTransform( UILayer.TopUI));
            }
            transform.SetAsLastSibling();
		}
		else
		{
            group.alpha = 0;
		}
	}
    /// <summary>
    /// The isDestroy guard makes repeat calls do nothing. OnClean fires only for user releases,
    /// after destruction has been queued, and a throwing handler is logged rather than propagated.
    /// </summary>
    public void Release(bool isUserRelease)
    {
        if (isDestroy)
        {
            return;
        }

        if (dataObject != null)
        {
            Destroy(dataObject);
            dataObject = null;
        }
        isDestroy = true;
        if (SceneObjectLibrary.Instance)
        {
            SceneObjectLibrary.Instance.OnAliasEntitiesChanged -= CheckTarget;
        }

        Destroy(gameObject);
        if (isUserRelease)
        {
            try
            {
                OnClean?.Invoke();
            }
            catch (Exception e)
            {
                Debug.LogException(e);
            }
        }
    }

    /// <summary>
    /// Runs the same cleanup when the object is destroyed without Release; after Release it returns
    /// at once.
    /// </summary>
    private void OnDestroy()
    {
        if (isDestroy)
        {
            return;
        }

        if (dataObject != null)
        {
            Destroy(dataObject);
            dataObject = null;
        }
        isDestroy = true;
        if (SceneObjectLibrary.Instance)
        {
            SceneObjectLibrary.Instance.OnAliasEntitiesChanged -= CheckTarget;
        }
    }

    public override string ToString()
    {
        return TargetAliasEntities;
    }

    /// <summary>
    /// Values 0 to 8 number a three-by-three screen grid row by row from the top left.
    /// </summary>
    public enum IdentifyArea
    {
        none =-1,
        UpperLeft,
        UpperCenter,
        UpperRight,
        MiddleLeft,
        MiddleCenter,
        MiddleRight,
        LowerLeft,
        LowerCenter,
        LowerRight,
    }
} 
