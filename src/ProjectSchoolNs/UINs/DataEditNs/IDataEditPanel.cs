/*
 * Edit panel that takes untyped data and offers reset, a confirm check, commit and a recheck.
 */
namespace ProjectSchoolNs.UINs.DataEditNs
{
    public interface IDataEditPanel
    {
        void SetData(object data);
        void ResetEdit();
        bool CanConfirm();
        void Confirm();
        
        void UpdateCanConfirm();
    }
}
