/*
 * Live gift message with gift name, count and an integer price.
 */
namespace ProjectSchoolNs.LiveNs
{
    public interface ILiveGift : ILiveMessage
    {
        string GiftName { get; }
        int GiftNumber { get; }
        int Price { get; }
    }
}
