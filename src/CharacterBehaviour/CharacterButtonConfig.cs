/*
 * A button config whose click, after the base click, applies each non-null character event effect
 * to currentCharacter.
 */
namespace CharacterBehaviour
{
    using FrameworkNs;
    using FrameworkNs.UtilitiesNs;
    using Zennerix.CharacterSystem;
	using Zennerix.MissionSystem;
	using ProjectSchoolNs;
	using ProjectSchoolNs.CharacterNs;
	using ProjectSchoolNs.CharacterNs.BehaviourNs;
	using UnityEngine;
	using XNode;

	public class CharacterButtonConfig : CommonButton.CommonButtonConfig
    {
        public CharacterEntity currentCharacter;

		public CharacterEventEffect[] effects;

		public override void Click()
		{
			base.Click();
			// With a null effects array, the click does only the base work.
			if(this.effects!=null)
			{
				foreach(CharacterEventEffect effect in this.effects)
				{
					if(effect!=null)
					effect.Invoke(this.currentCharacter);
				}
			}
		}
    }
}
