/*
 * Registers its GameObject in SceneObjectLibrary under the AliasEntities name while enabled, and
 * clears the highlight frame on this target when the pointer enters.
 */
using ProjectSchoolNs.HighlightFrameNs;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.EventSystems;

public class PanelEvent : MonoBehaviour, IHighlightFrameTarget, IPointerEnterHandler, IEventSystemHandler
{
	public string AliasEntities = "";

	protected virtual void OnEnable()
	{
		if (SceneObjectLibrary.Instance == null)
		{
			return;
		}
		// Removing before adding keeps a re-enable from registering the same object twice.
		SceneObjectLibrary.RemoveAliasEntities(AliasEntities, gameObject);
		SceneObjectLibrary.AddAliasEntities(AliasEntities, gameObject);
	}

	protected virtual void OnDisable()
	{
		SceneObjectLibrary.RemoveAliasEntities(AliasEntities, gameObject);
	}

	public virtual void OnPointerEnter(PointerEventData eventData)
	{
		HighlightUtility.CleanHeightLightFrame(this);
	}

	public void CleanHeightLightFrame()
	{
		HighlightUtility.CleanHeightLightFrame(this);
	}
}
