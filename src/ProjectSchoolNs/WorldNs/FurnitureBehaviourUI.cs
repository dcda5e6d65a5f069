/*
 * Abstract base for UI info widgets bound to a FurnitureBehaviour; SetData only forwards to the
 * base.
 */
using FrameworkNs;
using ProjectSchoolNs.CharacterNs;
using UnityEngine;

namespace ProjectSchoolNs.WorldNs
{
    public abstract class FurnitureBehaviourUI : UIInfoWidget<FurnitureBehaviour>
    {
        public override void SetData(FurnitureBehaviour data)
        {
            base.SetData(data);
        }
    }
}
