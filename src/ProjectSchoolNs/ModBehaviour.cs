/*
 * GameItemBehaviour is a base for behaviours on a game item, holding the item reference and
 * lifecycle hooks with empty defaults. GameItemAudioBehaviour uses those hooks to start an FMOD
 * event at the item's position when it becomes visible or attached. It stops and releases that
 * event when the item is hidden or destroyed.
 */
using System;
using UnityEngine;

namespace ProjectSchoolNs
{
    public abstract class GameItemBehaviour
    {
        [NonSerialized]
        public ProjectSchoolNs.GameItemInstance item;

        public virtual void Init(ProjectSchoolNs.GameItemInstance item)
        {
            this.item = item;
        }

        public virtual void OnDestory() { }

        public virtual void OnVisable() { }

        public virtual void OnUnVisable() { }

        public virtual void OnAttach(I_FollowableTarget target) { }

        public virtual void OnDettach() { }

        public virtual void OnPutOnBag() { }
    }

    [Serializable]
    public class GameItemAudioBehaviour : GameItemBehaviour
    {
        [FMODUnity.EventRef]
        [SerializeField]
        private string eventName;

        [FMODUnity.ParamRef]
        [SerializeField]
        private string parameterName;
        [SerializeField]
        private float startValue;
        [SerializeField]
        private float endValue;

        [NonSerialized]
        private FMOD.Studio.EventInstance eventInstance;

        public override void OnVisable()
        {
            base.OnVisable();
            PlayAudio();
        }

        private void PlayAudio()
        {
            // No sound starts while the item is within one unit of the world origin.
            if ((item.position - Vector3.zero).magnitude <= 1)
            {
                return;
            }
            // OnVisable and OnAttach both come here; an existing handle keeps a second instance
            // from starting.
            if (eventInstance.hasHandle())
            {
                return;
            }

            eventInstance = FMODUnity.RuntimeManager.CreateInstance(eventName);
            if (!eventInstance.isValid())
            {
                return;
            }
            // The 3D position is set once at start, and the event does not follow later moves.
            eventInstance.set3DAttributes(FMODUnity.RuntimeUtils.To3DAttributes(item.position));
            eventInstance.start();
            if (!string.IsNullOrEmpty(parameterName))
            {
                // The parameter is set only after start, and only when a name is configured.
                eventInstance.setParameterByName(parameterName, startValue);
            }
        }

        public override void OnAttach(I_FollowableTarget target)
        {
            base.OnAttach(target);
            PlayAudio();
        }

        public override void OnUnVisable()
        {
            base.OnUnVisable();
            StopAudio();
        }

        private void StopAudio()
        {
            if (!eventInstance.hasHandle())
            {
                return;
            }

            eventInstance.stop(FMOD.Studio.STOP_MODE.ALLOWFADEOUT);
            eventInstance.release();
            // Replacing the struct clears the handle, so the next PlayAudio creates a fresh
            // instance.
            eventInstance = new FMOD.Studio.EventInstance();
        }

        public override void OnDestory()
        {
            base.OnDestory();
            StopAudio();
        }

    }
}
