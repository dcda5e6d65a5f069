/*
 * Puts a petition on one character. The target is picked by GUID, by condition or from the input
 * port; it is optionally given a blocking behaviour group and marked with a clickable balloon,
 * plus an optional soft message box. Clicking the balloon fires onEventTrigger. The balloon's
 * destruction or a force close starts a timer of Duration seconds that fires onTimeOut unless the
 * petition was handled first. The chosen character is kept in current and served on the
 * OutFindCharacter port, and the balloon is kept so that releasing the node can destroy it.
 */
using FMODUnity;
using FrameworkNs;
using Zennerix.CharacterSystem;
using ProjectSchoolNs;
using ProjectSchoolNs.AssetNs;
using ProjectSchoolNs.CharacterNs;
using ProjectSchoolNs.CharacterNs.BehaviourNs;
using ProjectSchoolNs.UINs;
using UnityEngine;
using XNode;

namespace Zennerix.MissionSystem
{
    [Node.NodeWidth(400)]
    public class AddSecificCharacterBehaviourPetitionNode : MissionActionNode
    {
        //增加一个请愿节点，要運行時加入，要有一個角色參數和行爲
        public enum CharacterType
        {
            SpcificCharacter,
            Condition,
            input
        }

        public CharacterType targetType = CharacterType.SpcificCharacter;
        public bool inputCharacter;


        [SpecifiedCharacterSelecter]
        public string NPCGUID;//NPCGUID
        public ConditionSelecter condition;

        public CharacterBehaviour.CharacterBehaviourGroupV2 Blockbehaviour;
        public float Duration;
        [SpriteAsset(30f, 30f)]
        public string icon;
        [UIPrefabAsset(typeof(MessageBalloon), null, false)]
        public string BalloonTemplete;
        [FMODUnity.EventRef]
        public string UIAudioKey = "event:/UI/Main/ExMark";
        public bool focusToCharacter;
        public int focuszoon = 1;
        public float focusLerpTime;
        public CharacterEntity current;
        public BalloonBaseComponent balloon;

        //输出口
        public bool OutFindCharacter;

        public MissionActionLink onEventTrigger;
        public MissionActionLink onTimeOut;
        public MissionActionLink onBehaviourChange;
        public MissionActionLink noCharacter;
        public MissionActionLink forceClose;
        public bool ExcuateOnForceClose;
        public bool closeIfBehaviourChange;

        //柔性沟通
        public bool softMessBox;

        /// <summary>
        /// Set by Excuate and never cleared here, so after one handling no later timer fires
        /// onTimeOut.
        /// </summary>
        bool isExcuate = false;

        /// <summary>
        /// The OutFindCharacter port returns whatever current holds, normally the character chosen
        /// by the last OnAction.
        /// </summary>
        protected override object OnGetValue(NodePort port)
        {
            if (port.fieldName == nameof(OutFindCharacter))
            {
                return current;
            }

            return base.OnGetValue(port);
        }

        /// <summary>
        /// onEventTrigger fires before the behaviour is removed and the timer scheduled; TimeOut
        /// reads isExcuate only when it runs.
        /// </summary>
        public void Excuate()
        {
            TryActionConnectNode("onEventTrigger"); //因为触发而中断
            RemoveCharacterPetition();
            isExcuate = true;
        }

        /// <summary>
        /// Removes the blocking behaviour by Id when both the character and the group exist, then
        /// schedules TimeOut after Duration. Each call schedules another timer, and this runs on
        /// balloon destruction as well as from Excuate and force close.
        /// </summary>
        public void RemoveCharacterPetition()
        {
            if (current != null && Blockbehaviour != null)
            {
                current.RemoveBehaviourById(Blockbehaviour.Id);
            }
            SingletonMonoBehaviour<TaskRunner>.Instance.RunDelayTask(
            Duration, false, TimeOut);//时限
        }

        private void TimeOut()
        {
            if (!isExcuate) //还有请愿闭包存在
            {
                //超时没有处理，触发逾期连接点
                TryActionConnectNode("onTimeOut");
            }
        }
        protected override void OnAction(string portName, ref NodeStateType state)
        {
            // The forceClose input either handles the petition as if it were clicked (which also
            // fires onEventTrigger) or only removes it. It then passes on through the forceClose
            // output and skips target selection.
            if (portName == "forceClose")
            {
                if (ExcuateOnForceClose)
                {
                    Excuate();
                }
                else
                {
                    RemoveCharacterPetition();
                }
                TryActionConnectNode("forceClose");
                return;
            }
            CharacterEntity characterEntity = null;
            switch (targetType)
            {
                case CharacterType.SpcificCharacter:
                    characterEntity = Module<CharacterModule>.Instance.SpecifiedCharacterSubModule.CharacterEntityList[NPCGUID];
                    break;
                case CharacterType.input:
                    characterEntity = GetInputValue<CharacterEntity>($"{nameof(inputCharacter)}");
                    break;
                // Condition picks the first character in characterList whose condition passes;
                // with no condition set, none pass and the node goes to noCharacter.
                case CharacterType.Condition:
                    foreach (var item in Module<CharacterModule>.Instance.characterList)
                    {
                        if (condition.Condition?.CheckCondition(item).Item1 ?? false)
                        {
                            characterEntity = item;
                            break;
                        }
                    }
                    break;
            }
            if (characterEntity != null)
            {
                current = characterEntity;
                CharacterBehaviourInstance inst = null;
                if (current != null)
                {
                    // Without a Blockbehaviour, the character's current behaviour is watched
                    // instead, so closeIfBehaviourChange reacts to that behaviour ending.
                    if (Blockbehaviour != null)
                    {
                        inst = characterEntity.AddBehaviourGroup(Blockbehaviour);
                    }
                    else
                    {
                        inst = current.currentBehaviour;
                    }
                }
                // When the watched behaviour finishes, the balloon is destroyed and cleared before
                // onBehaviourChange fires.
                if (closeIfBehaviourChange && inst != null)
                {
                    inst.OnBehaviourFinish += () =>
                    {
                        balloon?.DestroyBalloon();
                        balloon = null;
                        Activate("onBehaviourChange");
                    };
                }
                AddPetitionBalloon(current);
                if (focusToCharacter)
                {
                    characterEntity.FocusWithTime(focusLerpTime);
                }
            }
            else
            {
                // No target found: no balloon is made and only noCharacter fires.
                Activate("noCharacter");
            }
        }

        /// <summary>
        /// Releasing the node destroys a balloon that is still showing and drops the reference.
        /// </summary>
        protected override void OnReleaseNode()
        {
            base.OnReleaseNode();
            if (balloon != null)
            {
                balloon.DestroyBalloon();
                balloon = null;
            }
        }


        private void AddPetitionBalloon(CharacterEntity target)
        {
            //发送气泡
            var templeteGuid = "MessageBalloon";
            // The default MessageBalloon template is used unless BalloonTemplete is set; the
            // balloon lasts Duration and plays UIAudioKey.
            if (!string.IsNullOrEmpty(BalloonTemplete))
            {
                templeteGuid = BalloonTemplete;
            }
            BalloonParameter parameter = new BalloonParameter(target, Duration, templeteGuid);
            parameter.UseUnscaleMode = false;
            parameter.Data1 = icon; //图片
            parameter.Audio = UIAudioKey;
            balloon = Module<UIBalloonSystem>.Instance.CreateUIBalloon(parameter);
            // A click handles the petition; destruction, by timeout or otherwise, only removes it
            // and starts the timer.
            balloon.OnClick += Excuate;
            balloon.OnDestory += RemoveCharacterPetition;



            //弹窗
            //与请愿者交谈
            if (softMessBox)
            {
                var des = Framework.I18nMgr.GetText("key请愿soft弹窗", "校长！校长！我有话要说！\n（有人正在发起了一些诉求）");
                CommonMessageBox.NewSoftMessageBoxV2(target.CharacterInfo.CharacterName, des, target.CharacterInfo.Icon,
                    (() =>
                    {
                        target.Focus(0.1f);
                        UI_Main.Instance.PopAllStates();
                    })
                    , null
                    , 6
                    , true);
            }
        }
    }
}
