/*
 * Scene controller for the main scene; its Awake only runs the base SceneControl Awake.
 */
using FrameworkNs;
using FrameworkNs.UINs;
using UnityEngine;

namespace ProjectSchoolNs.SceneControlNs
{
    public class MainSceneControl : SceneControl
    {
        protected override void Awake()
        {
            base.Awake();
        }
    }
}
