/*
 * Stores a chosen layout area for a node, and each time that area is set it destroys the
 * LayoutGroup components on NodeRoot and ChildRoot.
 */
using ProjectSchoolNs;
using UnityEngine;
using UnityEngine.UI;

public class GraphNode : MonoBehaviour
{
	public int padding = 5;
	public int speace = 5;
	public Transform NodeRoot;
	public Transform Parient;
	public Transform ChildRoot;
	[HideInInspector]
	public Area _area;
	public Area area
	{
		set
		{
			_area = value;
			RefreshLayout();
		}
		get
		{
			return _area;
		}
	}

	private void RefreshLayout()
	{
		Destroy(NodeRoot.GetComponent<LayoutGroup>());
		Destroy(ChildRoot.GetComponent<LayoutGroup>());
	}

	void SetPadding(LayoutGroup hl)
	{
		hl.padding = new RectOffset(padding,padding,padding,padding);
	}
	/// <summary>
	/// Values follow a three-by-three grid numbered row by row from the top left. MiddleRight is
	/// pinned to 5, so slot 4 is left empty and LowerLeft lands on 6.
	/// </summary>
	public enum Area
	{
		UpperLeft,
		UpperCenter,     
		UpperRight,      
		MiddleLeft,      
		MiddleRight=5,     
		LowerLeft=6,       
		LowerCenter,     
		LowerRight,      
	};
}
