/*
 * Keeps one persistent scene loader that restarts the active build scene or moves to the next one
 * on input, behind a canvas fade and an SFX volume fade. Awake enforces the single instance and
 * hides the overlay. Start records the current build index and hooks the two input actions. Each
 * handler stores the device that triggered it and starts the fade coroutine. That coroutine sets
 * isLoading, so further presses are ignored until the overlay has faded back out.
 */
using System.Collections;
using DG.Tweening;
using UnityEngine;
using UnityEngine.Audio;
using UnityEngine.InputSystem;
using UnityEngine.SceneManagement;

namespace Common
{
    public class SceneLoader : MonoBehaviour
    {
        public static SceneLoader instance;

        [Header("Settings")]
        [SerializeField] private float fadeDuration = 0.2f;
    
        [Header("References")]
        [SerializeField] private CanvasGroup canvasGroup;
        [SerializeField] private InputActionReference sceneToggleInput;
        [SerializeField] private InputActionReference sceneRestartInput;
        [SerializeField] private AudioMixer audioMixer;

        int currentSceneIndex;
        bool isLoading;
        public InputDevice storeDeviceOnLoad;

        void Awake()
        {
            // A second copy destroys its own GameObject, so the first instance keeps its
            // subscriptions and state.
            if (instance)
            {
                Destroy(gameObject);
                return;
            }
            
            // DontDestroyOnLoad only works on root objects, so the loader is detached from any
            // parent first.
            transform.SetParent(null);
            
            instance = this;
            DontDestroyOnLoad(this);
            
            canvasGroup.alpha = 0f;
            canvasGroup.blocksRaycasts = false;
        }
        
        void Start()
        {
            currentSceneIndex = SceneManager.GetActiveScene().buildIndex;
            
            // When there is no toggle action, the method returns here and the restart action is
            // never hooked either.
            if (!sceneToggleInput) return;
            
            sceneToggleInput.action.Enable();
            sceneToggleInput.action.performed += LoadNextScene;
            
            if (!sceneRestartInput)
                return;

            sceneRestartInput.action.Enable();
            sceneRestartInput.action.performed += LoadCurrentScene;
        }
        
        void LoadCurrentScene(InputAction.CallbackContext context)
        {
            if (isLoading)
                return;

            // Public field that keeps the device which pressed the key, so it is still available
            // after the load.
            storeDeviceOnLoad = context.control.device;
            LoadSceneWithFade(currentSceneIndex);
        }

        void LoadNextScene(InputAction.CallbackContext context)
        {
            if (isLoading)
                return;
        
            storeDeviceOnLoad = context.control.device;
            // Mathf.Repeat wraps the index: with 3 scenes in the build, index 2 advances to 0.
            currentSceneIndex = (int)Mathf.Repeat(currentSceneIndex+1, SceneManager.sceneCountInBuildSettings);
            LoadSceneWithFade(currentSceneIndex);
        }
        
        void LoadSceneWithFade(int sceneIndex)
        {
            StartCoroutine(LoadSceneRoutine(sceneIndex));
            // The cursor is unlocked for every load but made visible only for keyboard and mouse.
            Cursor.lockState = CursorLockMode.None;

            if (InputManager.UsingKeyboardAndMouse)
                Cursor.visible = true;
        }

        IEnumerator LoadSceneRoutine(int sceneIndex)
        {
            canvasGroup.blocksRaycasts = true;
            isLoading = true;

            // SFX volume fades from 1 to 0 over the same time as the overlay fades in. This tween
            // is not awaited.
            DOVirtual.Float(1f, 0, fadeDuration, SetSFXVolume);

            yield return canvasGroup.DOFade(1f, fadeDuration).WaitForCompletion();
            // Single mode unloads every open scene; the loader survives because of
            // DontDestroyOnLoad.
            yield return SceneManager.LoadSceneAsync(sceneIndex, LoadSceneMode.Single);
            // Waits one more frame so the new scene has rendered before the overlay fades out.
            yield return new WaitForEndOfFrame();
        
            yield return canvasGroup.DOFade(0f, fadeDuration).WaitForCompletion();
            DOVirtual.Float(0, 1f , fadeDuration, SetSFXVolume);

            isLoading = false;
            canvasGroup.blocksRaycasts = false;
        }
        
        void SetSFXVolume(float volume)
        {
            if (!audioMixer)
                return;

            // Converts linear volume to decibels: 1 gives 0 dB and 0.5 gives about -6 dB. Values
            // at or below 0.0001 are set to -80 dB, which avoids Log10(0).
            float dB = volume <= 0.0001f ? -80f : Mathf.Log10(volume) * 20f;
            // "SFX" must be an exposed parameter on the mixer.
            audioMixer.SetFloat("SFX", dB);
        }

        void OnDestroy()
        {
            // Mirrors the early return in Start: the restart listener is removed only when a
            // toggle action exists.
            if (!sceneToggleInput) return;

            // Remove listener
            sceneToggleInput.action.performed -= LoadNextScene;
            
            if (!sceneRestartInput)
                return;
            
            // Remove listener
            sceneRestartInput.action.performed -= LoadCurrentScene;
        }
    }
}
