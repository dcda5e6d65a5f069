/*
 * Two position event effects that spawn a character where the event happens. One adds a masses
 * character built from a MassesConfig. The other generates a cat from the cat sub-module's config
 * and registers it as a character instance. Both then wake the entity, move it to the given
 * position, show it, and keep it in tempCharacter, which is excluded from serialization.
 */
using FrameworkNs;
using Zennerix.MissionSystem;
using ProjectSchoolNs.CharacterNs;
using ProjectSchoolNs.CharacterNs.MassesNs;
using System;
using System.Collections.Generic;
using UnityEngine;

namespace Zennerix.CharacterSystem
{
    public class GenMassesCharacter : PositionEventEffect
    {
        [NonSerialized]
        public CharacterEntity tempCharacter;
        public MassesConfig config;

        public override string getEventMessage()
        {
            return ToString();
        }

        public override string getEventIcon
        {
            get
            {
                return "DefaultEventIcon";
            }
        }

        public override void Invoke(Vector3 position, float range)
        {
            // Asks the masses sub-module for exactly one character at the origin and takes index
            // 0; the real position is applied only after WakeUp.
            List<CharacterEntity> characters = Module<CharacterModule>.Instance.MassesSubModule.AddMassesCharacter(1, config, default(Vector3));
            CharacterEntity character = characters[0];
            character.WakeUp(false);
            character.SetPosition(position);
            character.SetVisable(true);
            tempCharacter = character;
        }
    }

    public class GenCatCharacter : PositionEventEffect
    {
        [NonSerialized]
        public CharacterEntity tempCharacter;
        public bool useType;
        public CatTypePart type;

        public override string getEventMessage()
        {
            return ToString();
        }

        public override string getEventIcon
        {
            get
            {
                return "DefaultEventIcon";
            }
        }

        public override void Invoke(Vector3 position, float range)
        {
            // Cat data is generated from type first and only then turned into a live entity by the
            // character module.
            var cat = Module<CharacterModule>.Instance.CatSubModule.config.GenerateCat(type);
            CharacterEntity entity = Module<CharacterModule>.Instance.AddCharacterInstance(cat);
            entity.WakeUp(false);
            entity.SetPosition(position);
            entity.SetVisable(true);
            tempCharacter = entity;
        }
    }
}
