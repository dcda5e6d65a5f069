/*
 * Live chat message with text, a super-chat flag, a float price and a color hex string.
 */
namespace ProjectSchoolNs.LiveNs
{
    public interface ILiveChat : ILiveMessage
    {
        string Message { get; }
        bool IsSuperChat { get; }
        float Price { get;  }
        string ColorHex { get; }
    }
}
