/*
 * Callback signature taking one Mail.
 */
namespace ProjectSchoolNs.MailNs
{
    public delegate void MailEvent(Mail mail);
}
