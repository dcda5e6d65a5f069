/*
 * Shows a given list of characters in a table box whose only filter is
 * "CharacterFilter_TargetChanged". The table is initialized on first use.
 */
using System.Collections.Generic;
using Zennerix.CharacterSystem;
using ProjectSchoolNs.UINs.TableBoxNs;

namespace ProjectSchoolNs.UINs.CharacterNs
{
    public class MajorChangedCharacterListPanel : UIPanelBase
    {
        [UnityEngine.SerializeField] private CharacterTableBox _view;

        public void SetData(List<CharacterEntity> dataList)
        {
            // Init runs once, and later calls only push new data.
            if (!_view.IsInited)
            {
                _view.Init(new[] { "CharacterFilter_TargetChanged" });
            }
            _view.UpdateData(dataList, true);
        }

        private void OnClickClose()
        {
            ClosePanel();
        }
    }
}
