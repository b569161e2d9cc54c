/*
 * Plays sound effects through a fixed pool of audio sources, taken round-robin, so several clips
 * can overlap up to the pool size. Callers reach it through the static instance that Awake sets.
 */
using UnityEngine;
using UnityEngine.Audio;

namespace Common
{
    public class AudioManager : MonoBehaviour
    {
        public static AudioManager instance;

        [SerializeField] private AudioSource[] sfxSources;
        private int index;

        private void Awake() { instance = this; }

        public void PlaySFX(AudioResource audioResource, Vector3? position = null)
        {
            if (!audioResource || sfxSources.Length == 0) return;

            AudioSource source = sfxSources[index];
            // With three sources, index runs 0, 1, 2, 0, so the fourth call restarts the source
            // that the first call used.
            index = (index + 1) % sfxSources.Length;

            if (position.HasValue) source.transform.position = position.Value;
            source.resource = audioResource;
            source.Play();
        }
    }
}
