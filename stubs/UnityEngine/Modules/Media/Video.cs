// Stand-in for the Unity engine: UnityEngine.Video (VideoPlayer advancing its time over frames; no picture is decoded).
using System;

namespace UnityEngine.Video
{
    public class VideoClip : Object
    {
        public double length { get; set; }
        public double frameRate { get; set; } = 30;
        public ulong frameCount => (ulong)Math.Round(length * frameRate);
        public uint width { get; set; }
        public uint height { get; set; }
        public string originalPath { get; set; }
    }

    public enum VideoSource { VideoClip, Url }
    public enum VideoRenderMode { CameraFarPlane, CameraNearPlane, RenderTexture, MaterialOverride, APIOnly }

    /// <summary>
    /// Plays a clip's length of time: Update moves time by the frame time and playback speed, and at the end raises
    /// loopPointReached, then wraps (isLooping) or stops. A url has no decoder here, so it never starts and reports an error.
    /// </summary>
    public class VideoPlayer : Behaviour
    {
        public delegate void EventHandler(VideoPlayer source);
        public delegate void ErrorEventHandler(VideoPlayer source, string message);

        private VideoClip m_Clip;
        private string m_Url;
        private bool m_Playing, m_Paused;
        public VideoSource source { get; set; }
        public VideoClip clip { get => m_Clip; set { m_Clip = value; source = VideoSource.VideoClip; time = 0; } }
        public string url { get => m_Url; set { m_Url = value; source = VideoSource.Url; time = 0; } }
        public bool playOnAwake { get; set; } = true;
        public bool isLooping { get; set; }
        public float playbackSpeed { get; set; } = 1f;
        public VideoRenderMode renderMode { get; set; }
        public RenderTexture targetTexture { get; set; }
        public Camera targetCamera { get; set; }
        /// <summary>
        /// This is true as soon as a clip is set, with no Prepare call, whereas Unity reports false
        /// until an asynchronous preparation has finished.
        /// </summary>
        public bool isPrepared => source == VideoSource.VideoClip && m_Clip != null;
        public bool isPlaying => m_Playing && !m_Paused;
        public bool isPaused => m_Paused;
        public double time { get; set; }
        public double length => source == VideoSource.VideoClip && m_Clip != null ? m_Clip.length : 0;
        public double frameRate => m_Clip != null ? m_Clip.frameRate : 0;
        public ulong frameCount => source == VideoSource.VideoClip && m_Clip != null ? m_Clip.frameCount : 0;
        public long frame { get => (long)Math.Floor(time * frameRate); set => time = frameRate > 0 ? value / frameRate : 0; }

        public event EventHandler loopPointReached;
        public event EventHandler started;
        public event EventHandler prepareCompleted;
        public event ErrorEventHandler errorReceived;

        public void Prepare()
        {
            // This stub raises prepareCompleted at once, inside the call, whereas Unity raises it
            // later, when the asynchronous preparation completes.
            if (isPrepared) prepareCompleted?.Invoke(this);
            else if (source == VideoSource.Url) errorReceived?.Invoke(this, "Can't play movie: no video decoder");
        }

        public void Play()
        {
            if (!isPrepared) { Prepare(); return; }
            if (isPlaying) return;
            bool fresh = !m_Playing;
            m_Playing = true; m_Paused = false;
            if (fresh) started?.Invoke(this);
        }
        public void Pause() { if (m_Playing) m_Paused = true; }
        public void Stop() { m_Playing = false; m_Paused = false; time = 0; }

        private void Start() { if (playOnAwake && !m_Playing) Play(); }

        private void Update()
        {
            if (!isPlaying) return;
            time += Time.deltaTime * playbackSpeed;
            if (time < length) return;
            loopPointReached?.Invoke(this);
            if (isLooping && length > 0) time %= length;
            else { time = length; m_Playing = false; }
        }
    }
}
