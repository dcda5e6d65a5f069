/*
 * Zooms a target transform with the mouse wheel while the pointer is over this object. It clamps
 * the uniform scale to range, with x as the minimum and y as the maximum, and moves the target so
 * the point under the cursor stays put. Pointer enter and exit toggle MouseOver, which gates the
 * per-frame wheel read in Update.
 */
using FrameworkNs;
using ProjectSchoolNs;
using UnityEngine;
using UnityEngine.EventSystems;

public class Scaler : MonoBehaviour, IPointerEnterHandler, IPointerExitHandler
{
	public Transform target;

	[System.NonSerialized]
	public bool MouseOver;

	public Vector2 range;

	public bool SetDefault;

	public float DefaultScale;

	void Awake()
	{
		if (target == null)
		{
			target = transform;
		}
	}

	void Start()
    {
		if (SetDefault)
        {
			// The default scale is capped at range.y but is not raised to range.x.
			target.localScale = Vector3.one * Mathf.Min(range.y, DefaultScale);
			(target as RectTransform).anchoredPosition = Vector3.zero;
		}
	}

	void IPointerEnterHandler.OnPointerEnter(PointerEventData eventData)
	{
		MouseOver = true;
	}

	void IPointerExitHandler.OnPointerExit(PointerEventData eventData)
	{
		MouseOver = false;
	}

	void Update()
	{
		if (this.MouseOver)
		{
			float axis = Input.GetAxis("Mouse ScrollWheel");
			this.OnScroll(axis, Module<InputModule>.Instance.MousePosition);
		}
	}

	public void OnScroll(float scrollWheel, Vector2 mousePosition)
	{
		if (Mathf.Approximately(scrollWheel, 0f))
		{
			return;
		}
		Vector3 b = this.target.InverseTransformPoint(mousePosition);
		if (scrollWheel > 0f && this.target.localScale.x < this.range.y)
		{
			// Example with range (0.5, 2): scale 1.9 and a wheel value of 0.3 give Min(2, 2.2) =
			// 2.
			this.target.localScale = Vector3.one * Mathf.Min(this.range.y, this.target.localScale.x + scrollWheel);
		}
		else
		{
			if (scrollWheel >= 0f || this.target.localScale.x <= this.range.x)
			{
				return;
			}
			this.target.localScale = Vector3.one * Mathf.Max(this.range.x, this.target.localScale.x + scrollWheel);
		}
		float newScale = this.target.localScale.x;
		// With no rotation and a parent scale of one, pos + (c − b)·s equals mouse − b·s, which
		// puts the old local point b back under the cursor.
		Vector3 a = this.target.InverseTransformPoint(mousePosition) - b;
		Vector3 worldOffset = a * newScale;
		this.target.position += worldOffset;
	}
}
