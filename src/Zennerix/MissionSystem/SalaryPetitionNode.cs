/*
 * Mission action that presents a staff member's pay-rise request and resolves it by the player's
 * choice. OnAction reads the character from inputChatacter. If the character has a Salary custom
 * property and a Staff job, it opens a box whose wording depends on petitionNum and that shows
 * current and expected daily pay. Approve and refuse buttons lead to ApplySalaryPetition and
 * RefuseSalaryPetition, and each of those opens a follow-up box whose confirm button fires the
 * close link. Without the property or a Staff job, close fires at once.
 */
using Zennerix.CharacterSystem;
using ProjectSchoolNs.CharacterNs;
using ProjectSchoolNs.UINs;
using FrameworkNs;
using ProjectSchoolNs;

namespace Zennerix.MissionSystem
{
    public class SalaryPetitionNode : MissionActionNode
    {
        public bool inputChatacter;
        public MissionActionLink close;
        protected override void OnAction(string portName, ref NodeStateType state)
        {
            var curCharacter = GetInputValue<CharacterEntity>("inputChatacter");
            if (curCharacter.TryGetCharacterCustomProperty<SalaryProperty>(CharacterCustomPropertyType.Salary, out var property))
            {
                var staff = curCharacter.Job as Staff;
                if (staff != null)
                {
                    var title = Framework.I18nMgr.GetText("ca657f6381b840e5947804688f5b4e01", "加薪");
                    string message = "";
                    // petitionNum counts requests: 1 and 2 pick the first two messages, and any
                    // other value picks the final one, which pairs with the refusal branch that
                    // drops the staff member.
                    if (property.petitionNum == 1)
                    {
                        message = Framework.I18nMgr.GetText("8af35d0d1a284be581789c0d24f5127b", "[PresidentCall]，我觉得薪水太低了，和我现在的能力不匹配，希望你能给我加薪。");
                    }
                    else if (property.petitionNum == 2)
                    {
                        message = Framework.I18nMgr.GetText("2345ad18f06f4e60b4065a3ae2b0d00e", "[PresidentCall]，我还是觉得薪水太低了，希望你能给我加薪。");
                    }
                    else
                    {
                        message = Framework.I18nMgr.GetText("2486218c809147d9b76609baafe3927e", "[PresidentCall]，这是我最后一次提出加薪申请，如果再不批准，我就辞职。");
                    }
                    // The button lambdas capture curCharacter and property, so the choice acts on
                    // these same objects whenever the box is answered.
                    CommonButton.CommonButtonConfig[] configArray = new CommonButton.CommonButtonConfig[]
                    {
                        CommonButton.NewConfigPositive(Framework.I18nMgr.GetText("eaf2882c765a4fb1b408d0fb91d1062e", "批准"), () => ApplySalaryPetition(curCharacter, property)),
                        CommonButton.NewConfigNegative(Framework.I18nMgr.GetText("拒绝"), () => RefuseSalaryPetition(curCharacter, property))
                    };
                    var currentSalaryText = "<color=#1C7832>" + staff.Salary + "</color>/" + Framework.I18nMgr.GetText("天");
                    var targetSalaryText = "<color=#1C7832>" + staff.expectSalary + "</color>/" + Framework.I18nMgr.GetText("天");
                    // Appends a line with the current and expected daily salary, each number
                    // wrapped in green colour tags.
                    message += "\n\r<style=Emoji>7</style>" + Framework.I18nMgr.GetText("日薪") + " " + currentSalaryText + " → " + targetSalaryText;
                    // The message, including the bracketed [PresidentCall] tag, goes through
                    // TextUtility.TextProcess with the mission's property store before it is
                    // shown.
                    CommonMessageBox.NewBox(title, TextUtility.TextProcess(message, CurrentMission.porperty), curCharacter.CharacterInfo.Icon, configArray, false, null, "CommonMessageBox2", true, true, 0f);
                    // Returning here leaves close unfired; it fires only from the follow-up box's
                    // confirm button.
                    return;
                }
            }

            TryActionConnectNode("close");
        }

        /// <summary>
        /// Approval resets petitionNum to 1, so a later request starts again from the first
        /// message, and regenerates the staff salary through GenInitialSalary with a factor of 1.
        /// </summary>
        void ApplySalaryPetition(CharacterEntity curCharacter, SalaryProperty property)
        {
            property.petitionNum = 1;
            property.SetValue(0);

            (curCharacter.Job as Staff).GenInitialSalary(1f, true);

            curCharacter.SetSatisfactionMdify(5428495766054890175L, 0f);
            property.SetValue(0);

            var title = Framework.I18nMgr.GetText("8f6460cb6cb14d7bab2d479a8b6a9a51", "批准加薪");
            var message = Framework.I18nMgr.GetText("422d0fad6fe545e68d776542242bd17c", "非常感谢你的赏识，我会继续努力工作！");

            CommonButton.CommonButtonConfig[] configArray = new CommonButton.CommonButtonConfig[]
            {
                CommonButton.NewConfirmConfig(() => TryActionConnectNode("close")),
            };
            CommonMessageBox.NewBox(title, message, curCharacter.CharacterInfo.Icon, configArray, false, null, "CommonMessageBox2", true, true, 0f);
        }
    
        /// <summary>
        /// Refusals escalate by petitionNum: the first applies a satisfaction modifier with 0.3,
        /// the second applies the same modifier with 0.8, and any other count drops the staff
        /// member through DropOutStaff.
        /// </summary>
        void RefuseSalaryPetition(CharacterEntity curCharacter, SalaryProperty property)
        {
            string title = "";
            string message = "";
            if (property.petitionNum == 1)
            {
                curCharacter.SetSatisfactionMdify(5301488961056144329L, 0.3f);
                title = Framework.I18nMgr.GetText("41a6c7f686e54013bfc2d39a44b0e33e", "拒绝加薪");
                message = Framework.I18nMgr.GetText("11dd0d0367cd41f98dfca8a20fd1b4be", "好吧，想必你有自己的考量。");
            }
            else if (property.petitionNum == 2)
            {
                curCharacter.SetSatisfactionMdify(5301488961056144329L, 0.8f);
                title = Framework.I18nMgr.GetText("d71507a9967b411d8ec4cc90950ce408", "再次拒绝加薪");
                message = Framework.I18nMgr.GetText("3d6ea139dcd64277a4044b86b31fb867", "好吧，我觉得学校并不重视我。");
            }
            else
            {
                title = Framework.I18nMgr.GetText("18f43cf48d364d468bf643a86768becf", "辞职");
                message = Framework.I18nMgr.GetText("d183a70e75d84388b8d05b459c201615", "学校对我完全不重视，这么简单的要求都无法满足，我选择辞职，不必挽留。");

                Module<CharacterModule>.Instance.StaffSubModule.DropOutStaff(curCharacter);
            }

            // Runs in every branch, so 1 becomes 2 and 2 becomes 3, moving the next request and
            // refusal one step further.
            property.petitionNum++;

            CommonButton.CommonButtonConfig[] configArray = new CommonButton.CommonButtonConfig[]
            {
                CommonButton.NewConfirmConfig(() => TryActionConnectNode("close")),
            };
            CommonMessageBox.NewBox(title, message, curCharacter.CharacterInfo.Icon, configArray, false, null, "CommonMessageBox2", true, true, 0f);
        }
    }
}
