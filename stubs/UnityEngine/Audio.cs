// Plain stand-in for Unity audio (UnityEngine, UnityEngine.Audio): sources and mixers keep what a player would hear.
using System.Collections.Generic;
using UnityEngine.Audio;

namespace UnityEngine
{
    public class AudioSource : Behaviour
    {
        /// <summary>
        /// A play counts as playing for 30 frames whatever the resource, since no sound is decoded.
        /// </summary>
        const int PlayFrames = 30;
        int stopFrame = int.MinValue;
        public int playCount;
        public bool mute;
        public float volume = 1f;

        public AudioResource resource { get; set; }
        public bool isPlaying => Time.frameCount < stopFrame;

        public void Play()
        {
            stopFrame = Time.frameCount + PlayFrames;
            playCount++;
        }

        public void Stop() => stopFrame = int.MinValue;
    }
}

namespace UnityEngine.Audio
{
    public class AudioResource : Object
    {
    }

    public class AudioMixer : Object
    {
        readonly Dictionary<string, float> values = new Dictionary<string, float>();

        public IReadOnlyDictionary<string, float> Values => values;

        public bool SetFloat(string name, float value)
        {
            values[name] = value;
            return true;
        }

        public bool GetFloat(string name, out float value) => values.TryGetValue(name, out value);
    }
}
