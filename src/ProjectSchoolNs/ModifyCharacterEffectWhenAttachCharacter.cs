/*
 * Declares a game item behaviour type with no members of its own, so it acts exactly as the
 * GameItemBehaviour base.
 */
using FrameworkNs;
using FrameworkNs.PoolNs;
using FrameworkNs.UtilitiesNs;
using Zennerix;
using Zennerix.CharacterSystem;
using Zennerix.MissionSystem;
using ProjectSchoolNs.CharacterNs;
using Sirenix.Utilities;
using UnityEngine;
using UnityEngine.Jobs;
using Zennerix.GameItemSystem;
using ProjectSchoolNs.WorldNs;

namespace ProjectSchoolNs
{
    public class ModifyCharacterEffectWhenAttachCharacter : GameItemBehaviour
    {
    }
}
