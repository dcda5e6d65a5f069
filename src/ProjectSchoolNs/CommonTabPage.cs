/*
 * A TabPage that can show or hide its own game object, plus a static helper that opens a wiki page
 * through UI_Main.
 */
using FrameworkNs.UINs;
using Newtonsoft.Json.Serialization;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace ProjectSchoolNs
{
	public class CommonTabPage : TabPage
	{
		public void SetActiveTrue()
        {
			gameObject.SetActive(true);
        }

		public void SetActiveFalse()
        {
			gameObject.SetActive(false);
		}

		public static void OpenWiki(string pageName)
        {
			UI_Main.Instance.ShowWiki(pageName, true);
        }
	}
}
