/*
 * Shows a counter of characters that the move module reports as stuck, updated only from its
 * stuck-update event, so Check does nothing. Each click steps to another stuck character, selects
 * it on the map and focuses it.
 */
using FrameworkNs;
using Zennerix.CharacterSystem;
using ProjectSchoolNs.WorldNs;
using TMPro;
using UnityEngine;
using static FrameworkNs.Framework;

namespace ProjectSchoolNs.UINs.ReminderNs
{
    public class StuckReminder : ReminderUIBase
    {
        public TextMeshProUGUI counter;

        private int selectIndex;

        public override void Awake()
        {
            base.Awake();
            Module<MoveModule>.Instance.onUpdateStuck += UpdateStuck;
        }

        private void OnDestroy()
        {
            Module<MoveModule>.Instance.onUpdateStuck -= UpdateStuck;
        }

        private void UpdateStuck()
        {
            counter.text = Module<MoveModule>.Instance.stuckCharacters.Count.ToString();
            ShowReminder = Module<MoveModule>.Instance.stuckCharacters.Count > 0;
        }

        public override void DestoryTipsData(GameObject destoryObject)
        {
            Helpers.DestroySelf(destoryObject);
        }

        public override GameObject GetTipsData()
        {
            return TipsUtility.GetTextTips(
                I18nMgr.GetFormartText("keyX人被困住", "{0}人被困住", Module<MoveModule>.Instance.stuckCharacters.Count));
        }

        public override void Check()
        {
        }

        public override void OnClick()
        {
            if (Module<MoveModule>.Instance.stuckCharacters.Count == 0) return;

            // The index steps before use, so with 3 stuck characters and index 0 the first click
            // picks index 1. Reaching the count wraps it to 0, so with one character it always
            // picks 0.
            selectIndex++;

            if (selectIndex >= Module<MoveModule>.Instance.stuckCharacters.Count)
            {
                selectIndex = 0;
            }

            var ins = Module<MoveModule>.Instance.stuckCharacters[selectIndex].CharacterEntity;
            // A destroyed entity is skipped without trying another, though the index has still
            // moved.
            if (!ins.isDestroy)
            {
                Module<MapModule>.Instance.MapSelecterSubModule.SelectObject(ins);
                ins.Focus();
            }
        }
    }
}
