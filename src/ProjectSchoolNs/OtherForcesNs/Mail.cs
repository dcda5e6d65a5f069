/*
 * Mail sent on behalf of a friendly school, carrying the school's Id, a key, and optional source
 * and school references. ShowFriendlySchoolMail opens a message box whose callback runs
 * onAfterRead, fills the box from this mail, then removes the mail from the mail module.
 */
using ProjectSchoolNs.MailNs;
using ProjectSchoolNs.OtherForcesNs;
using ProjectSchoolNs.UINs;
using ProjectSchoolNs.WorldNs;
using UnityEngine;
using UnityEngine.UI;

namespace ProjectSchoolNs.OtherForcesNs
{
    /// <summary>
    /// ćŻĺŚäżĄçąťçϚ
    /// </summary>
    public abstract class FriendlySchoolMailBase : Mail
    {
        public long FriendlySchoolId;

        protected FriendlySchoolMailBase(long id, long friendlySchoolId) : base(id)
        {
            this.FriendlySchoolId = friendlySchoolId;
        }
    }

    /// <summary>
    /// ćŻĺŚäżĄä¸ťçąť
    /// </summary>
    public class FriendlySchoolMail : FriendlySchoolMailBase
    {
        public string key;

        public StudentSourceInstance studentSource;

        public FriendlySchoolInstance school;

        public System.Action onAfterRead;

        public FriendlySchoolMail(long id, long friendlySchoolId) : base(id, friendlySchoolId)
        {
        }

        public void ShowFriendlySchoolMail()
        {
            var temp = CommonMessageBox.NewBox(null, null, (Sprite)null, null, true, () =>
            {
                onAfterRead?.Invoke();
            }, "OtherSchoolMessageBox",true,true,10f) as FriendlySchoolMailMessage;
            // SetData is skipped if the box isn't a FriendlySchoolMailMessage.
            temp?.SetData(this);

            // The mail is removed as soon as it is shown, not after it is read.
            FrameworkNs.Module<MailNs.MailModule>.Instance.RemoveMail(this);
        }
    }
}
