// Stand-in for the Unity engine, written for this project: audio that sounds nothing. AudioSource
// keeps what is set on it and plays for its clip's length in the frame loop's time; AudioClip is a
// blank placeholder with a name and a length; AudioMixerGroup is a named placeholder.
using System;
using System.Collections.Generic;
using UnityEngine.Audio;

namespace UnityEngine
{
    public enum AudioRolloffMode { Logarithmic, Linear }

    public class AudioClip : Object
    {
        private float clipLength;

        private AudioClip() { }

        /// <summary>A blank placeholder clip, as the start makes for the sounds of its scenes.</summary>
        internal static AudioClip Create(string name, float length) => new AudioClip { name = name, clipLength = length };

        public float length => clipLength;
    }

    public class AudioSource : Behaviour
    {
        private AudioClip clipValue;
        [NonSerialized] private bool playing;
        [NonSerialized] private float playStart;
        /// <summary>The clips given to PlayOneShot, in order.</summary>
        [NonSerialized] internal readonly List<AudioClip> oneShots = new List<AudioClip>();

        /// <summary>A new clip stops what was playing.</summary>
        public AudioClip clip
        {
            get => clipValue;
            set
            {
                if (value != clipValue) playing = false;
                clipValue = value;
            }
        }

        public float volume { get; set; } = 1f;
        public bool loop { get; set; }
        public bool playOnAwake { get; set; } = true;
        public float spatialBlend { get; set; }
        public float minDistance { get; set; } = 1f;
        public float maxDistance { get; set; } = 500f;
        public AudioRolloffMode rolloffMode { get; set; }
        public AudioMixerGroup outputAudioMixerGroup { get; set; }

        /// <summary>From Play until the clip's length has passed (unless it loops) or Stop; audio runs in unscaled
        /// time, as Unity's is not slowed by Time.timeScale.</summary>
        public bool isPlaying =>
            playing && clipValue != null && isActiveAndEnabled && (loop || Time.unscaledTime - playStart < clipValue.length);

        public void Play()
        {
            playing = true;
            playStart = Time.unscaledTime;
        }

        public void Stop() => playing = false;

        public void PlayOneShot(AudioClip clip) => PlayOneShot(clip, 1f);

        public void PlayOneShot(AudioClip clip, float volumeScale)
        {
            if (clip != null) oneShots.Add(clip);
        }
    }
}

namespace UnityEngine.Audio
{
    public class AudioMixerGroup : Object
    {
        private AudioMixerGroup() { }

        internal static AudioMixerGroup Create(string name) => new AudioMixerGroup { name = name };
    }
}
