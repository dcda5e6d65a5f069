/*
 * Text an effect node shows in option descriptions; GetTextWithSprite defaults to GetText.
 */
namespace Zennerix.MissionSystem
{
    internal interface I_EffectNode
    {
        string GetText();

        public string GetTextWithSprite()
        {
            return GetText();
        }
    }
}
