/*
 * A reminder entry for one friendly-school mail: SetData stores the mail, Check plays the
 * configured sound once, the tip shows the sending school's name, and a click opens the mail.
 * GetTipsData and OnClick both read the stored mail, so SetData must be called first.
 */
using FrameworkNs;
using FMODUnity;
using ProjectSchoolNs.AudioNs;
using ProjectSchoolNs.OtherForcesNs;
using UnityEngine;

namespace ProjectSchoolNs.UINs
{
    public class FriendlySchoolMailReminder : ReminderNs.ReminderUIBase
    {
        private OtherForcesNs.FriendlySchoolMail friendlySchoolMail;

        public UnityExtensions.Tween.TweenPlayer Tween;

        [FMODUnity.EventRef]
        public string audio;

        public void DestoryThis()
        {
            // Unity's bool conversion is false for an object that is already destroyed, so a
            // second call does nothing.
            if ((bool)this)
            {
                UnityEngine.Object.Destroy(base.gameObject);
            }
        }

        public override void DestoryTipsData(UnityEngine.GameObject destoryObject)
        {
            GameObject.Destroy(destoryObject);
        }

        public void SetData(OtherForcesNs.FriendlySchoolMail friendlySchoolMail)
        {
            this.friendlySchoolMail = friendlySchoolMail;
        }

        public override GameObject GetTipsData()
        {
            if (Module<OtherForcesNs.OtherForcesModule>.Instance.friendlySchoolDic.TryGetValue(friendlySchoolMail.FriendlySchoolId, out var value))
            {
                return TipsUtility.GetTextTips(value.config.GetforceName);
            }
            // No tip is built when the mail's school is not in the dictionary.
            return null;
        }

        public override void Check()
        {
            FrameworkNs.Singleton<AudioManager>.Instance.PlayOneShot(audio);
        }

        public override void OnClick()
        {
            friendlySchoolMail.ShowFriendlySchoolMail();
        }
    }
}
