/*
 * Central FMOD audio service. Init reads AudioConfig, resolves the master bus and four VCAs, binds
 * each VCA to an audio setting, and hooks a MonoProxy for focus and per-frame callbacks. Callers
 * either fire one-shots that FMOD frees itself, or use Play overloads that return an EventInstance
 * the caller owns and later hands to Stop. Every frame, each registered IAudioSource receives the
 * position of the first live FMOD listener. Dispose destroys the proxy and removes the settings
 * handlers that Init added.
 */
using FrameworkNs;
using FrameworkNs.ManagerNs;
using FrameworkNs.SettingNs;
using FrameworkNs.UtilitiesNs;

using System.Collections;
using System.Collections.Generic;

using UnityEngine;
using ProjectSchoolNs.SettingNs;
using FMOD.Studio;
using FMODUnity;

namespace ProjectSchoolNs.AudioNs
{
    public class AudioManager : Singleton<AudioManager>, IManager
    {
        private AudioConfig audioConfig;
        public AudioConfig AudioConfig => audioConfig;

        /// <summary>
        /// Master bus. It is muted on focus loss and used to stop every event at once.
        /// </summary>
        private FMOD.Studio.Bus bus;
        private FMOD.Studio.VCA allVCA;
        private FMOD.Studio.VCA musicVCA;
        private FMOD.Studio.VCA sfxVCA;
        private FMOD.Studio.VCA ambienceVCA;

        private MonoProxy monoProxy;

        /// <summary>
        /// Sources fed the listener position in OnUpdate. List.Add accepts duplicates, so a source
        /// registered twice is updated twice per frame.
        /// </summary>
        private List<IAudioSource> audioSources = new();

        void IManager.Dispose()
        {
            Dispose();
        }

        IEnumerator IManager.InitAsync()
        {
            Init();
            yield break;
        }

        private void Init()
        {
            audioConfig = Framework.ConfigMgr.GetConfig<AudioConfig>();

            // The lookups are wrapped so that a bad path only logs the exception. The handle that
            // failed and any later handles stay default, and the settings bindings below still
            // run.
            try
            {
                bus = RuntimeManager.GetBus(audioConfig.MasterBusPath);
                bus.setVolume(1f);
                // update() flushes the queued volume change to the studio system immediately,
                // before the VCAs are fetched.
                RuntimeManager.StudioSystem.update();
                allVCA = RuntimeManager.GetVCA(audioConfig.All_VCAPath);
                musicVCA = RuntimeManager.GetVCA(audioConfig.Music_VCAPath);
                sfxVCA = RuntimeManager.GetVCA(audioConfig.SFX_VCAPath);
                ambienceVCA = RuntimeManager.GetVCA(audioConfig.Ambience_VCAPath);
            }
            catch (System.Exception e)
            {
                Debug.LogException(e);
            }

            var audioSettings = Singleton<GameSettingManager>.Instance.GameSettings.AudioSettings;
            // Each call registers the handler and applies the current setting value right away, so
            // VCA volumes match the saved settings as soon as Init ends.
            audioSettings.MainVolume.AddModifyValueChangedCallbackAndInvokeOnce(OnMainVolumeChanged);
            audioSettings.MusicVolume.AddModifyValueChangedCallbackAndInvokeOnce(OnMusicVolumeChanged);
            audioSettings.SoundEffectVolume.AddModifyValueChangedCallbackAndInvokeOnce(OnSoundEffectVolumeChanged);
            audioSettings.EnvirounmentVolume.AddModifyValueChangedCallbackAndInvokeOnce(OnEnvirounmentVolumeChanged);

            // Create fills monoProxy by ref. Its focus and update events are the only drivers of
            // OnApplicationPause and OnUpdate.
            MonoProxyUtil.Create(this, ref monoProxy);
            monoProxy.OnAppFocus += OnApplicationPause;
            monoProxy.OnUpdate += OnUpdate;
        }

        private void Dispose()
        {
            // The proxy is destroyed first, so no focus or update callback can fire while the
            // settings handlers are being removed.
            MonoProxyUtil.Destroy(ref monoProxy);
            var audioSettings = Singleton<GameSettingManager>.Instance.GameSettings.AudioSettings;
            audioSettings.MainVolume.OnModifyValueChanged -= OnMainVolumeChanged;
            audioSettings.MusicVolume.OnModifyValueChanged -= OnMusicVolumeChanged;
            audioSettings.SoundEffectVolume.OnModifyValueChanged -= OnSoundEffectVolumeChanged;
            audioSettings.EnvirounmentVolume.OnModifyValueChanged -= OnEnvirounmentVolumeChanged;
        }

        /// <summary>
        /// Receives the focus flag, not a pause flag: true sets the master bus to 1 and false mutes
        /// it to 0. update() applies the change at once.
        /// </summary>
        private void OnApplicationPause(bool hasFocus)
        {
            bus.setVolume(hasFocus ? 1 : 0);
            RuntimeManager.StudioSystem.update();
        }

        public void RegisterAudioSource(IAudioSource audioSource)
        {
            audioSources.Add(audioSource);
        }

        public void UnregisterAudioSource(IAudioSource audioSource)
        {
            // Removes only the first matching entry, so a source registered twice stays in the
            // list once.
            audioSources.Remove(audioSource);
        }

        /// <summary>
        /// 播放单次2D非干涉音效
        /// </summary>
        /// <param name="path"></param>
        public void PlayOneShot(string path)
        {
            // An empty or null path is ignored silently; the same guard is used in every play
            // method.
            if (string.IsNullOrEmpty(path))
            {
                return;
            }
            RuntimeManager.PlayOneShot(path);
        }

        public void StopAllEvents()
        {
            // Stops every event routed under the master bus immediately, with no fade.
            bus.stopAllEvents(STOP_MODE.IMMEDIATE);
        }

        /// <summary>
        /// 播放单次2D干涉音效
        /// </summary>
        /// <param name="path"></param>
        public void PlayOneShot(string path, string parameterName, float value)
        {
            if (string.IsNullOrEmpty(path))
            {
                return;
            }
            // An instance is created here instead of using RuntimeManager.PlayOneShot, so the
            // parameter can be set before start. Releasing it right after start hands its cleanup
            // to FMOD once it ends, and no handle is returned.
            var inst = RuntimeManager.CreateInstance(path);
            if (!string.IsNullOrEmpty(parameterName))
            {
                inst.setParameterByName(parameterName, value);
            }
            inst.start();
            inst.release();
        }

        /// <summary>
        /// 播放单次3D非干涉音效
        /// </summary>
        /// <param name="path"></param>
        /// <param name="pos"></param>
        public void PlayOneShot(string path, Vector3 pos)
        {
            if (string.IsNullOrEmpty(path))
            {
                return;
            }
            RuntimeManager.PlayOneShot(path, pos);
        }

        /// <summary>
        /// 播放单次3D干涉音效
        /// </summary>
        /// <param name="path"></param>
        /// <param name="pos"></param>
        /// <param name="parameterName"></param>
        /// <param name="value"></param>
        public void PlayOneShot(string path, Vector3 pos, string parameterName, float value)
        {
            if (string.IsNullOrEmpty(path))
            {
                return;
            }
            var inst = RuntimeManager.CreateInstance(path);
            // To3DAttributes converts the world position into FMOD 3D attributes before the event
            // starts.
            inst.set3DAttributes(pos.To3DAttributes());
            if (!string.IsNullOrEmpty(parameterName))
            {
                inst.setParameterByName(parameterName, value);
            }
            inst.start();
            inst.release();
        }

        /// <summary>
        /// 播放2D音效，返回声音实例句柄（用于主动停止）
        /// </summary>
        /// <param name="path"></param>
        /// <returns></returns>
        public EventInstance Play(string path)
        {
            // The caller owns the returned instance and must pass it to Stop to release it. An
            // empty path or an exception during creation yields default, which has no handle. This
            // is the only Play overload that catches exceptions.
            if (string.IsNullOrEmpty(path)) { return default; }
            try
            {
                var inst = RuntimeManager.CreateInstance(path);
                inst.start();
                return inst;
            }
            catch (System.Exception e)
            {
                Debug.LogException(e);
                return default;
            }
        }

        /// <summary>
        /// Takes the handle by ref so the caller's copy is reset to default after stop and release.
        /// A second call then finds no handle and returns at once.
        /// </summary>
        public void Stop(ref EventInstance eventInstance, STOP_MODE stopMode = STOP_MODE.ALLOWFADEOUT)
        {
            if (!eventInstance.hasHandle()) { return; }
            eventInstance.stop(stopMode);
            eventInstance.release();
            eventInstance = default;
        }

        /// <summary>
        /// 播放3D音效，返回声音实例句柄（用于主动停止）
        /// </summary>
        /// <param name="path"></param>
        /// <param name="pos"></param>
        /// <returns></returns>
        public EventInstance Play(string path, Vector3 pos)
        {
            if (string.IsNullOrEmpty(path)) { return default; }
            var inst = RuntimeManager.CreateInstance(path);
            inst.set3DAttributes(pos.To3DAttributes());
            inst.start();
            return inst;
        }

        public EventInstance Play(string path, Vector3 pos, string parameterName, float value)
        {
            if (string.IsNullOrEmpty(path)) { return default; }
            var inst = RuntimeManager.CreateInstance(path);
            inst.set3DAttributes(pos.To3DAttributes());
            if (!string.IsNullOrEmpty(parameterName))
            {
                inst.setParameterByName(parameterName, value);
            }
            inst.start();
            return inst;
        }

        public EventInstance Play(string path, string parameterName, float value)
        {
            if (string.IsNullOrEmpty(path)) { return default; }
            var inst = RuntimeManager.CreateInstance(path);
            if (!string.IsNullOrEmpty(parameterName))
            {
                inst.setParameterByName(parameterName, value);
            }
            inst.start();
            return inst;
        }

        /// <summary>
        /// Starts the snapshot path the same way as a 2D one-shot, so no handle is kept to stop it
        /// later.
        /// </summary>
        public void PlaySnapshot(string path)
        {
            if (string.IsNullOrEmpty(path))
            {
                return;
            }
            RuntimeManager.PlayOneShot(path);
        }


        public EventInstance CreateInstance(string path)
        {
            // Unlike Play, this does no empty-path check and does not start the instance; starting
            // and releasing it are left to the caller.
            return RuntimeManager.CreateInstance(path);
        }

        public EventInstance CreateInstance(string path, Vector3 pos)
        {
            var inst = RuntimeManager.CreateInstance(path);
            inst.set3DAttributes(pos.To3DAttributes());
            return inst;
        }

        /// <summary>
        /// The four volume handlers each write the setting value straight to one VCA, with no
        /// scaling.
        /// </summary>
        private void OnMainVolumeChanged(float cur)
        {
            allVCA.setVolume(cur);
        }
        private void OnMusicVolumeChanged(float cur)
        {
            musicVCA.setVolume(cur);
        }
        private void OnSoundEffectVolumeChanged(float cur)
        {
            sfxVCA.setVolume(cur);
        }
        private void OnEnvirounmentVolumeChanged(float cur)
        {
            ambienceVCA.setVolume(cur);
        }

        private void OnUpdate()
        {
            // The loop stops at the first listener whose Unity object is alive. If only destroyed
            // listeners exist, the variable ends on a dead one, and Unity's overloaded == null
            // below treats it as missing.
            StudioListener studioListener = null;
            for (int i = 0; i < RuntimeManager.Listeners.Count; i++)
            {
                studioListener = RuntimeManager.Listeners[i];
                if (studioListener)
                {
                    break;
                }
            }
            if (studioListener == null)
            {
                return;
            }
            Vector3 pos = studioListener.transform.position;
            // With no listener, this step is skipped for the frame and the sources keep their last
            // position.
            for (int i = 0; i < audioSources.Count; i++)
            {
                audioSources[i].UpdateListener(pos);
            }
        }
    }
}
