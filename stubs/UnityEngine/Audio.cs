// Stand-in for the Unity engine (not Unity's code): AudioClip and AudioSource, silent, keeping playback time only.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public enum FFTWindow { Rectangular, Triangle, Hamming, Hanning, Blackman, BlackmanHarris }

    public class AudioClip : Object
    {
        private float clipLength;
        public float length => clipLength;

        // What Resources hands out for an audio path: a silent clip of the listed length.
        internal static AudioClip CreateSilent(string name, float length) =>
            new AudioClip { name = name, clipLength = Math.Max(0f, length) };
    }

    // Playback is a clock on Time.unscaledTime (audio ignores timeScale); Pause freezes it.
    public class AudioSource : Behaviour
    {
        [SerializeField] private AudioClip m_Clip;
        [SerializeField] private float m_Volume = 1f;
        [SerializeField] private bool m_Loop;
        [SerializeField] private bool m_PlayOnAwake = true;

        [NonSerialized] private bool playing;      // Play was called and Stop was not
        [NonSerialized] private bool paused;
        [NonSerialized] private float startedAt;   // unscaled time at which position 0 would have been
        [NonSerialized] private float pausedAt;
        [NonSerialized] private readonly List<float> oneShotEnds = new List<float>();

        public AudioClip clip { get => m_Clip; set => m_Clip = value; }
        public float volume { get => m_Volume; set => m_Volume = Mathf.Clamp01(value); }
        public bool loop { get => m_Loop; set => m_Loop = value; }
        public bool playOnAwake { get => m_PlayOnAwake; set => m_PlayOnAwake = value; }

        private static float Now => Time.unscaledTime;
        private float Elapsed => (paused ? pausedAt : Now) - startedAt;

        private bool ClipRunning()
        {
            if (!playing || m_Clip == null) return false;
            if (m_Loop) return true;
            return Elapsed < m_Clip.length;
        }

        // Unity reports false while paused; one-shots count as playing too.
        public bool isPlaying
        {
            get
            {
                if (paused || !isActiveAndEnabled) return false;
                if (ClipRunning()) return true;
                float now = Now;
                oneShotEnds.RemoveAll(end => end <= now);
                return oneShotEnds.Count > 0;
            }
        }

        public float time
        {
            get
            {
                if (!playing || m_Clip == null) return 0f;
                float t = Elapsed;
                float len = m_Clip.length;
                if (len <= 0f) return 0f;
                if (m_Loop) return t % len;
                return t < len ? t : 0f;   // a finished clip rewinds, as when stopped
            }
        }

        public void Play()
        {
            playing = m_Clip != null;
            paused = false;
            startedAt = Now;
        }

        public void PlayOneShot(AudioClip clip) => PlayOneShot(clip, 1f);
        public void PlayOneShot(AudioClip clip, float volumeScale)
        {
            if (clip == null) return;
            oneShotEnds.Add((paused ? pausedAt : Now) + clip.length);
        }

        public void Stop()
        {
            playing = false;
            paused = false;
            oneShotEnds.Clear();
        }

        public void Pause()
        {
            if (paused) return;
            paused = true;
            pausedAt = Now;
        }

        public void UnPause()
        {
            if (!paused) return;
            float gap = Now - pausedAt;
            paused = false;
            startedAt += gap;
            for (int i = 0; i < oneShotEnds.Count; i++) oneShotEnds[i] += gap;
        }

        // No sound is made, so the spectrum is silence.
        public void GetSpectrumData(float[] samples, int channel, FFTWindow window)
        {
            if (samples != null) Array.Clear(samples, 0, samples.Length);
        }

        // As Unity does: a temporary "One shot audio" object that goes away when the clip ends.
        public static void PlayClipAtPoint(AudioClip clip, Vector3 position, float volume)
        {
            if (clip == null) return;
            GameObject go = new GameObject("One shot audio");
            go.transform.position = position;
            AudioSource source = go.AddComponent<AudioSource>();
            source.clip = clip;
            source.volume = volume;
            source.Play();
            Destroy(go, clip.length * Math.Max(Time.timeScale, 0.01f));
        }
    }
}
