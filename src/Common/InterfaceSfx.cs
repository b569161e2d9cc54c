/*
 * Plays interface sounds for a UI element. Select, submit and pointer-down sounds go through
 * AudioManager, and a Slider on the same object plays the local AudioSource while its value keeps
 * changing.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace Common
{
    public class InterfaceSfx : MonoBehaviour, ISelectHandler, ISubmitHandler, IPointerDownHandler
    {
        [SerializeField] UnityEngine.Audio.AudioResource selectSound;
        [SerializeField] UnityEngine.Audio.AudioResource submitSound;
        /// <summary>
        /// Seconds without a slider change before the local sound stops.
        /// </summary>
        float stopDelay = 0.2f;

        AudioSource audioSource;
        Slider slider;
        float storedValue;
        float stopTimer;
        Selectable selectable;

        void Start()
        {
            audioSource = GetComponent<AudioSource>();
            slider = GetComponent<Slider>();
            selectable = GetComponent<Selectable>();
            
            if (!slider) return;
            slider.onValueChanged.AddListener(SliderChange);
            // The starting value is stored so only real changes restart the sound.
            storedValue = slider.value;
        }

        void SliderChange(float value)
        {
            if (!audioSource) return;

            // Each real change re-arms the 0.2 s timer and starts playback if nothing is playing.
            // Update stops the sound 0.2 s after the last change, counting unscaled time so it
            // also works while the game is paused.
            if (value != storedValue)
            {
                storedValue = value;
                stopTimer = stopDelay;

                if (!audioSource.isPlaying)
                {
                    audioSource.Play();
                }
            }
        }

        void Update()
        {
            if (!audioSource) return;

            if (audioSource.isPlaying)
            {
                stopTimer -= Time.unscaledDeltaTime;

                if (stopTimer <= 0)
                {
                    audioSource.Stop();
                }
            }
        }

        public void OnSelect(BaseEventData eventData)
        {
            // Selection caused by a pointer is skipped, because OnPointerDown already plays the
            // submit sound for clicks.
            if (eventData is PointerEventData) return;
            if (selectSound)
                AudioManager.instance.PlaySFX(selectSound);
        }

        public void OnSubmit(BaseEventData eventData)
        {
            if (submitSound)
                AudioManager.instance.PlaySFX(submitSound);
        }
        
        /// <summary>
        /// Public entry point for playing the submit sound from outside the event system.
        /// </summary>
        public void PlaySubmitSound()
        {
            if (submitSound)
                AudioManager.instance.PlaySFX(submitSound);
        }

        void OnDestroy()
        {
            if (!slider) return;
            // Start added the listener only when a slider was present.
            slider.onValueChanged.RemoveListener(SliderChange);
        }
        
        public void OnPointerDown(PointerEventData eventData)
        {
            if (submitSound)
                AudioManager.instance.PlaySFX(submitSound);
        }
    }
}
