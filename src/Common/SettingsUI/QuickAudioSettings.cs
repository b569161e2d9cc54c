/*
 * Turns a bool into a level for the mixer's "SFX" parameter: full volume when true, silent when
 * false.
 */
using UnityEngine;
using UnityEngine.Audio;

namespace Common.SettingsUI
{
    public class QuickAudioSettings: MonoBehaviour
    {
        [SerializeField] private AudioMixer audioMixer;

        public void SetSFXVolume(bool state)
        {
            if (!audioMixer)
                return;

            float linear = state ? 1f : 0f;
            // Linear 1 gives 0 dB. Linear 0 gives the -80 dB floor instead of Log10(0), which is
            // negative infinity.
            float db = linear <= 0.0001f ? -80f : Mathf.Log10(linear) * 20f;
            audioMixer.SetFloat("SFX", db);
        }
    }
}
