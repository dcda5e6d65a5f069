/*
 * Float property base whose update runs the base hook and then three abstract steps in a fixed
 * order: value, satisfaction and behaviour.
 */
using System;

namespace ProjectSchoolNs.CharacterNs
{
    [Serializable]
    public abstract class CommonCharacterProperty_Float : CharacterCustomProperty_Float
    {
        protected override void OnUpdate(float deltaTime)
        {
            base.OnUpdate(deltaTime);
            UpdateValue(deltaTime);
            UpdateSatisfaction(deltaTime);
            UpdateBehaviour(deltaTime);
        }

        protected abstract void UpdateValue(float deltaTime);
        protected abstract void UpdateSatisfaction(float deltaTime);
        protected abstract void UpdateBehaviour(float deltaTime);
    }
}
