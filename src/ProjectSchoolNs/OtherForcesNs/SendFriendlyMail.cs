/*
 * Game event that adds a mail from a configured friendly school to the mail module.
 */
using FrameworkNs;
using ProjectSchoolNs.SchoolNs;

namespace ProjectSchoolNs.OtherForcesNs
{
    public class SendFriendlyMail : GameEvent
    {
        [FriendlySchoolSelector]
        public long FriendlyId;
        public I18nText ContentText;
        public override void Invoke()
        {
            // Does nothing if the friendly school id is not in the module's dictionary.
            if (!Module<OtherForcesModule>.Instance.friendlySchoolDic.TryGetValue(FriendlyId, out var friendlySchoolInstance)) return;
            // The module fills in the title from the school instance; the content comes from the
            // localized text.
            FriendlySchoolMail friendlySchoolMail = new FriendlySchoolMail(0, friendlySchoolInstance.config.Id);
            Module<OtherForcesModule>.Instance.FillMailTitle(friendlySchoolInstance, friendlySchoolMail);
            friendlySchoolMail.Content = ContentText.GetText();
            Module<MailNs.MailModule>.Instance.AddMail(friendlySchoolMail);
        }
    }
}
