/*
 * Sub-panel that Init binds to an owning IDataEditPanel, with the same data, reset and confirm
 * calls as its owner.
 */
namespace ProjectSchoolNs.UINs.DataEditNs
{
    public interface IDataEditSubPanel
    {
        void Init(IDataEditPanel owner);

        void SetObjectData(object data);
        void ResetEdit();
        bool CanConfirm();
        void Confirm();
    }
}
