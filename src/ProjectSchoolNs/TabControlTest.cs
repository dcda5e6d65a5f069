/*
 * Builds ten tabs labelled 0 to 9, each writing its own number into the text when opened, then
 * selects tab 5.
 */
using FrameworkNs.UINs;
using TMPro;
using UnityEngine;

namespace ProjectSchoolNs
{
	public class TabControlTest : MonoBehaviour
	{
		[SerializeField] TabControl tabControl;
		[SerializeField] SimpleTabTitle prefab;
		[SerializeField] TMP_Text text;

		void Awake()
		{
			for (int i = 0; i < 10; i++)
			{
				var tab = tabControl.AddTabTitle(Instantiate(this.prefab));
				tab.SetContent(i.ToString());
				// Copied so each listener keeps its own number rather than the loop's final value.
				var index = i;
				tab.Events.OnOpened.AddListener(() => this.text.text = index.ToString());
			}

			this.tabControl.SelectTab(5);
		}
	}
}
