/*
 * Two effect contracts marked for I18n text and applied to followable targets: one acts on a
 * single target and the other on a pair, and each can also be invoked together with a game item
 * instance.
 */
using ProjectSchoolNs;

namespace Zennerix.GameItemSystem
{
#nullable enable

    [I18nText(true)]
    public interface FollowableEventEffect
    {
        void Invoke(I_FollowableTarget target);
        void InvokeFromItem(I_FollowableTarget target, GameItemInstance useItem);
    }

    [I18nText(true)]
    public interface FollowableLinkEventEffect
    {
        void Invoke(I_FollowableTarget target1, I_FollowableTarget target2);
        void InvokeFromItem(I_FollowableTarget target1, I_FollowableTarget target2, GameItemInstance useItem);
    }

}
