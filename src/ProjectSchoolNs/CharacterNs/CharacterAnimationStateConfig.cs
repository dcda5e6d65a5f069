/*
 * ScriptableObject asset holding the list of animation-state elements, creatable from the editor's
 * DataTable/Character menu.
 */
using System.Collections.Generic;
using FrameworkNs.ConfigNs;
using UnityEngine;

namespace ProjectSchoolNs.CharacterNs
{
    [CreateAssetMenu(menuName = "DataTable/Character/CharacterAnimationStateConfig")]
    public class CharacterAnimationStateConfig : ScriptableObject, IConfig
    {
        public List<CharacterAnimationStateConfigElement> Elements;
    }
}
