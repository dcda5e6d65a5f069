/*
 * Opens a talk panel over a character and shuts it down again. SetData makes the character stand
 * and look at the player-controlled character and fills root with option buttons. It then shows a
 * following speech balloon, opens the panel and switches third-person talk mode on. Without a
 * SpecialStatus the character gets a random default line and one encourage button. With a
 * SpecialStatus, its own text and configured buttons are used. A leave button is added in both
 * cases. ClosePanel reverses all of this and is reached from every button and from OnDisable, so
 * its isOpen guard keeps the teardown to a single run.
 */
using FrameworkNs;
using Zennerix;
using Zennerix.CharacterSystem;
using ProjectSchoolNs.CharacterNs.BehaviourNs;
using ProjectSchoolNs.UINs;
using UnityEngine;
using CharacterModule = ProjectSchoolNs.CharacterNs.CharacterModule;
using ProjectSchoolNs.CharacterNs;


namespace ProjectSchoolNs
{
    public class CharacterTalkTitle : UIPanelBase,I_FollowableTarget
    {
        public Transform root;
        public CharacterEntity currentCharacter;
        public CutSceneBalloon balloon;
        private new CharacterBehaviourInstance tempBehaviour;
        public  void SetData(CharacterEntity current)
        {
            currentCharacter = current;
            // The returned instance is kept so ClosePanel can remove exactly this behaviour group
            // again. The memory link passes the controlled character under the name "Target".
            tempBehaviour =  currentCharacter.AddBehaviourGroupByName("站住看向某人",new CharacterBehaviour.MemoryLink[]{new CharacterBehaviour.MemoryLink(Module<ThirdPersonMode>.Instance.Controller.controlCharacter,"Target")},-1,9999);
            // Clears buttons left over from an earlier SetData before new ones are added.
            Helpers.DestroyAllChild(root);
            string characetrSpeakText ;
            if (currentCharacter.SpecialStatus==null)
            {
                characetrSpeakText=Module<CharacterModule>.Instance.GetConfig<CharacterModuleConfig>().GetRandomDefaultRespectsText(currentCharacter);
                CharacterBehaviour.CharacterButtonConfig characterButton = new CharacterBehaviour.CharacterButtonConfig();
                characterButton.OverrideText = Framework.I18nMgr.GetText("鼓励");                        
                characterButton.buttonIcon="I_icon_itemSpecial_00";
                // The config's OnClick closes the panel and then speaks a thank-you line, and the
                // button listener below also calls ClosePanel. The second call finds isOpen false
                // and returns.
                characterButton.OnClick = ClosePanel;
                characterButton.OnClick+=()=>
                {
                    Talk(Framework.I18nMgr.GetText("谢谢！"));
                };        
                
                CommonButton tempButton = ObjectTable.GetUIDataInstanceComponment<CommonButton>("SocialSelection");
                tempButton.SetData(characterButton);
                tempButton.button.onClick.AddListener(ClosePanel);
                tempButton.transform.SetParent(root);

            }
            else
            {
                // A SpecialStatus with null ButtonsConfig still gets its text but no buttons of
                // its own, so only the leave button remains.
                characetrSpeakText=currentCharacter.SpecialStatus.textCmoounicateData;
                if(currentCharacter.SpecialStatus.ButtonsConfig!=null)
                {
                    foreach (var item in currentCharacter.SpecialStatus.ButtonsConfig)
                    {
                        CommonButton tempButton = ObjectTable.GetUIDataInstanceComponment<CommonButton>("SocialSelection");
                        tempButton.SetData(item);                        
                        tempButton.button.onClick.AddListener(ClosePanel);
                        tempButton.transform.SetParent(root);
                    }
                }

            }

            // The leave button is always added last, after the default or status buttons.
            CharacterBehaviour.CharacterButtonConfig closeTalkConfig = new CharacterBehaviour.CharacterButtonConfig();
                closeTalkConfig.OverrideText = Framework.I18nMgr.GetText("离开");                        
                closeTalkConfig.buttonIcon="I_btn_Close_big";
                closeTalkConfig.OnClick = ClosePanel;


            CommonButton closeTalkButton = ObjectTable.GetUIDataInstanceComponment<CommonButton>("SocialSelection");
                closeTalkButton.SetData(closeTalkConfig);                        
                closeTalkButton.button.onClick.AddListener(ClosePanel);
                closeTalkButton.transform.SetParent(root);

            // The balloon is shown before OpenPanel.
            Talk(characetrSpeakText);

            OpenPanel();
            Module<ThirdPersonMode>.Instance.IsTalkMode = true;
        }
        /// <summary>
        /// The balloon follows this panel as its target, with Data2 carrying the character id as a
        /// string. It stays for 999 and is not destroyed on hide, so the same balloon can be set
        /// again.
        /// </summary>
        private void Talk(string data)
        {
            BalloonParameter buttonInfo = new BalloonParameter();
            buttonInfo.Data1 = data;
            buttonInfo.Data2 = currentCharacter.Id.ToString();
            buttonInfo.Target = this;
            buttonInfo.Key = "SocialSelection";
            buttonInfo.Follow = true;
            buttonInfo.StayTime = 999;
            balloon.destoryOnHide = false;
            balloon.SetData(buttonInfo);
        }

        void Update()
        {
            if (currentCharacter != null)
            {
                // Keeps the panel pinned to the screen position of a point 1.3 units above the
                // character each frame.
                transform.position = PixelPerfactHelper.WorldPosToRealScreenPos(currentCharacter.Position + Vector3.up * 1.3f);
            }
        }

        public override void ClosePanel()
        {
            // Returning when already closed makes repeated calls, from buttons and OnDisable,
            // harmless.
            if (!isOpen)
            {
                return;
            }
            Helpers.DestroyAllChild(root);
            base.ClosePanel();
            Module<ThirdPersonMode>.Instance.Controller.EndTalkMode();
            // Removes the behaviour instance created in SetData, which releases the character from
            // standing and looking.
            currentCharacter.RemoveBehaviour(tempBehaviour);
            Module<ThirdPersonMode>.Instance.IsTalkMode = false;
        }

        private void OnDisable()
        {
            ClosePanel();
        }

        /// <summary>
        /// Supplies the character's world position for the follow target that Talk hands to the
        /// balloon.
        /// </summary>
        public Vector3 GetPosition()
        {
            return currentCharacter.Position;
        }
    }

}
