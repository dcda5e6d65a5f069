/*
 * Panel for third-person mode that holds references to the target marker, talk title and property
 * widget. Its escape button exits the mode through the ThirdPersonMode module, and its bag helpers
 * set that module's IsBagMode flag.
 */
using FrameworkNs;
using ProjectSchoolNs.UINs;
using UnityEngine;
using UnityEngine.UI;
using Zennerix;
using ProjectSchoolNs.WorldNs;
using ProjectSchoolNs.CameraNs;
using UnityEngine.EventSystems;


namespace ProjectSchoolNs
{
    public class ThirdPersonUI : UIPanelBase
    {
        public SelectTargetGui targetMark;
        public CharacterTalkTitle CharacterTalkTitle;
        public CharacterCustomPorpertyWidget porperty;

        public Button escButton;


        protected override void Start()
        {
            base.Start();
            // The listener is added after base.Start, and ExitMode forwards the click to the mode
            // module.
            escButton.onClick.AddListener(ExitMode);
        }

        void ExitMode()
        {
            Module<ThirdPersonMode>.Instance.ExitMode();
        }

        private void OpenBag()
        {
            Module<ThirdPersonMode>.Instance.IsBagMode = true;
        }

        private void OnBagClose()
        {
            Module<ThirdPersonMode>.Instance.IsBagMode = false;
        }


        public override void OpenPanel()
        {
            base.OpenPanel();
        }

        public override void ClosePanel()
        {
            base.ClosePanel();
        }

  
    }
}
