/*
 * Shows and hides a pause and settings panel in response to two input actions. Both handlers
 * funnel into TogglePause, which flips isPaused, freezes or resumes time, fades the CanvasGroup,
 * swaps the cursor state and moves UI selection. Start caches the CanvasGroup that TogglePause
 * depends on and hides the panel. OnEnable and OnDisable add and remove the input callbacks.
 */
using DG.Tweening;
using TMPro;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.EventSystems;
using UnityEngine.InputSystem;
using UnityEngine.UI;

namespace Common.SettingsUI
{
   public class SettingsUI : MonoBehaviour
   { 
      #region State
   
      [Header("State")] 
      public bool isPaused = false;

      #endregion
   
      #region Settings
   
      [Header("Settings")] 
      [SerializeField] private GameObject firstSelectable;
      
      #endregion
   
      #region References

      [Header("References")] 
      [SerializeField] private Transform mainWindow;

      #endregion
  
      #region Input

      [Header("Input")] 
      [SerializeField] private InputActionReference toggleInput;
      [SerializeField] private InputActionReference cancelInput;

      #endregion

      private GameObject lastSelected;

      /// <summary>
      /// Starts at -1 so no real frame count matches it before the first toggle. It then holds the
      /// frame of the last toggle from either handler.
      /// </summary>
      private int lastPauseFrame = -1;
      private CanvasGroup canvasGroup;
      /// <summary>
      /// Cursor state captured when pausing and put back when unpausing.
      /// </summary>
      private CursorLockMode storedCursorLockMode;
      private bool storedCursorVisibility;

      private SettingsSections settingsSection;

      private void Start()
      {
         
         // Cache
         canvasGroup = GetComponent<CanvasGroup>();
         // May be null; every use below is guarded.
         settingsSection = GetComponentInChildren<SettingsSections>();

         // Initial State
         canvasGroup.alpha = 0;
         canvasGroup.interactable = false;
         // Hidden and not clickable until the first pause.
         canvasGroup.blocksRaycasts = false;
      }

      private void OnEnable()
      {
         // Input
         if (toggleInput)
         {
            toggleInput.action.Enable();
            // Added here and removed in OnDisable, so the handlers stay attached only while this
            // object is enabled.
            toggleInput.action.performed += PauseInput;
         }

         if (cancelInput)
         {
            cancelInput.action.Enable();
            cancelInput.action.performed += CancelInput;
         }
      }

      private void OnDisable()
      {

         // ! Note: the OnDisable behaviour ensures that the Input callback removal 
         // runs no matter if the invoker needs to remain in the scene or not .
         // On Scene Switching, the OnEnable and OnDisable methods of this script are called,
         // but OnDestroy is not necessarily (or at least after this object's reference was destroyed) 
         if (toggleInput)
         {
            toggleInput.action.performed -= PauseInput;
         }

         if (cancelInput)
         {
            cancelInput.action.performed -= CancelInput;
         }
      }

      private void CancelInput(InputAction.CallbackContext context)
      {
         // Cancel only closes an open menu; it never opens one.
         if (isPaused == false) return;
         // If the toggle action already flipped the pause this frame, a second flip would undo it,
         // so this call is ignored.
         if (Time.frameCount == lastPauseFrame) return;

         lastPauseFrame = Time.frameCount;

         TogglePause();
      }
      
      private void PauseInput(InputAction.CallbackContext context)
      {
         if (Time.frameCount == lastPauseFrame) return;

         lastPauseFrame = Time.frameCount;

         TogglePause();
      }
      
      private void TogglePause()
      {
         // Initial Value
         isPaused = !isPaused;
         
         // Pause Game
         Time.timeScale = isPaused ? 0 : 1;
         
         // Pause Cursor
         if (isPaused)
         {
            // Saved only when pausing, so the unpause branch restores what the game had before the
            // menu opened.
            storedCursorLockMode = Cursor.lockState;
            storedCursorVisibility = Cursor.visible;
         }

         // Finishes any running fade at its end value first, so a quick re-toggle starts from a
         // settled alpha.
         canvasGroup.DOComplete();
         // SetUpdate(true) runs the tween on unscaled time; with timeScale at 0 it would otherwise
         // not advance.
         canvasGroup.DOFade(isPaused ? 1 : 0, 0.13f).SetUpdate(true);
         canvasGroup.blocksRaycasts = isPaused;
         canvasGroup.interactable = isPaused;
         InputManager.SetInputAvailability(isPaused == false);
         // Enabled again after SetInputAvailability, so these two actions stay live whatever that
         // call changes.
         if (toggleInput) toggleInput.action.Enable();
         if (cancelInput) cancelInput.action.Enable();
         Cursor.lockState = isPaused ? CursorLockMode.None : storedCursorLockMode;
         // When paused the cursor is always visible; when unpaused it takes the stored visibility.
         Cursor.visible = isPaused || storedCursorVisibility;

         // Handle Selection
         if (isPaused == false)
         {
            if(settingsSection) settingsSection.changeSectionInput.action.Disable();
            // Remembered so that reopening returns focus to the same control.
            lastSelected = EventSystem.current.currentSelectedGameObject;
            EventSystem.current.SetSelectedGameObject(null);
            return;
         }
         if (settingsSection) settingsSection.changeSectionInput.action.Enable();

         // On the first open lastSelected is still null, so firstSelectable gets focus.
         EventSystem.current.SetSelectedGameObject(lastSelected ? lastSelected : firstSelectable);
         
         // Window Pop UP
         if (mainWindow)
         {
            mainWindow.DOComplete();
            // From() animates from scale 0 up to the window's current scale with an OutBack
            // overshoot, on unscaled time.
            mainWindow.DOScale(0, 0.2f)
               .SetUpdate(true)
               .SetEase(Ease.OutBack)
               .From();
         }
         
      }
      
   }
}
