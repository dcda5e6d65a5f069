/*
 * Reminder for teachers who can take a new certificate. The characterEntities list holds them,
 * GetTipsData turns the list into a text tooltip, and each click selects the next teacher on the
 * map and opens the inspector's cultivation page, going back to the first teacher after the last.
 */
using System.Collections.Generic;
using FrameworkNs;
using Zennerix.CharacterSystem;
using ProjectSchoolNs.UINs.ReminderNs;
using ProjectSchoolNs.UtilitiesNs;
using ProjectSchoolNs.WorldNs;
using TMPro;
using UnityEngine;
using UnityExtensions;

namespace ProjectSchoolNs.UINs
{
    /// <summary>教师证书可考提示器</summary>
    public class CultivationReminder : ReminderUIBase
    {
        List<CharacterEntity> characterEntities = new List<CharacterEntity>();
        public UnityExtensions.Tween.TweenPlayer Tween;
        public TextMeshProUGUI Counter;
        /// <summary>
        /// Index of the teacher to select on the next click; it returns to 0 after the last entry.
        /// </summary>
        int selectIndex;

        [FMODUnity.EventRef] public string audio;

        public void DestoryThis()
        {
            // Unity's overloaded truth test, so nothing happens when the component is already
            // destroyed.
            if (this)
                Destroy(gameObject);
        }

        public override void DestoryTipsData(GameObject destoryObject) => Destroy(destoryObject);

        public override GameObject GetTipsData()
        {
            using (var scope = FrameworkNs.UtilitiesNs.StringUtility.NewStringBuilderScope())
            {
                scope.Sb.AppendLine(Framework.I18nMgr.GetText("以下教师有新的证书可获得:"));
                // Each name goes on its own tab-indented line under the heading.
                foreach (var entity in characterEntities)
                {
                    scope.Sb.Append('\t');
                    scope.Sb.AppendLine(entity.Name);
                }

                return TipsUtility.GetTextTips(scope.Sb.ToString());
            }
        }

        public override void Check()
        {
        }

        public override void OnClick()
        {
            if (characterEntities.Count <= 0) return;

            // A failure during selection is logged and swallowed, so the click handler does not
            // throw.
            try
            {
                // Clamped first because the list can shrink between clicks; for example, index 4
                // with 2 entries becomes 1.
                selectIndex = Mathf.Clamp(selectIndex, 0, characterEntities.Count - 1);
                Module<MapModule>.Instance.MapSelecterSubModule.SelectObject(characterEntities[selectIndex]);
                ObjectInspectorPanel.Instance.characterInspecter.PagePanel.SetPage("01_CultivationPage");
                selectIndex++;
                if (selectIndex >= characterEntities.Count)
                    selectIndex = 0;
            }
            catch (System.Exception e)
            {
                Debug.LogException(e);
            }
        }
    }
}
