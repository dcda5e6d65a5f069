/*
 * Serializable CharacterStatus whose interface members read straight from public fields, so a
 * state is defined entirely by data. StartStatus records Time.time in StartTime, which together
 * with duration gives the point where the state runs out; EndStatus does nothing.
 */
using System;
using CharacterBehaviour;
using UnityEngine;
using Zennerix.CharacterSystem;

namespace ProjectSchoolNs.CharacterNs
{
    /// <summary>
    /// 只有表情和一句话的角色特殊状态（如调薪后的高兴/不满），没有按钮；
    /// Key 为空的状态视为没有状态
    /// </summary>
    [Serializable]
    public class SimpleCharacterState : CharacterStatus
    {
        public string Key;
        [I18nText]
        public string Text;
        public Emote Emote;
        public float Priority;
        /// <summary>
        /// 持续时间（秒），-1 为一直持续到被替换
        /// </summary>
        public float Duration = -1f;

        public Emote GetEmote => Emote;
        public string key => Key;
        public float priority => Priority;
        /// <summary>
        /// This is always null for this type.
        /// </summary>
        public CharacterButtonConfig[] ButtonsConfig => null;
        /// <summary>
        /// The owner is not serialized, so it is empty after deserialization until character is set
        /// again.
        /// </summary>
        [NonSerialized]
        private CharacterEntity owner;
        public CharacterEntity character { get => owner; set => owner = value; }
        /// <summary>
        /// Builds an I18nText from Key and Text on every read, so localization happens at call
        /// time.
        /// </summary>
        public string textCmoounicateData => new I18nText(Key, Text).GetText();
        public float duration => Duration;
        public float StartTime { get; set; }

        public void StartStatus()
        {
            StartTime = Time.time;
        }

        public void EndStatus()
        {
        }
    }
}
