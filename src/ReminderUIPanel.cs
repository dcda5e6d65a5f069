/*
 * Publishes the most recently awakened panel as a static Instance, along with its DarkRoom and
 * Root rect transforms.
 */
using ProjectSchoolNs.UINs;
using UnityEngine;

public class ReminderUIPanel : UIPanelBase
{
	public static ReminderUIPanel Instance;

	public RectTransform DarkRoom;

	public RectTransform Root;

	private void Awake()
	{
		Instance = this;
	}
}
