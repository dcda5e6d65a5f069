/*
 * Lists the students that dropped out and have not yet been viewed. On each enable, it copies the
 * sub-module's pending list into a local snapshot and hands the table a getter that returns that
 * snapshot. Closing removes exactly the snapshot's entries from the pending list, so drop-outs
 * added while the panel is open stay pending.
 */
using System.Collections.Generic;
using Zennerix.CharacterSystem;
using ProjectSchoolNs.CharacterNs;
using ProjectSchoolNs.EventNs;
using UnityEngine.UI;

    using FrameworkNs;

namespace ProjectSchoolNs.UINs.CharacterNs
{
    public class DropOutStudentPanel : UIPanelBase
    {
        [UnityEngine.SerializeField] private CharacterListPanel characterListPanel;
        [UnityEngine.SerializeField] private Button closeBtn;

        private List<CharacterEntity> characterEntities = new List<CharacterEntity>();

        private void Awake()
        {
            closeBtn.onClick.AddListener(OnClickClose);
        }

        private void OnClickClose()
        {
            // Uses the snapshot, not the live list, so only the entries the player actually saw
            // are cleared.
            Module<CharacterModule>.Instance.StudentSubModule.RemoveDropOutStudentViewList(characterEntities);
            ClosePanel();
        }

        private void OnEnable()
        {
            // Clear before AddRange so reopening does not keep entries from an earlier showing.
            characterEntities.Clear();
            characterEntities.AddRange(Module<CharacterModule>.Instance.StudentSubModule.DropOutStudentViewList);
            characterListPanel.SetData(GetCharacterList);
        }

        private List<CharacterEntity> GetCharacterList()
        {
            return characterEntities;
        }
    }
}
